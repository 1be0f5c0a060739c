/*
 * Holds the two translation dictionaries. Each is parsed on first use from byte data supplied by
 * GraphicStrings, after its Culture is set to the preferred culture, and then kept in a static
 * field.
 */
using System;
using System.Collections.Generic;

namespace MineTro.Resources {
    public class Strings {
        static StringDict _graphics;
        static StringDict _graphicCategories;

        public static StringDict Graphics {
            get {
                // Culture is assigned on every access; the dictionary itself is built only on the
                // first.
                GraphicStrings.Culture = GUI.WindowSettings.Shared.PreferedCulture;
                if (_graphics == null) {
                    using (System.IO.Stream gStr = new System.IO.MemoryStream(Resources.GraphicStrings.Graphics)) {
                        _graphics = new StringDict(gStr);
                    }
                }
                return _graphics;
            }
        }

        public static StringDict GraphicCategories {
            get {
                if (_graphicCategories == null) {
                    GraphicStrings.Culture = GUI.WindowSettings.Shared.PreferedCulture;
                    using (System.IO.Stream gStr = new System.IO.MemoryStream(Resources.GraphicStrings.GraphicCategories)) {
                        _graphicCategories = new StringDict(gStr);
                    }

                    //need to duplicate short name keys, e.g. "Book+/Books" will create an "Books" key also
                    List<String> keys = new List<string>(_graphicCategories.Keys);
                    foreach (String key in keys) {
                        string[] keyParts = key.Split('/');
                        if (keyParts.Length >= 2) {
                            string[] transParts = _graphicCategories[key].Split('/');
                            // If splitting on '/' gives a different count, the value is split on
                            // the full-width slash instead; when the counts still differ, no short
                            // keys are added. Example: key 'A/B' with value 'C／D' adds A as C and
                            // B as D.
                            if (transParts.Length != keyParts.Length) {
                                transParts = _graphicCategories[key].Split('／');
                            }
                            if (keyParts.Length == transParts.Length) {
                                for (int i = 0; i < keyParts.Length; i++) {
                                    _graphicCategories[keyParts[i]] = transParts[i];
                                }
                            }
                        }
                    }
                }
                return _graphicCategories;
            }
        }
    }
}
