/*
 * Turns image archives in zip, tar or gzip-compressed tar form into dictionaries of LibImage keyed
 * by name. Two archives embedded in the assembly are loaded on first use and kept in static
 * fields; other streams go through the public Load. Each entry is read whole into memory. Metadata
 * is parsed into an ImageLibrary, and some image entries have a trailing block of bytes moved to
 * the front before decoding. When metadata is found, the result is rebuilt with keys made of
 * localized category paths.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using PowerGui.Utils;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Tar;
using ICSharpCode.SharpZipLib.GZip;

namespace MineTro.Resources {
    public static class Images {
        /// <summary>
        /// Chooses how LoadImpl unpacks the stream; TGz is gunzipped and then read as Tar.
        /// </summary>
        public enum ArchiveFormat {
            Zip,
            Tar,
            TGz,
        }

        static Dictionary<String, LibImage> adornments;
        static Dictionary<String, LibImage> graphicLib;

        /// <summary>
        /// Caches LocalizeDirName results by the path exactly as given, for the life of the
        /// process.
        /// </summary>
        static Dictionary<string, string> localizedNames = new Dictionary<string, string>();

        public static Dictionary<String, LibImage> Adornments {
            get {
                if (adornments == null) {
                    adornments = Load("adornments.zip");
                }
                return adornments;
            }
        }

        public static Dictionary<String, LibImage> GraphicsLibrary {
            get {
                if (graphicLib == null) {
                    graphicLib = Load("default.nmglib.zip");
                }
                return graphicLib;
            }
        }


        /// <summary>
        /// The resource name is resolved relative to the namespace of Images. The stream is
        /// disposed only after LoadImpl has read every entry from it, and embedded archives are
        /// always read as zip with platinumContent false.
        /// </summary>
        static Dictionary<String, LibImage> Load(String archive) {
            using (Stream s = typeof(Images).Assembly.GetManifestResourceStream(typeof(Images), archive)) {
                return Load(s, Images.ArchiveFormat.Zip, false);
            }
        }

        /// <summary>
        /// Maps an entry name to the key used in the result and flags how to treat it. Example:
        /// 'cat.nmlpng' has extension '.nmlpng', which starts with '.nml', so four characters are
        /// cut, giving '.png', reorder true and the name 'cat.png'. 'cat.nmpng' also becomes
        /// 'cat.png', while 'cat.PNG' gets no reorder and becomes 'cat.png' because the extension
        /// was lower-cased.
        /// </summary>
        static String GetInfo(String file, out bool reorder, out bool isImage) {
            String ext = Path.GetExtension(file).ToLower();

            if (ext.StartsWith(".nm")) {
                reorder = true;
                ext = "." + ext.Substring(ext.StartsWith(".nml") ? 4 : 3);
            } else {
                reorder = false;
            }

            // Only the extension is judged: ImageUtil.IsImage gets a dummy name that carries it.
            isImage = ImageUtil.IsImage("x" + ext);
            return Path.ChangeExtension(file, ext);
        }

        public static Dictionary<String, LibImage> Load(Stream stream, Images.ArchiveFormat fmt, bool platinumContent) {
            return LoadImpl(stream, fmt, platinumContent);
        }


        /// <summary>
        /// ret is keyed by GetInfo's name and is what comes back when no metadata is found. all is
        /// keyed by the lower-cased entry name so metadata paths can be matched without regard to
        /// case. Metadata may come before or after the images, since matching waits until every
        /// entry has been read.
        /// </summary>
        static Dictionary<String, LibImage> LoadImpl(Stream stream, Images.ArchiveFormat fmt, bool platinumContent) {

            Dictionary<String, LibImage> ret = new Dictionary<String, LibImage>();
            Dictionary<String, LibImage> all = new Dictionary<String, LibImage>();
            ImageLibrary details = null;
            String file;

            switch (fmt) {
                case Images.ArchiveFormat.TGz:
                    stream = new GZipInputStream(stream);
                    // Falls into the Tar case with the gzip-decoding stream in place of the raw
                    // one.
                    goto case Images.ArchiveFormat.Tar;

                case Images.ArchiveFormat.Tar: {
                        TarInputStream tar = new TarInputStream(stream);
                        TarEntry te;
                        while ((te = tar.GetNextEntry()) != null) {
                            String entryFile = te.Name;
                            if (te.IsDirectory) {
                                continue;
                            }

                            // Every entry is copied into memory first, because plist parsing and
                            // image decoding both need its full content.
                            using (MemoryStream ms = new MemoryStream()) {
                                bool reorder;
                                bool isImage;

                                tar.CopyEntryContents(ms);

                                // If an archive holds more than one metaData.plist, the last one
                                // read is used. Root is its entry name's folder part, empty at the
                                // archive's root.
                                if (Path.GetFileName(entryFile).ToLower() == "metadata.plist") {
                                    details = new ImageLibrary();
                                    details.Root = entryFile.Substring(0, entryFile.Length - Path.GetFileName(entryFile).Length);
                                    ms.Position = 0;
                                    details.LoadXml(ms);
                                    continue;
                                }
                                file = GetInfo(entryFile, out reorder, out isImage);

                                if (!isImage) {
                                    continue;
                                }
                                byte[] bits = ms.ToArray();


                                // Moves the last box bytes to the front and shifts the rest down
                                // behind them. Example with box 432 and 1000 bytes: bytes 568 to
                                // 999 become 0 to 431, and bytes 0 to 567 become 432 to 999.
                                if (reorder) {
                                    int box = platinumContent ? 321 : 432;
                                    // Entries shorter than box cannot be rotated and are dropped.
                                    if (bits.Length < box) {
                                        continue;
                                    }
                                    byte[] icon = new byte[box];
                                    Buffer.BlockCopy(bits, bits.Length - box, icon, 0, box);
                                    Buffer.BlockCopy(bits, 0, bits, box, bits.Length - box);
                                    Buffer.BlockCopy(icon, 0, bits, 0, box);
                                }

                                LibImage im = new LibImage(entryFile, bits);
                                // Reading Image decodes the bytes now; entries that do not decode
                                // to an image are dropped.
                                if (im.Image == null) {
                                    continue;
                                }
                                // When two entries map to the same key, such as 'a.png' and
                                // 'a.nmpng', the one read later stays.
                                ret[file] = im;
                                all[entryFile.ToLower()] = im;
                            }
                        }
                        break;
                    }
                case Images.ArchiveFormat.Zip: {
                        ZipInputStream zstream = new ZipInputStream(stream);
                        ZipEntry ze;
                        while ((ze = zstream.GetNextEntry()) != null) {
                            String entryFile = ze.Name;
                            if (!ze.IsFile) {
                                continue;
                            }

                            using (MemoryStream ms = new MemoryStream()) {
                                bool reorder;
                                bool isImage;

                                int size = 1024;
                                byte[] data = new byte[size];
                                // Read returns 0 at the end of the current entry, so this loop
                                // collects only that entry's bytes, in chunks of up to 1024.
                                while ((size = zstream.Read(data, 0, data.Length)) > 0) {
                                    ms.Write(data, 0, size);
                                }

                                if (Path.GetFileName(entryFile).ToLower() == "metadata.plist") {
                                    details = new ImageLibrary();
                                    details.Root = entryFile.Substring(0, entryFile.Length - Path.GetFileName(entryFile).Length);
                                    ms.Position = 0;
                                    details.LoadXml(ms);
                                    continue;
                                }
                                file = GetInfo(entryFile, out reorder, out isImage);

                                if (!isImage) {
                                    continue;
                                }
                                // The chunk buffer is reused to hold the entry's full bytes; from
                                // here on the steps mirror the Tar case.
                                data = ms.ToArray();

                                if (reorder) {
                                    int box = platinumContent ? 321 : 432;
                                    if (data.Length < box) {
                                        continue;
                                    }
                                    byte[] icon = new byte[box];
                                    Buffer.BlockCopy(data, data.Length - box, icon, 0, box);
                                    Buffer.BlockCopy(data, 0, data, box, data.Length - box);
                                    Buffer.BlockCopy(icon, 0, data, 0, box);
                                }

                                LibImage im = new LibImage(entryFile, data);
                                if (im.Image == null) {
                                    continue;
                                }
                                ret[file] = im;
                                all[entryFile.ToLower()] = im;
                            }
                        }
                        break;
                    }
            }

            // With metadata, ret is replaced entirely. Only images listed in the metadata and
            // present in the archive stay, keyed by localized folder path plus file name without
            // extension. Each non-blank OtherCategories path adds another key for the same
            // LibImage. Example: 'tabby.png' in folder 'Cats' under 'Animals', with Root 'lib/',
            // is looked up as 'lib/tabby.png' and stored as 'Animals/Cats/tabby', with each folder
            // part translated if GraphicCategories has it.
            if (details != null) {
                Dictionary<String, LibImage> ret2 = new Dictionary<String, LibImage>();
                details.ForEachImage(delegate(ImageData ig) {
                    LibImage img;
                    if (!all.TryGetValue(details.Root.ToLower() + ig.ImageFilePath.ToLower(), out img)) {
                        return;
                    }
                    // Setting Keywords copies the list and translates its entries.
                    img.Keywords = ig.Keywords;
                    String name = Path.GetFileNameWithoutExtension(ig.ImageFilePath);
                    ret2[LocalizeDirName(ig.ParentFolder.FullName) + name] = img;
                    foreach (String other in ig.OtherCategories) {
                        if (other.Trim() != "") {
                            ret2[LocalizeDirName(other) + name] = img;
                        }
                    }
                });
                ret = ret2;
            }
            return ret;
        }

        /// <summary>
        /// Splits a slash-separated path and replaces each part found in Strings.GraphicCategories
        /// with its translation. It then rejoins the parts with a '/' after each. Example:
        /// 'Animals//Cats' gives 'Animals/Cats/' when neither part is translated.
        /// </summary>
        static String LocalizeDirName(String name) {
            if (localizedNames.ContainsKey(name)) {
                return localizedNames[name];
            }
            // Empty parts (the '/' a folder's FullName ends with) are dropped, so every part gets
            // one '/'.
            string[] parts = name.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < parts.Length; i++) {
                if (Strings.GraphicCategories.ContainsKey(parts[i])) {
                    parts[i] = Strings.GraphicCategories[parts[i]];
                }
            }
            StringBuilder sb = new StringBuilder();
            foreach (String part in parts) {
                sb.AppendFormat("{0}/", part);
            }
            localizedNames[name] = sb.ToString();

            return localizedNames[name];
        }
    }
}
