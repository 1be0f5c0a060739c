/*
 * Maps font names between Mac-style hyphenated names, Windows family names and System.Drawing
 * fonts. Family lookups by either kind of name scan the installed families for the longest
 * matching prefix. They cache the result, misses included, in one static dictionary shared by both
 * lookups. GetFont and InferFont build a Font from a name or from an attribute dictionary, falling
 * back to another bold/italic combination when the family lacks the requested style. Bundled .ttf
 * files are loaded into a private collection on first request.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections;
using System.Reflection;
using System.Drawing.Text;
using System.Drawing;
using PowerGui.Text;
using System.Text;

namespace MineTro.Data.Utils
{
    public class FontManager
    {
        /// <summary>
        /// Created on the first FontResources call and reused afterwards.
        /// </summary>
        static private PrivateFontCollection fontResource;

        /// <summary>
        /// The family:
        ///  * key = font name
        ///  * value = matching font family; or the Dummy if failed to match any
        ///
        /// We cache so that we don't go through the matching every time.
        /// </summary>
        static private object dummy;

        /// <summary>
        /// Sets up the miss marker and the empty cache before any lookup can run.
        /// </summary>
        static FontManager()
        {
            dummy = new object();
            families = new Dictionary<string, object>();
        }

        /// <summary>
        /// Cache from a requested name to its FontFamily, or to dummy after a failed match. Mac and
        /// Windows lookups share it, so a name already cached by one is answered by the other
        /// without matching again.
        /// </summary>
        static Dictionary<string, object> families;

        /// <summary>
        /// Fonts the resources.
        /// </summary>
        public static FontFamily[] FontResources()
        {
            // Loads .ttf files once, from the assembly's own directory and from a res folder
            // beside it. Later calls return the families already loaded, even if files were added
            // since.
            if (fontResource == null)
            {
                fontResource = new PrivateFontCollection();
                LoadFontResource(".");
                LoadFontResource("../res");
            }
            return fontResource.Families;
        }

        private static void LoadFontResource(string dir)
        {
            // Paths are resolved against the executing assembly's location, not the working
            // directory. Only the top directory is searched, and a missing directory is skipped.
            string top = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            dir = Path.Combine(top, dir);
            dir = Path.GetFullPath(dir);
            if (Directory.Exists(dir))
            {
                foreach (string file in Directory.GetFiles(dir, "*.ttf"))
                {
                    fontResource.AddFontFile(file);
                }
            }
        }


        /// <summary>
        /// Gets the name of the mac os X.
        /// </summary>
        /// <param name="font">The font.</param>
        public static string GetMacOSXName(Font font)
        {
            if (font == null)
            {
                return null;
            }
            // remove any whitespace
            StringBuilder buffer = new StringBuilder(font.Name.Length);
            // Whitespace is dropped and style suffixes are appended, so bold italic Times New
            // Roman gives "TimesNewRoman-Bold-Italic". Underline and strikeout are not encoded.
            foreach (char cip in font.Name)
            {
                if (!char.IsWhiteSpace(cip))
                {
                    buffer.Append(cip);
                }
            }
            // add the styles
            if ((font.Style & FontStyle.Bold) != 0)
            {
                buffer.Append("-Bold");
            }
            if ((font.Style & FontStyle.Italic) != 0)
            {
                buffer.Append("-Italic");
            }
            return buffer.ToString();
        }


        /// <summary>
        /// Gets the font.
        /// </summary>
        /// <param name="macname">The macname.</param>
        /// <param name="size">The size.</param>
        public static Font GetFont(string macname, float size)
        {
            TextStyle style = new TextStyle();
            // The family comes from prefix matching against the whole name and defaults to generic
            // sans serif when nothing matches.
            style.FontFamily = FontForMACOSXName(macname, FontFamily.GenericSansSerif).Name;
            // Style is read from each hyphen-separated part by case-insensitive substring, so
            // "Helvetica-BoldOblique" sets both bold and italic; "wide" and "thick" also count as
            // bold.
            foreach (string part in macname.Split('-'))
            {
                string lowerPart = part.ToLower();
                if ((lowerPart.IndexOf("bold") > -1) || (lowerPart.IndexOf("wide") > -1))
                {
                    style.Bold = true;
                }
                if ((lowerPart.IndexOf("oblique") > -1) || (lowerPart.IndexOf("italic") > -1))
                {
                    style.Italic = true;
                }
                if ((lowerPart.IndexOf("bold") > -1) || (lowerPart.IndexOf("thick") > -1))//special hack for cocoa font
                {
                    style.Bold = true;
                }
            }
            style.EmSize = size;
            return style.GetFont();
        }

        /// <summary>
        /// Infers the font.
        /// </summary>
        /// <param name="attributes">The attributes.</param>
        /// <param name="defaultF">The default font family.</param>
        public static Font InferFont(IDictionary<string, object> attributes, FontFamily defaultF)
        {
            int underline = 0;
            int strikethrough = 0;

            // Underline and strikethrough values must be boxed ints, because the unboxing cast
            // throws InvalidCastException for other types; any non-zero value turns the style on.
            if (attributes.ContainsKey(NSStringDocument.NSUnderlineStyleAttributeName))
            {
                underline = (int)attributes[NSStringDocument.NSUnderlineStyleAttributeName];
            }
            if (attributes.ContainsKey(NSStringDocument.NSStrikethroughStyleAttributeName))
            {
                strikethrough = (int)attributes[NSStringDocument.NSStrikethroughStyleAttributeName];
            }
            FontStyle fs = FontStyle.Regular;
            FontFamily fam = defaultF;
            float size = 12;
            // A Windows font entry takes precedence over an NSFont entry, and with neither present
            // the method returns null.
            NMWinFont winF = attributes.ContainsKey(NSStringDocument.NMWinFontAttributeName) ? (NMWinFont)attributes[NSStringDocument.NMWinFontAttributeName] : null;// Win/.NET uses this
            if (winF != null)
            {
                // The Windows name goes through the cached family lookup, falling back to
                // defaultF, and its size replaces the default of 12.
                fam = FontManager.FontForWinName(winF.Name, defaultF);
                size = winF.Size;
                if (winF.Bold)
                    fs |= FontStyle.Bold;
                if (winF.Italic)
                    fs |= FontStyle.Italic;
            }
            else
            {
                Font font = attributes.ContainsKey(NSStringDocument.NSFontAttributeName) ? (Font)attributes[NSStringDocument.NSFontAttributeName] : null;
                if (font == null)
                    return null;
                fam = font.FontFamily;
                fs = font.Style;
                size = font.SizeInPoints;
            }

            if (strikethrough != 0)
            {
                fs |= FontStyle.Strikeout;
            }
            if (underline != 0)
            {
                fs |= FontStyle.Underline;
            }
            // An ArgumentException from the style fallback or from the Font constructor becomes a
            // null result.
            try
            {
                return FontManager.GetFont(fam, size, fs);
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        private static Font GetFont(FontFamily fam, float emHeight, FontStyle fs)
        {
            // When the requested style is missing, italic is flipped first, then bold, then both.
            // Only italic and bold survive the fallback: if Bold|Italic|Underline is unavailable,
            // it tries Bold, then Italic, then Regular, dropping underline and strikeout. If none
            // of these exists, ArgumentException is thrown.
            if (!fam.IsStyleAvailable(fs))
            {
                bool italic = ((fs & FontStyle.Italic) != 0);
                bool bold = ((fs & FontStyle.Bold) != 0);
                if (fam.IsStyleAvailable(GetStyle(!italic, bold)))
                {
                    fs = GetStyle(!italic, bold);
                }
                else
                    if (fam.IsStyleAvailable(GetStyle(italic, !bold)))
                    {
                        fs = GetStyle(italic, !bold);
                    }
                    else
                        if (fam.IsStyleAvailable(GetStyle(!italic, !bold)))
                        {
                            fs = GetStyle(!italic, !bold);
                        }
                        else
                        {
                            throw new ArgumentException("fs");
                        }
            }
            // A zero or negative size falls back to 12 points, because Font rejects sizes that are
            // not positive.
            if (emHeight <= 0)
            {
                emHeight = 12;
            }
            return new Font(fam, emHeight, fs);
        }

        private static FontStyle GetStyle(bool italic, bool bold)
        {
            FontStyle fs = FontStyle.Regular;
            if (italic)
            {
                fs |= FontStyle.Italic;
            }
            if (bold)
            {
                fs |= FontStyle.Bold;
            }
            return fs;
        }


        /// <summary>
        /// Fontses for macosx name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="defaultF">The default F.</param>
        public static FontFamily FontForMACOSXName(string name, FontFamily defaultF)
        {

            string aname = SimplifiedName(name);
            // The cache is keyed on the raw name, while the matching below uses the simplified
            // form.
            if (families.ContainsKey(name))
            {
                if (families[name] == dummy)
                {
                    return defaultF;
                }
                return (FontFamily)families[name];
            }
            int found = 0;
            FontFamily found_f = null;
            foreach (FontFamily fam in FontFamily.Families)
            {
                string face = SimplifiedName(fam.Name);
                // Keeps the longest family whose simplified name prefixes the simplified request.
                // For "ArialNarrow-Bold", "Arial Narrow" (12 characters) beats "Arial" (5); length
                // is measured on the family name before it is simplified.
                if (aname.StartsWith(face) && fam.Name.Length > found)
                {
                    found_f = fam;
                    found = fam.Name.Length;
                }
            }
            // Misses are cached as dummy, so later calls skip the scan and return whatever
            // defaultF they pass.
            if (found_f == null)
            {
                families[name] = dummy;
                return defaultF;
            }
            families[name] = found_f;
            return found_f;
        }

        /// <summary>
        /// Fonts for W in name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="defaultF">The default F.</param>
        public static FontFamily FontForWinName(string name, FontFamily defaultF)
        {
            if (families.ContainsKey(name))
            {
                if (families[name] == dummy)
                {
                    return defaultF;
                }
                return (FontFamily)families[name];
            }
            int found = 0;
            FontFamily found_f = null;
            foreach (FontFamily fam in FontFamily.Families)
            {
                // familyName can (often? always?, some?) include the weightname, at
                // least the calculator has names where an exact match is needed in
                // this case, so start with that.
                string facename = fam.Name;
                // Windows matching is case-sensitive and uses raw names. An exact match stops the
                // scan; otherwise the longest prefix wins.
                if (name == facename)
                {
                    found_f = fam;
                    break; // prefect match, no reason to look for anything else
                }
                if (name.StartsWith(facename) && facename.Length > found)
                {
                    found_f = fam;
                    found = facename.Length;
                }
            }
            if (found_f == null)
            {
                families[name] = dummy;
                return defaultF;
            }
            families[name] = found_f;
            return found_f;
        }

        /// <summary>
        /// Removes whitespace and lower cases the name for comparison
        /// </summary>
        /// <param name="name">The name.</param>
        private static string SimplifiedName(string name)
        {
            // Lowercases with the invariant culture so that comparisons do not depend on the
            // current culture.
            StringBuilder buffer = new StringBuilder(name.Length);
            foreach (char cip in name)
            {
                if (!char.IsWhiteSpace(cip))
                {
                    buffer.Append(char.ToLowerInvariant(cip));
                }
            }
            return buffer.ToString();
        }
    }
}
