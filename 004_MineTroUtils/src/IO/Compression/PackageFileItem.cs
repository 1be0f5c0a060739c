/*
 * Two IPackageItem implementations. Each pairs a name with a new readable stream on every
 * OpenStream call: one opens a file on disk, the other wraps a byte array it holds. The caller
 * owns each returned stream and must dispose it.
 */
namespace MineTro.Utils.IO.Compression {
	using System.IO;
	using System.IO.Compression;
	using Conditional=System.Diagnostics.ConditionalAttribute;

	public class PackageFileItem: IPackageItem {
		private string _filePath;
		private string _name;

		public PackageFileItem(string filePath,string name)
		{
			_filePath=filePath;
			_name=name;
		}

		public Stream OpenStream()
		{
			// The file is opened here, not at construction, so a missing or locked file fails only
			// when the stream is requested.
			return File.OpenRead(_filePath);
		}
		public string Name{get{return _name;}}
	}

	public class PackageInMemoryItem: IPackageItem {
		private string _name;
		private byte[] _data;

		public PackageInMemoryItem(string name,byte[] data)
		{
			_name=name;
			_data=data;
		}

		public Stream OpenStream()
		{
			// Each call gets its own MemoryStream at position 0 over the stored array reference.
			return new MemoryStream(_data);
		}
		public string Name{get{return _name;}}
	}
}
