/*
 * Parses a text resource of quoted key and value pairs, one per line, into a dictionary and offers
 * lookups and a key comparison. The constructor reads the stream to its end, detecting the
 * encoding from a byte order mark, and passes every line to AddLine. A later line with the same
 * key overwrites an earlier one.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Globalization;

namespace MineTro.Resources {
    public class StringDict {

        Dictionary<String, String> strings;

        public StringDict(Stream s) {
            StreamReader reader = new StreamReader(s, true);
            this.strings = new Dictionary<String, String>();

            String line;
            while ((line = reader.ReadLine()) != null) {
                AddLine(line);
            }
        }

        [Flags]
        enum StringState {
            Start = 0,
            Quote1 = 1,
            String1 = 2,
            Quote3 = 3,
            String2 = 4,
            Sep = 5,
            Escape = 8,
        }

        void AddLine(String line) {
            StringBuilder key = new StringBuilder();
            StringBuilder val = new StringBuilder();

            line = line.Trim();
            if (line.StartsWith("/*") || line.StartsWith("//")) {
                return;
            }

            StringState state = StringState.Start;
            for (int i = 0; i < line.Length; i++) {
                char ch = line[i];
                switch (ch) {
                    case '\"':
                        switch (state) {
                            case StringState.Start: state = StringState.String1; break;
                            case StringState.String1: state = StringState.Sep; break;
                            case StringState.Sep: state = StringState.String2; break;
                            case StringState.String2: goto done;
                        } continue;
                    case '\\':
                        //unicode char
                        // The escape is 7 characters long; i is left on its last one, which the
                        // loop steps past. A backslash ending the line stays as it is.
                        if (i + 7 <= line.Length && line.Substring(i, 3) == "\\\\U") {
                            int unicodeChar;
                            // A run that is not valid hex leaves unicodeChar at 0.
                            Int32.TryParse(line.Substring(i + 3, 4), NumberStyles.HexNumber, null, out unicodeChar);
                            i += 6;
                            ch = (char)unicodeChar;
                        } else if (i + 1 < line.Length) {
                            ch = line[++i];
                        }
                        break;
                }

                if (state == StringState.String1) {
                    key.Append(ch);
                } else if (state == StringState.String2) {
                    val.Append(ch);
                }
            }
        done:
            strings[key.ToString()] = val.ToString();
        }

        public ICollection<String> Keys {
            get {
                return strings.Keys;
            }
        }

        /// <summary>
        /// Returns null for a null key or a key that is not present, rather than throwing.
        /// </summary>
        public String this[String key] {
            get {
                if (key == null) {
                    return null;
                }
                String ret;
                strings.TryGetValue(key, out ret);
                return ret;
            }
            internal set {
                strings[key] = value;
            }
        }

        public bool ContainsKey(String s) {
            return strings.ContainsKey(s);
        }
        /// <summary>
        /// Keys are unique, so equal counts plus every key here being found in sd means both hold
        /// the same key set.
        /// </summary>
        public bool SameKeys(StringDict sd) {
            if (sd == null) {
                return false;
            }
            if (strings.Count != sd.strings.Count) {
                return false;
            }
            foreach (String key in this.Keys) {
                if (!sd.strings.ContainsKey(key)) {
                    return false;
                }
            }
            return true;
        }
    }
}
