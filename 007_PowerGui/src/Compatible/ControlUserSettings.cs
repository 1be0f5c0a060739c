using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using DevComponents.DotNetBar;
using DevComponents.DotNetBar.Rendering;
#pragma warning disable 0618
namespace PowerGui.Compatible
{
    /// <summary>
    /// The old file-based settings, used only as a source when upgrading to the configuration-based
    /// store.
    /// </summary>
    public class ControlUserSettings : PowerGui.Controls.ICustomColorsProvider
    {
        const string _fileName = "ControlUserSettings.xml";

        static ControlUserSettings settings;

        public static ControlUserSettings Instance
        {
            get
            {
                // Locking on the type makes sure the settings are loaded only once across threads.
                lock (typeof(ControlUserSettings))
                {
                    if (settings == null)
                    {
                        if (!MineTro.Utils.SettingsWriter.TryLoad(_fileName, out settings))
                            settings = new ControlUserSettings();
                        // The level is set to 0 only after loading. During deserialisation it
                        // stays at 128, so the ModifyColor and CustomColors setters ignore what
                        // they are given, while the Argb properties still receive the stored data.
                        settings._changeLevel = 0;
                    }
                    return settings;
                }
            }
        }

        void Save()
        {
            // Save does nothing while any StartChanging call is still open.
            if (_changeLevel == 0)
                MineTro.Utils.SettingsWriter.Save(_fileName, this);
        }

        /// <summary>
        /// Starts at 128 so that a freshly constructed or deserialising instance counts as
        /// "changing". Instance resets it to 0.
        /// </summary>
        int _changeLevel = 128;
        public void StartChanging()
        {
            ++_changeLevel;
        }
        public void EndChanging()
        {
            // An EndChanging call without a matching StartChanging throws.
            if (_changeLevel < 1)
                throw new InvalidProgramException();
            --_changeLevel;
        }

        private int _colorPickerSelectedTab;

        /// <SUMMARY>
        /// Gets or sets the color picker selected tab.
        /// </SUMMARY>
        /// <VALUE>The color picker selected tab.</VALUE>
        public int ColorPickerSelectedTab
        {
            get { return _colorPickerSelectedTab; }
            set
            {
                if (_colorPickerSelectedTab != value)
                {
                    _colorPickerSelectedTab = value;
                }
            }
        }

        private int[] _customColorsData;

        /// <SUMMARY>
        /// Gets or sets the custom colors ARGB.
        /// </SUMMARY>
        /// <VALUE>The custom colors ARGB.</VALUE>
        public int[] CustomColorsArgb
        {
            get { return _customColorsData; }
            set { _customColorsData = value; }
        }

        /// <SUMMARY>
        /// Gets or sets the custom colors.
        /// </SUMMARY>
        /// <VALUE>The custom colors.</VALUE>
        public Color[] CustomColors
        {
            get
            {
                return LoadCustomColorsFromCustomColorsArgbData();
            }
            set
            {
                Save2CustomColorArgbData(value);
                if (CustomColorsChanged != null) CustomColorsChanged(this, EventArgs.Empty);
            }
        }
        void Save2CustomColorArgbData(Color[] value)
        {
            // Conversion is skipped while changing or when the value is null. In that case the
            // stored ARGB data is left as it was.
            if (_changeLevel == 0 && value != null)
            {
                List<int> args = new List<int>();
                foreach (Color c in value)
                    args.Add(c.ToArgb());
                _customColorsData = args.ToArray();
            }
        }

        Color[] LoadCustomColorsFromCustomColorsArgbData()
        {
            if (_customColorsData == null)
                return null;

            List<Color> clist = new List<Color>(_customColorsData.Length);
            Color c;
            foreach (int argb in _customColorsData)
            {
                // ARGB 0 (fully transparent black) is read back as White, so unset slots appear
                // white.
                c = argb == 0 ? Color.White : Color.FromArgb(argb);
                if (c == Color.Empty)
                    c = Color.White;
                clist.Add(c);
            }
            return clist.ToArray();
        }

        /// <SUMMARY>
        /// Occurs when [custom colors changed].
        /// </SUMMARY>
        public event EventHandler<EventArgs> CustomColorsChanged;

        [NonSerialized] private Office2007ColorTable _defaultColorTable;

        private eOffice2007ColorScheme _colorScheme;

        /// <SUMMARY>
        /// Gets or sets the color scheme.
        /// </SUMMARY>
        /// <VALUE>The color scheme.</VALUE>
        public eOffice2007ColorScheme ColorScheme
        {
            get { return _colorScheme; }
            set
            {
                if (_colorScheme != value)
                {
                    _colorScheme = value;
                    OnColorSettingsChanged();
                }

            }
        }

        private bool _modifyScheme;

        /// <SUMMARY>
        /// Gets or sets a value indicating whether [modify scheme].
        /// </SUMMARY>
        /// <VALUE><c>true</c> if [modify scheme]; otherwise, <c>false</c>.</VALUE>
        public bool ModifyScheme
        {
            get { return _modifyScheme; }
            set { 
                    if (_modifyScheme != value)
                    {
                        _modifyScheme = value;
                        OnColorSettingsChanged();
                    }
            }
        }

        private int _modifyColorArgb;

        /// <SUMMARY>
        /// Gets or sets the modify color ARGB.
        /// </SUMMARY>
        /// <VALUE>The modify color ARGB.</VALUE>
        public int ModifyColorArgb
        {
            get { return _modifyColorArgb; }
            set { 
                    if (_modifyColorArgb != value)
                    {
                        _modifyColorArgb = value;
                        OnColorSettingsChanged();
                    }
            }
        }

        /// <SUMMARY>
        /// Gets or sets the color of the modify.
        /// </SUMMARY>
        /// <VALUE>The color of the modify.</VALUE>
        public Color ModifyColor
        {
            get { return Color.FromArgb(_modifyColorArgb); }
            set { 
                // This is ignored while changing. Only ModifyColorArgb is written during load.
                if (_changeLevel == 0) ModifyColorArgb = value.ToArgb(); 
            }
        }

        protected virtual void OnColorSettingsChanged()
        {
            _defaultColorTable = null;
            if (ColorSettingsChanged != null)
                ColorSettingsChanged(this, EventArgs.Empty);
        }
        public event EventHandler ColorSettingsChanged;

        /// <SUMMARY>
        /// Gets the default color table.
        /// </SUMMARY>
        /// <VALUE>The default color table.</VALUE>
        public Office2007ColorTable DefaultColorTable
        {
            get {
                if (_defaultColorTable == null)
                {
                    if (ModifyScheme)
                        _defaultColorTable = new Office2007ColorTable(ColorScheme, ModifyColor);
                    else _defaultColorTable = new Office2007ColorTable(ColorScheme);
                }
              return _defaultColorTable;
            }
        }

        /// <SUMMARY>
        /// Gets the default container background color.
        /// </SUMMARY>
        /// <VALUE>The default container background color.</VALUE>
        public Color DefaultContainerBackgroundColor { get { return DefaultColorTable.ItemGroup.TopBackground.Start; } }
        /// <SUMMARY>
        /// Gets the default container background gradient.
        /// </SUMMARY>
        /// <VALUE>The default container background gradient.</VALUE>
        public LinearGradientColorTable DefaultContainerBackgroundGradient { get { return DefaultColorTable.ItemGroup.TopBackground; } }

        /// <SUMMARY>
        /// Applies the color scheme.
        /// </SUMMARY>
        /// <PARAM name="form">The form.</PARAM>
        public void ApplyColorScheme(Form form)
        {
            if (ModifyScheme) 
                RibbonPredefinedColorSchemes.ChangeOffice2007ColorTable(form, ColorScheme, ModifyColor);
            else RibbonPredefinedColorSchemes.ChangeOffice2007ColorTable(form, ColorScheme);
        }
    }
}
