/*
 * Base for objects read from plist-style XML built of dict, key, array and string elements. Each
 * loader expects the reader on the opening element and leaves it just past the matching end
 * element. It throws ArgumentException when the expected element is not where it should be.
 * LoadXmlDict hands each key's name to the overridable LoadXmlDictKey, which must consume exactly
 * one value element.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace MineTro.Resources {
    class XmlPlist {

        static public List<string> LoadXmlStringArray(XmlReader xr)
        {
            List<string> ret = new List<string>();
            if (xr.NodeType != XmlNodeType.Element || xr.Name != "array") {
                throw new ArgumentException();
            }
            // A self-closing array yields an empty list after one Read moves past it.
            if (xr.IsEmptyElement) {
                xr.Read();
                return ret;
            }
            xr.Read();
            // The loop stops at the first node that is not a string element, and that node must
            // then be the closing array tag.
            while ((xr.Name == "string") && (xr.NodeType == XmlNodeType.Element)) {
                ret.Add(xr.ReadElementContentAsString());
            }
            if (xr.NodeType != XmlNodeType.EndElement || xr.Name != "array") {
                throw new ArgumentException();
            }
            xr.Read();
            return ret;
        }

        static public List<T> LoadXmlArray<T>(XmlReader xr) where T : XmlPlist, new() {
            List<T> ret = new List<T>();
            if (xr.NodeType != XmlNodeType.Element || xr.Name != "array") {
                throw new ArgumentException();
            }

            if (xr.IsEmptyElement) {
                xr.Read();
                return ret;
            }

            xr.Read();
            while ((xr.Name == "dict") && (xr.NodeType == XmlNodeType.Element)) {
                // Each item reads its own dict and leaves the reader on the next sibling.
                T item = new T();

                item.LoadXmlDict(xr);

                ret.Add(item);
            }
            if (xr.NodeType != XmlNodeType.EndElement || xr.Name != "array") {
                throw new ArgumentException();
            }
            xr.Read();
            return ret;
        }

        public virtual void LoadXmlDict(XmlReader xr) {

            if (xr.NodeType != XmlNodeType.Element || xr.Name != "dict") {
                throw new ArgumentException();
            }
            if (xr.IsEmptyElement) {
                xr.Read();
                return;
            }

            xr.Read();

            while ((xr.NodeType == XmlNodeType.Element) && (xr.Name == "key")) {
                // ReadElementContentAsString moves past the closing key tag, so the reader sits on
                // the value element when LoadXmlDictKey runs.
                LoadXmlDictKey(xr.ReadElementContentAsString(), xr);
            }
            if (xr.NodeType != XmlNodeType.EndElement || xr.Name != "dict") {
                throw new ArgumentException();
            }
            xr.Read();
        }

        /// <summary>
        /// Unknown keys are written to the console, and their value element is skipped together
        /// with all its children.
        /// </summary>
        protected virtual void LoadXmlDictKey(string key, XmlReader xr) {
            Console.WriteLine("Unknown tag: <{0}>", xr.Name);
            xr.Skip();
        }
    }
}
