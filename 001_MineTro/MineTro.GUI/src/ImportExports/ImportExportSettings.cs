using MineTro.Utils.Configuration;

namespace MineTro.GUI.ImportExports
{
    /// <summary>
    /// The export choices kept between runs, in the application's configuration like the other
    /// settings classes; the application saves the configuration when it closes.
    /// </summary>
    public class ImportExportSettings : DefaultConfigurationBase
    {
        static ImportExportSettings _shared = new ImportExportSettings();

        ImportExportSettings()
        {
        }

        public static ImportExportSettings Shared
        {
            get
            {
                return _shared;
            }
        }

        /// <summary>
        /// The JPEG quality, 1 to 100, that the JPEG export writes with; 80 until one is chosen.
        /// </summary>
        public int JpgExportQuality
        {
            get
            {
                return GetValue<int>("JpgExportQuality", 80);
            }
            set
            {
                SetValue("JpgExportQuality", 80, value);
            }
        }
    }
}
