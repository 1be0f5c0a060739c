/*
 * Reads the library metadata document into a tree of category folders and offers a walk over every
 * image in it. Root is not read from the XML. Images.LoadImpl sets it to the folder that held the
 * metadata entry and uses it to match image paths against archive entries.
 */
using System.IO;
using System.Xml;
using System;
using System.Collections.Generic;

namespace MineTro.Resources {
    class ImageLibrary : XmlPlist {
        public string Root;
        public int LibraryType;
        public int Version;
        public List<ImageFolder> Categories = new List<ImageFolder>();

        protected override void LoadXmlDictKey(string key, XmlReader xr) {
            switch (key) {
                case "Categories":
                    // Top-level folders keep a null ParentFolder, so their FullName is just their
                    // own name followed by '/'.
                    Categories = LoadXmlArray<ImageFolder>(xr);
                    break;
                case "LibraryType":
                    LibraryType = xr.ReadElementContentAsInt();
                    break;
                case "Version":
                    Version = xr.ReadElementContentAsInt();
                    break;
                default:
                    base.LoadXmlDictKey(key, xr);
                    break;
            }
        }

        public void LoadXml(Stream xmlStream) {
            using(XmlTextReader xr = new XmlTextReader(xmlStream)){
                // Whitespace nodes are dropped so that XmlPlist's node-type and name checks only
                // ever see elements.
                xr.WhitespaceHandling = WhitespaceHandling.None;
                xr.XmlResolver = null;
                // Exceptions from the first move to content are caught. The reader then looks
                // ahead for the first dict element and parses it as the root.
                try{
                    xr.MoveToContent();
                }catch(System.Net.WebException){
                }catch(System.Xml.XmlException){
                }

                xr.ReadToFollowing("dict");
                LoadXmlDict(xr);
            }
        }
        public void ForEachImage(Action<ImageData> action) {
            Categories.ForEach(delegate(ImageFolder ig) { ig.ForEachImage(action); });
        }
    }
}
