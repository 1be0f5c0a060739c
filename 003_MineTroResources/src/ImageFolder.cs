/*
 * Represents one category in the metadata's folder tree, holding its images and subfolders. Once
 * loaded, each of those gets a back link to this folder. The back links let FullName build a path
 * by walking upward, and ForEachImage walks the whole subtree.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace MineTro.Resources {
    class ImageFolder : XmlPlist {
        public ImageFolder ParentFolder;
        public string CategoryName;

        public List<ImageData> Graphics = new List<ImageData>();
        public List<ImageFolder> SubCategories = new List<ImageFolder>();

        protected override void LoadXmlDictKey(string key, XmlReader xr) {
            switch (key) {
                case "CategoryName":
                    CategoryName = xr.ReadElementContentAsString();
                    break;
                case "Graphics":
                    Graphics = LoadXmlArray<ImageData>(xr);
                    // Each child's ParentFolder is set after the whole array is read;
                    // Images.LoadImpl later reads ParentFolder.FullName for every image.
                    Graphics.ForEach(delegate(ImageData ig) { ig.ParentFolder = this; });
                    break;
                case "SubCategories":
                    SubCategories = LoadXmlArray<ImageFolder>(xr);
                    SubCategories.ForEach(delegate(ImageFolder ig) { ig.ParentFolder = this; });
                    break;
                default:
                    base.LoadXmlDictKey(key, xr);
                    break;
            }
        }

        public string FullName {
            get {
                // Formatting ParentFolder calls its ToString, so the path is built recursively,
                // and a null parent formats as empty. Example: 'Cats' under top-level 'Animals'
                // gives 'Animals/Cats/'.
                return String.Format("{0}{1}/", ParentFolder, CategoryName);
            }
        }

        public override string ToString() {
            return FullName;
        }

        /// <summary>
        /// Depth first: this folder's own images in list order, then each subfolder's images in
        /// turn.
        /// </summary>
        public void ForEachImage(Action<ImageData> action) {
            Graphics.ForEach(delegate(ImageData ig) { action(ig); });
            SubCategories.ForEach(delegate(ImageFolder ig) { ig.ForEachImage(action); });
        }
    }
}
