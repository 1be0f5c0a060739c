/*
 * Packs files into a gzip-compressed tar stream and reads them back, using SharpZipLib's GZip and
 * Tar streams. Compress(directory) gathers every file under a folder, turns each path into a
 * '/'-separated name relative to that folder and passes the list to Compress(entries), which
 * writes one tar entry per item from its OpenStream. Decompress writes each file entry beneath a
 * target directory, skipping names that resolve outside it. GetStream returns the contents of the
 * first entry whose name matches exactly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Tar;

namespace MineTro.Utils.IO.Compression
{
  public static class TarGz
  {
    public static void Compress(string directory, Stream writer)
    {
      string[] filenames = Directory.GetFiles(directory, "*", SearchOption.AllDirectories);
      List<IPackageItem> entries = new List<IPackageItem>(filenames.Length);

      foreach(string filename in filenames)
      {
        // E.g. directory "C:\data" and file "C:\data\sub\a.txt" give the entry name "sub/a.txt".
        string entryName = 
          filename.Remove(0, directory.Length).TrimStart(System.IO.Path.DirectorySeparatorChar).Replace(System.IO.Path.DirectorySeparatorChar, '/');

        PackageFileItem item = new PackageFileItem(filename, entryName);
        entries.Add(item);
      }
      Compress(entries, writer);
    }

    public static void Compress(IList<IPackageItem> entries, Stream writer)
    {
      GZipOutputStream gs = new GZipOutputStream(writer);
      using(TarOutputStream tarOutputStream = new TarOutputStream(gs))
      {
        foreach(IPackageItem entry in entries)
        {
          using(Stream inputStream = entry.OpenStream())
          {
            string entryName = entry.Name;
            TarHeader header = new TarHeader();
            header.Name     = entryName;
            header.Mode     = 0x81C0;
            header.TypeFlag = 0x30;
            // The header size comes from inputStream.Length, so each item's stream must report its
            // length before any data is copied.
            header.Size     = inputStream.Length;
            TarEntry tarEntry = new TarEntry(header);

            // The entry's data goes between PutNextEntry and CloseEntry. Each item's data must be
            // written in full before the next entry starts.
            tarOutputStream.PutNextEntry(tarEntry);

            StreamHelper.Copy(inputStream, tarOutputStream);
            tarOutputStream.CloseEntry();
          }
        }
      }
    }

    public static void Decompress(Stream reader, string directory)
    {
      using(GZipInputStream gs = new GZipInputStream(reader))
      {
        using(TarInputStream tarInputStream = new TarInputStream(gs))
        {
          TarEntry entry = tarInputStream.GetNextEntry();
          while(entry != null)
          {
            if (!entry.IsDirectory)
            {
              string name = GetEntryPath(directory, entry.Name);
              // Entries resolving outside the target are skipped, and the stream must be advanced
              // before continue, or the loop would see the same entry again.
              if (name == null)
              {
                entry = tarInputStream.GetNextEntry();
                continue;
              }
              if (!Directory.Exists(System.IO.Path.GetDirectoryName(name)))
              {
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(name));
              }
              using(Stream stream = System.IO.File.Create(name))
              {
                tarInputStream.CopyEntryContents(stream);
              }
            }
            entry = tarInputStream.GetNextEntry();
          }
        }
      }
    }

    /// <summary>
    /// Returns the absolute path for entryName under directory, or null when the name escapes it;
    /// e.g. directory "C:\out" with "../x.txt" resolves to "C:\x.txt" and gives null.
    /// </summary>
    private static string GetEntryPath(string directory, string entryName)
    {
      string root = System.IO.Path.GetFullPath(string.IsNullOrEmpty(directory) ? "." : directory);
      // The trailing separator keeps a sibling such as "C:\outer\x" from passing the prefix test
      // for "C:\out".
      if (!root.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
        root += System.IO.Path.DirectorySeparatorChar;
      string full = System.IO.Path.GetFullPath(System.IO.Path.Combine(root, entryName));
      return full.StartsWith(root, StringComparison.OrdinalIgnoreCase) ? full : null;
    }

    public static Stream GetStream(Stream reader, string name)
    {
      using(GZipInputStream gs = new GZipInputStream(reader))
      {
        using(TarInputStream tarInputStream = new TarInputStream(gs))
        {
          TarEntry entry = tarInputStream.GetNextEntry();
          while (entry != null)
          {
            if (!entry.IsDirectory)
            {
              // Matching is exact and case-sensitive, and directory entries are never returned.
              if (entry.Name == name)
              {
                MemoryStream result = new MemoryStream();
                tarInputStream.CopyEntryContents(result);
                // The copy is rewound so the caller reads it from the start.
                result.Seek(0, SeekOrigin.Begin);
                return result;
              }
            }
            entry = tarInputStream.GetNextEntry();
          }
        }
      }
      // Null means no file entry had that name.
      return null;
    }
  }
}
