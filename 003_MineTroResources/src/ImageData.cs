/*
 * Holds one image entry from the library metadata: its paths, size, keywords and extra category
 * paths. XmlPlist.LoadXmlDict calls LoadXmlDictKey once per key, with the reader on the value
 * element. Each known key reads its own value, and any other key goes to the base, which logs it
 * and skips it. The folder that loads the entry sets ParentFolder.
 */
using System.Collections.Generic;
using System.Xml;

namespace MineTro.Resources {
    class ImageData : XmlPlist {

        public ImageFolder ParentFolder;

        public string ImageFilePath;
        public string ThumbnailPath;
        public int ImageHeight;
        public int ImageWidth;
        public List<string> Keywords = new List<string>();
        public List<string> OtherCategories = new List<string>();

        protected override void LoadXmlDictKey(string key, XmlReader xr) {
            switch (key) {
                case "ImageFilePath":
                    ImageFilePath = xr.ReadElementContentAsString();
                    break;
                case "ThumbnailPath":
                    ThumbnailPath = xr.ReadElementContentAsString();
                    break;
                case "ImageHeight":
                    ImageHeight = xr.ReadElementContentAsInt();
                    break;
                case "ImageWidth":
                    ImageWidth = xr.ReadElementContentAsInt();
                    break;
                case "Keywords":
                    // The list read from the array replaces the starting empty one, so an entry
                    // with no Keywords key keeps an empty list rather than null.
                    Keywords = LoadXmlStringArray(xr);
                    break;
                case "OtherCategories":
                    OtherCategories = LoadXmlStringArray(xr);
                    break;
                default:
                    base.LoadXmlDictKey(key, xr);
                    break;
            }
        }
    }
}
