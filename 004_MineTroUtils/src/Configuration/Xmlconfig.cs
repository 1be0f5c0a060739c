using System;
using System.Xml;

namespace MineTro.Utils.Configuration
{
    /// <summary>
    /// A configuration file held as an XML document. Changes are written by Commit, and by Dispose
    /// when CommitOnUnload is set.
    /// </summary>
    public class Xmlconfig : IDisposable
    {
        const string RootName = "configuration";

        private string _file;
        private XmlDocument _document = new XmlDocument();

        /// <summary>
        /// createNew starts an empty configuration; otherwise the file is read and an unreadable
        /// file throws.
        /// </summary>
        public Xmlconfig(string file, bool createNew)
        {
            if (string.IsNullOrEmpty(file))
                throw new ArgumentException("file");
            _file = file;

            if (createNew)
                _document.AppendChild(_document.CreateElement(RootName));
            else
                _document.Load(file);

        }

        public bool CommitOnUnload { get; set; }

        public ConfigSetting Settings
        {
            get { return new ConfigSetting(_document.DocumentElement); }
        }

        public void Commit()
        {
            _document.Save(_file);
        }

        public void Dispose()
        {
            if (CommitOnUnload)
                Commit();
        }
    }
}
