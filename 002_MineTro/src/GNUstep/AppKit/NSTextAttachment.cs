/*
 * Holds an attachment's file name, which can be changed later, and its raw byte data, which is
 * only set through the constructor.
 */
namespace GNUstep.AppKit
{
  public class NSTextAttachment
  {
    private byte[] _data;
    private string _fileName;

    public NSTextAttachment(string filename, byte[] data)
    {
      _fileName = filename;
      _data = data;
    }

    public byte[] Data
    {
      get { return _data; }
    }

    public string FileName
    {
      get { return _fileName; }
      set { _fileName = value; }
    }
  }
}
