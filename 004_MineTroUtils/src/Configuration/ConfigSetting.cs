using System;
using System.Collections.Generic;
using System.Xml;

namespace MineTro.Utils.Configuration
{
    /// <summary>
    /// One node of the configuration tree, kept as an element of the Xmlconfig's XML document.
    /// Children are reached by case-insensitive name paths ("General/OnStart" or "General\OnStart")
    /// and created when first reached. A name ending in "##" adds a new child each time.
    /// </summary>
    public class ConfigSetting
    {
        const string NewItemSuffix = "##";

        private XmlElement _element;

        /// <summary>
        /// The entries below the setting, one item element (key, value) per entry; assigning
        /// replaces them all (null leaves none).
        /// </summary>
        public IDictionary<string, string> stringDictionary
        {
            get
            {
                Dictionary<string, string> result = new Dictionary<string, string>();
                foreach (ConfigSetting item in GetNamedChildren("dictionaryItem"))
                    result[item["key"].Value] = item["value"].Value;
                return result;
            }
            set
            {
                foreach (ConfigSetting item in GetNamedChildren("dictionaryItem"))
                    item.Remove();
                if (value == null) return;
                foreach (KeyValuePair<string, string> entry in value)
                {
                    ConfigSetting item = this["dictionaryItem" + NewItemSuffix];
                    item["key"].Value = entry.Key;
                    item["value"].Value = entry.Value;
                }
            }
        }

        internal ConfigSetting(XmlElement element)
        {
            _element = element;
        }

        public ConfigSetting this[string path]
        {
            get
            {
                XmlElement current = _element;
                foreach (string part in path.Split(new char[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    bool alwaysNew = part.EndsWith(NewItemSuffix);
                    string name = XmlConvert.EncodeLocalName(alwaysNew ? part.Substring(0, part.Length - NewItemSuffix.Length) : part);

                    XmlElement child = alwaysNew ? null : FirstNamedChild(current, name);
                    if (child == null)
                    {
                        child = current.OwnerDocument.CreateElement(name);
                        current.AppendChild(child);
                    }
                    current = child;
                }
                return new ConfigSetting(current);
            }
        }

        public string Value
        {
            get { return _element.InnerText; }
            set { _element.InnerText = value ?? ""; }
        }

        /// <summary>
        /// Takes this node and all below it out of the tree.
        /// </summary>
        public void Remove()
        {
            if (_element.ParentNode != null)
                _element.ParentNode.RemoveChild(_element);
        }

        public IList<ConfigSetting> GetNamedChildren(string name)
        {
            List<ConfigSetting> result = new List<ConfigSetting>();
            string encoded = XmlConvert.EncodeLocalName(name);
            foreach (XmlNode node in _element.ChildNodes)
            {
                if (node is XmlElement && string.Equals(node.Name, encoded, StringComparison.OrdinalIgnoreCase))
                    result.Add(new ConfigSetting((XmlElement)node));
            }
            return result;
        }

        public int GetNamedChildrenCount(string name)
        {
            return GetNamedChildren(name).Count;
        }

        static XmlElement FirstNamedChild(XmlElement parent, string name)
        {
            foreach (XmlNode node in parent.ChildNodes)
            {
                if (node is XmlElement && string.Equals(node.Name, name, StringComparison.OrdinalIgnoreCase))
                    return (XmlElement)node;
            }
            return null;
        }
    }
}
