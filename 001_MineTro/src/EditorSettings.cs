/*
 * Holds editor window-layout settings in one shared instance created by the static constructor;
 * the private constructor prevents any other instance. Each property reads and writes through the
 * base configuration store under a string key and passes the same default to both getter and
 * setter. PanelWidths uses the array helpers instead.
 */
using MineTro.Utils.Configuration;
using System.Drawing;
using System.Windows;

namespace MineTro {
    public class EditorSettings : DefaultConfigurationBase {
        static EditorSettings _shared;

        EditorSettings() {
            
        }

        static EditorSettings() {
            _shared = new EditorSettings();
            

        }

        public static EditorSettings Shared {
            get {
                return _shared;
            }
        }

        /// <summary>
        /// Version 0 is upgraded to 1 with no data changes; any other version is returned
        /// unchanged.
        /// </summary>
        protected override int Upgrade(int currentVersion) {
            if (currentVersion == 0) {
                return 1;
            }
            return currentVersion;
        }

        public bool MainWindowMaximized {
            get {
                return GetValue<bool>("MainWindowMaximized", true);
            }
            set {
                SetValue("MainWindowMaximized", true, value);
            }
        }


        public RectangleF MainWindowBounds {
            get {
                return GetValue<RectangleF>("MainWindowBounds", RectangleF.Empty);
            }
            set {
                SetValue("MainWindowBounds", RectangleF.Empty, value);
            }
        }

        public int LastOpenTabIndex {
            get {
                return GetValue<int>("LastOpenTabIndex", -1);
            }
            set {
                SetValue("LastOpenTabIndex", -1, value);
            }
        }

        public double[] PanelWidths {
            get {
                return GetArrayValue<double>("PanelWidths");
            }
            set {
                SetArrayValue("PanelWidths", value);
            }
        }
    }
}
