using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Xml;

namespace MineTro.Data.Styles
{
    /// <summary>
    /// The styles the program offers: the built-in ones, read-only, from the Themes folder beside
    /// the program (one subfolder per theme), and the user's custom ones from the Styles folder of
    /// the local application data, where custom styles are saved and deleted.
    /// </summary>
    public static class ThemeStyleProvider
    {
        private static string _themesDirectory;
        private static string _customStylesDirectory;
        private static ObservableCollection<Style> _styles;
        private static List<Theme> _themes;
        private static readonly Dictionary<Guid, string> _customFiles = new Dictionary<Guid, string>();
        private static readonly HashSet<Guid> _builtIn = new HashSet<Guid>();

        public static string ThemesDirectory
        {
            get { return _themesDirectory ?? Path.Combine(Path.GetDirectoryName(typeof(ThemeStyleProvider).Assembly.Location), "Themes"); }
            set { _themesDirectory = value; _styles = null; }
        }

        public static string CustomStylesDirectory
        {
            get { return _customStylesDirectory ?? Path.Combine(MineTro.Utils.IO.Path.GetLocalAppPath(), "Styles"); }
            set { _customStylesDirectory = value; _styles = null; }
        }

        /// <summary>
        /// Every style, built-in first; loaded on first use.
        /// </summary>
        public static ObservableCollection<Style> Styles
        {
            get
            {
                if (_styles == null)
                    Load();
                return _styles;
            }
        }

        public static IList<Theme> Themes
        {
            get
            {
                if (_styles == null)
                    Load();
                return _themes;
            }
        }

        private static void Load()
        {
            _styles = new ObservableCollection<Style>();
            _themes = new List<Theme>();
            _customFiles.Clear();
            _builtIn.Clear();
            if (Directory.Exists(ThemesDirectory))
            {
                foreach (string dir in Directory.GetDirectories(ThemesDirectory))
                {
                    Theme theme = null;
                    foreach (Style style in Style.LoadFromDirectory(dir))
                    {
                        // A style stored without an ID would get a new one on every read.
                        style.ID = style.ID;
                        if (style.IsThemeStyle && theme == null)
                        {
                            theme = new Theme(style.ThemeID, Path.GetFileName(dir));
                            _themes.Add(theme);
                        }
                        if (theme != null && style.ThemeID == theme.NMThemeID)
                            theme.Styles.Add(style);
                        _builtIn.Add(style.ID);
                        _styles.Add(style);
                    }
                }
            }
            if (Directory.Exists(CustomStylesDirectory))
            {
                foreach (string file in Directory.GetFiles(CustomStylesDirectory, "*.NMStyle"))
                {
                    Style style = Read(file);
                    if (style == null || _builtIn.Contains(style.ID))
                        continue;
                    _customFiles[style.ID] = file;
                    _styles.Add(style);
                }
            }
        }

        private static Style Read(string file)
        {
            try
            {
                Style style = new Style();
                using (XmlReader reader = XmlReader.Create(file))
                    style.ReadXml(reader);
                return style;
            }
            catch (XmlException)
            {
                return null;
            }
        }

        /// <summary>
        /// True for the built-in styles, which are never changed or deleted.
        /// </summary>
        public static bool IsStyleReadonly(Guid id)
        {
            if (_styles == null)
                Load();
            return _builtIn.Contains(id);
        }

        /// <summary>
        /// A custom style with the settings of the given one, under a new ID and in no theme, for
        /// editing a built-in style.
        /// </summary>
        public static Style CreateCustomCopy(Style style)
        {
            Style copy = new Style();
            using (MemoryStream stream = new MemoryStream())
            {
                using (XmlWriter writer = XmlWriter.Create(stream))
                    style.WriteXml(writer);
                stream.Position = 0;
                using (XmlReader reader = XmlReader.Create(stream))
                    copy.ReadXml(reader);
            }
            copy.ID = Guid.NewGuid();
            copy.ThemeID = null;
            return copy;
        }

        /// <summary>
        /// Writes a custom style to the user's folder and lists it; built-in styles stay as shipped.
        /// </summary>
        public static void SaveStyle(Style style)
        {
            if (IsStyleReadonly(style.ID))
                return;
            string file;
            if (!_customFiles.TryGetValue(style.ID, out file))
            {
                Directory.CreateDirectory(CustomStylesDirectory);
                file = Path.Combine(CustomStylesDirectory, style.ID + ".NMStyle");
                _customFiles[style.ID] = file;
                Styles.Add(style);
            }
            using (XmlWriter writer = XmlWriter.Create(file, new XmlWriterSettings { Indent = true }))
                style.WriteXml(writer);
        }

        public static void DeleteStyle(Style style)
        {
            string file;
            if (IsStyleReadonly(style.ID) || !_customFiles.TryGetValue(style.ID, out file))
                return;
            File.Delete(file);
            _customFiles.Remove(style.ID);
            Styles.Remove(style);
        }
    }
}
