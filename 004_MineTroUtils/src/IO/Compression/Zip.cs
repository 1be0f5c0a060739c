using System;
using System.Collections.Generic;
using ICSharpCode.SharpZipLib.Zip;
using System.IO;

namespace MineTro.Utils.IO.Compression
{
    public static class Zip
    {
        /// <summary>
        /// Compress a directory as a zip.
        /// </summary>
        /// <param name="directory">The directory containing the files that should be compressed.</param>
        /// <param name="writer">The stream to save the compressed files to.</param>
        public static void Compress(string directory, Stream writer)
        {

            // Disposing the ZipOutputStream also closes writer under SharpZipLib's default
            // IsStreamOwner.
            using (ZipOutputStream stream = new ZipOutputStream(writer))
            {

                // Includes files in all subfolders; empty folders produce no entries.
                foreach (string f in Directory.GetFiles(directory, "*", SearchOption.AllDirectories))
                {
                    // Entry names are relative, with leading backslashes trimmed. For example,
                    // "C:\data" and "C:\data\sub\a.txt" give "sub\a.txt", whether or not directory
                    // ends in a backslash.
                    string relativePath = f.Remove(0, directory.Length).TrimStart('\\');
                    stream.PutNextEntry(new ZipEntry(relativePath));
                    using (var fs = System.IO.File.OpenRead(f))
                    {
                        StreamHelper.Copy(fs, stream);

                    }
                    stream.CloseEntry();
                }

            }
        }

    }
}
