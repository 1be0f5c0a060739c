/*
 * Wraps one library image backed either by a file path or by bytes held in memory. A file-backed
 * image is decoded on demand and held only through a weak reference, so it is read from disk again
 * after collection; an in-memory image is decoded once and kept. Its display name and keywords are
 * translated through Strings.Graphics where a translation exists. It also provides a 16-pixel
 * thumbnail, search matching and export to a data object.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using MineTro.GUI;
using PowerGui.Utils;

namespace MineTro.Resources {

    /// <summary>
    /// The decoded image, the thumbnail and the decode flag are not serialized, so a deserialized
    /// copy decodes again from data or from the path.
    /// </summary>
    [Serializable]
    public class LibImage {

        public const string LibImageFormat = "MineTro.Resources.LibImage";

        internal String pathData;
        internal Byte[] data;
        internal String fullpath;
        internal String friendlyName;

        [NonSerialized]
        internal Image image;
        [NonSerialized]
        bool imageInitialized;

        /// <summary>
        /// Shared marker stored in minimage when there is no image, so GetMinimage does not retry;
        /// the 'as Image' cast turns it back into null.
        /// </summary>
        static Object nullimage = new Object();

        [NonSerialized]
        Object minimage;

        List<String> keywords = new List<String>();

        System.WeakReference cachedImage;

        /// <summary>
        /// Used for files on disk: pathData and fullpath hold the same path, and a null or empty
        /// path throws.
        /// </summary>
        public LibImage(String diskName) {
            if (String.IsNullOrEmpty(diskName)) {
                throw new ArgumentNullException();
            }
            this.pathData = diskName;
            this.fullpath = diskName;
            this.friendlyName = Path.GetFileNameWithoutExtension(fullpath);
        }

        public LibImage(String fileName, Byte[] data) {
            this.data = data;
            this.fullpath = fileName;
            this.friendlyName = Path.GetFileNameWithoutExtension(fileName);

            if (Strings.Graphics.ContainsKey(friendlyName)) {
                friendlyName = Strings.Graphics[friendlyName];
            }
        }

        /// <summary>
        /// The setter copies the given list and treats null as empty. It removes null or empty
        /// entries and replaces any entry with its Strings.Graphics translation. Walking backwards
        /// keeps RemoveAt from shifting entries not yet visited.
        /// </summary>
        public List<String> Keywords {
            get { return keywords; }
            set {
                if (value == null) {
                    value = new List<string>();
                }
                this.keywords = new List<string>(value);
                for (int i = keywords.Count; i-- > 0; ) {
                    if (String.IsNullOrEmpty(keywords[i])) {
                        keywords.RemoveAt(i);
                    } else if (Strings.Graphics.ContainsKey(keywords[i])) {
                        keywords[i] = Strings.Graphics[keywords[i]];
                    }
                }
            }
        }

        public Byte[] Data {
            get { return this.data; }
        }

        public String FullPath {
            get { return this.fullpath; }
        }

        public String Filename {
            get { return Path.GetFileName(fullpath); }
            internal set { }
        }

        public String FriendlyName {
            get { return this.friendlyName; }
            set { this.friendlyName = value; }
        }

        /// <summary>
        /// pathData takes priority. For in-memory data, imageInitialized is set after the first
        /// attempt, so a failed decode that returned null is not retried on every access.
        /// </summary>
        public Image Image {
            get {
                if (pathData != null) {
                    return GetCachedDiskImage();
                } else {
                    if (image == null && !imageInitialized) {
                        image = ImageUtil.GetImage(data);
                    }
                    imageInitialized = true;
                    return image;
                }
            }

        }

        /// <summary>
        /// Scales the image to fit 16 by 16, keeping its aspect ratio with integer division and at
        /// least 1 pixel per side. Example: 64x32 has max 64, giving 16x8; 1000x10 gives width 16
        /// and height 160/1000 = 0, raised to 1. Images already within 16 by 16 are reused as they
        /// are.
        /// </summary>
        public Image GetMinimage() {

            if (minimage == null) {

                Image bigger = Image;
                if (bigger == null) {
                    minimage = LibImage.nullimage;
                    return null;
                }
                if (bigger.Width <= 16 && bigger.Height <= 16) {
                    minimage = bigger;
                } else {
                    int width = bigger.Width;
                    int height = bigger.Height;

                    int max = width > height ? width : height;
                    width = (width * 16) / max;
                    if (width == 0) {
                        width = 1;
                    }
                    height = (height * 16) / max;
                    if (height == 0) {
                        height = 1;
                    }

                    minimage = new Bitmap(bigger, width, height);
                }
            }
            return minimage as Image;
        }

        /// <summary>
        /// Publishes the image under several formats. The bitmap formats are added only when
        /// decoding succeeds, and a file drop only when fullpath exists on disk.
        /// </summary>
        public void SetData(IDataObject ido) {
            if (Image != null) {
                ido.SetData(Image);
                ido.SetData(DataFormats.Bitmap, true, Image);
            }
            ido.SetData(LibImageFormat, this);
            ido.SetData(NMDataTypes.NamedImageData, this.ToNamedImage());

            if (File.Exists(fullpath)) {
                ido.SetData(DataFormats.FileDrop, true, fullpath);
            }
            ido.SetData(NMDataTypes.ImageData, data);
        }

        /// <summary>
        /// For a file-backed image, the current file bytes are read; any failure to read falls back
        /// to the data field.
        /// </summary>
        public NamedImageData ToNamedImage() {
            if (!String.IsNullOrEmpty(pathData)) {
                try {

                    Byte[] bytes = File.ReadAllBytes(pathData);
                    return new NamedImageData(Filename, bytes);
                } catch {
                    // fall back to using the bits from memory.
                }
            }
            return new NamedImageData(Filename, data);
        }

        /// <summary>
        /// Searches case-insensitively for the query as a substring of the friendly name, then of
        /// each keyword; a null or empty query matches everything.
        /// </summary>
        public bool Match(String s) {
            if (String.IsNullOrEmpty(s)) {
                return true;
            }
            s = s.ToLower();
            if (this.FriendlyName.ToLower().Contains(s)) {
                return true;
            }

            if (Keywords != null) {
                foreach (String keyword in Keywords) {
                    if (keyword.ToLower().Contains(s)) {
                        return true;
                    }
                }
            }
            return false;

        }

        /// <summary>
        /// A null cached target, whether never set or already collected, leads to a fresh read; a
        /// missing file returns null and caches nothing.
        /// </summary>
        public Image GetCachedDiskImage() {
            Image cI = null;
            if (this.cachedImage != null) {
                cI = cachedImage.Target as Image;
            }
            if (cI != null) {
                return cI;
            }

            if (!File.Exists(this.pathData)) {
                return null;
            }


            using (Stream istream = File.OpenRead(this.pathData)) {
                cI = ImageUtil.GetImage(istream);
            }
            this.cachedImage = new WeakReference(cI);
            return cI;

        }
    }
}
