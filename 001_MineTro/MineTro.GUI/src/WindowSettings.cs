using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using MineTro.Utils.Configuration;

namespace MineTro.GUI
{
    /// <summary>
    /// Application settings kept between runs: the user-interface language and the folders the
    /// image library reads. Stored through the configuration provider, like EditorSettings.
    /// </summary>
    public class WindowSettings : ConfigurationBase
    {
        static readonly Lazy<WindowSettings> _shared = new Lazy<WindowSettings>(() => new WindowSettings(ConfigurationProvider.Shared));
        static IList<CultureInfo> _availableLanguages;

        public WindowSettings(ConfigurationProvider provider)
            : base(provider)
        {
        }

        public static WindowSettings Shared
        {
            get { return _shared.Value; }
        }

        /// <summary>
        /// The language used when none is chosen: the one the system shows. Always the same
        /// instance, so it can be found in AvailableLanguages by reference.
        /// </summary>
        public CultureInfo DefaultCulture
        {
            get { return CultureInfo.InstalledUICulture; }
        }

        /// <summary>
        /// The chosen language, or DefaultCulture when none is chosen or the stored name is no
        /// culture.
        /// </summary>
        public CultureInfo PreferedCulture
        {
            get
            {
                string name = GetValue<string>("PreferedCulture", "");
                if (!String.IsNullOrEmpty(name))
                {
                    try { return CultureInfo.GetCultureInfo(name); }
                    catch (ArgumentException) { }
                }
                return DefaultCulture;
            }
        }

        /// <summary>
        /// Stores the language for the next start; choosing DefaultCulture clears the choice.
        /// </summary>
        public void SetSelectedLanguage(CultureInfo culture)
        {
            bool isDefault = culture == null || culture.Equals(DefaultCulture);
            SetValue("PreferedCulture", "", isDefault ? "" : culture.Name);
            Save();
        }

        /// <summary>
        /// DefaultCulture, then every culture the application has a satellite resource folder for
        /// beside its assemblies (e.g. "de\MineTro.resources.dll").
        /// </summary>
        public IList<CultureInfo> AvailableLanguages
        {
            get
            {
                if (_availableLanguages == null)
                {
                    List<CultureInfo> languages = new List<CultureInfo>();
                    languages.Add(DefaultCulture);
                    string appDir = Path.GetDirectoryName(typeof(WindowSettings).Assembly.Location);
                    foreach (string dir in Directory.GetDirectories(appDir))
                    {
                        if (Directory.GetFiles(dir, "*.resources.dll").Length == 0) continue;
                        try
                        {
                            CultureInfo c = CultureInfo.GetCultureInfo(Path.GetFileName(dir));
                            if (!languages.Contains(c)) languages.Add(c);
                        }
                        catch (ArgumentException) { }
                    }
                    _availableLanguages = languages.AsReadOnly();
                }
                return _availableLanguages;
            }
        }

        /// <summary>
        /// The user's image library folders; setting them stores them and raises
        /// ImageDirectoriesChanged.
        /// </summary>
        public string[] ImageDirectories
        {
            get { return GetArrayValue<string>("ImageDirectories"); }
            set
            {
                SetArrayValue("ImageDirectories", value);
                Save();
                EventHandler changed = ImageDirectoriesChanged;
                if (changed != null) changed(this, EventArgs.Empty);
            }
        }

        public event EventHandler ImageDirectoriesChanged;
    }
}
