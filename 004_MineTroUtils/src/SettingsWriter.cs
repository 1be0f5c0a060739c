using System;
using System.IO;
using System.Xml.Serialization;

namespace MineTro.Utils
{
    /// <summary>
    /// Keeps a settings object as an XML file (XmlSerializer: its public read/write properties) in
    /// the application's local data folder.
    /// </summary>
    public static class SettingsWriter
    {
        static string GetPath(string fileName)
        {
            return System.IO.Path.Combine(MineTro.Utils.IO.Path.GetLocalAppPath(), fileName);
        }

        /// <summary>
        /// Reads the settings saved under fileName. A missing or unreadable file gives false and
        /// the default of T.
        /// </summary>
        public static bool TryLoad<T>(string fileName, out T settings)
        {
            settings = default(T);
            string path = GetPath(fileName);
            if (!System.IO.File.Exists(path))
                return false;
            try
            {
                using (FileStream stream = System.IO.File.OpenRead(path))
                    settings = (T)new XmlSerializer(typeof(T)).Deserialize(stream);
                return true;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
            catch (IOException)
            {
                return false;
            }
        }

        /// <summary>
        /// Writes the settings under fileName, replacing what was there.
        /// </summary>
        public static void Save<T>(string fileName, T settings)
        {
            using (FileStream stream = System.IO.File.Create(GetPath(fileName)))
                new XmlSerializer(typeof(T)).Serialize(stream, settings);
        }
    }
}
