/*
 * Tells whether a path is a MineTro package and reads its version. It checks for a gzip file,
 * opens the version entry inside the tar archive, and parses that entry's text as a number.
 */
using System;
using System.Globalization;
using System.IO;
using MineTro.Utils.IO.Compression;

namespace MineTro.Data
{
    /// <summary>
    /// Recognises document packages (gzip'd tar files holding MineTro/fileVersion.txt) and reads
    /// their version.
    /// </summary>
    public static class NMDocumentPackageHelper
    {
        private const string VersionEntry = "MineTro/fileVersion.txt";

        public static bool IsMineTroFile(string path)
        {
            return GetVersion(path).HasValue;
        }

        /// <summary>The version the package states; null for a missing file or no package.</summary>
        public static float? GetVersion(string path)
        {
            // Returns early for an empty path or a missing file, without opening anything.
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) return null;
            try
            {
                using (Stream file = File.OpenRead(path))
                {
                    // Rejects files without the two gzip signature bytes before any archive code
                    // reads them.
                    if (file.ReadByte() != 0x1f || file.ReadByte() != 0x8b) return null;
                    // Rewinds so the archive reader starts at the gzip header it just checked.
                    file.Seek(0, SeekOrigin.Begin);
                    using (Stream entry = TarGz.GetStream(file, VersionEntry))
                    {
                        if (entry == null) return null;
                        float version;
                        string text = new StreamReader(entry).ReadToEnd().Trim();
                        // Invariant culture makes "1.5" parse the same under every locale; text
                        // that is not a number gives null.
                        if (float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out version)) return version;
                        return null;
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is ICSharpCode.SharpZipLib.SharpZipBaseException)
            {
                // I/O and archive errors mean "not a package"; any other exception still
                // propagates.
                return null;
            }
        }
    }
}
