/*
 * Keeps the user's color and color-picker preferences in a configuration store, with each property
 * read and written by a string key through the base class's GetValue and SetValue, and exposes one
 * shared instance. When the stored version is 0, Upgrade copies the values from the legacy
 * settings class and reports version 1. Changing the scheme, the modify flag or the modify color
 * clears the cached color table and raises ColorSettingsChanged, so the next DefaultColorTable
 * read rebuilds it. ApplyColorScheme pushes the same choices to a form.
 */
using System;
using System.Drawing;
using DevComponents.DotNetBar;
using DevComponents.DotNetBar.Controls;
using DevComponents.DotNetBar.Rendering;
using MineTro.Utils;
using System.Windows.Forms;
using MineTro.Utils.Configuration;
using MineTro.Utils.Logging;

namespace PowerGui
{
    /// <summary>
    /// Used to save control settings.
    /// </summary>
    public class ControlUserSettings : DefaultConfigurationBase, Controls.ICustomColorsProvider 
    {
        /// <summary>
        /// Built on the first DefaultColorTable read; OnColorSettingsChanged sets it back to null
        /// so it is rebuilt from the current settings.
        /// </summary>
        Office2007ColorTable _defaultColorTable;

        /// <summary>
        /// The constructor is private, so code outside the class reaches the settings through
        /// Shared.
        /// </summary>
        ControlUserSettings()
        {
        }

        /// <summary>
        /// Gets the shared instance.
        /// </summary>
        /// <value>The shared instance.</value>
        public static ControlUserSettings Shared
        { get { return Singleton<ControlUserSettings>.Instance; } }

        protected override int Upgrade(int currentVersion)
        {
            // Version 0 means no upgrade has run yet. 1 is returned even when copying fails, in
            // which case the defaults are kept; any other version is returned unchanged.
            if (currentVersion == 0)
            {
                try
                {
                    // Each assignment below goes through this class's setters, so any color
                    // setting that differs from the stored value raises ColorSettingsChanged
                    // during the upgrade.
                    Compatible.ControlUserSettings old = Compatible.ControlUserSettings.Instance;
                    ModifyColor = old.ModifyColor;
                    ModifyScheme = old.ModifyScheme;
                    ColorPickerSelectedTab = old.ColorPickerSelectedTab;
                    ColorScheme = old.ColorScheme;
                    // A null legacy list is skipped, leaving the stored custom colors unset.
                    if (old.CustomColors != null)
                        CustomColors = old.CustomColors;
                }
                catch(Exception ex)
                {
                    Logger.Shared.Log(LogSeverity.Warning, "could not upgrade from old ControlUserSettings", ex, "using default values instead");
                }
                return 1;
            }
            return currentVersion;
        }

        public int ColorPickerSelectedTab
        {
            get { return GetValue<int>("ColorPickerSelectedTab"); }
            set
            {
                if (ColorPickerSelectedTab != value)
                    SetValue("ColorPickerSelectedTab", value);
            }
        }

        public Color[] CustomColors
        {
            get { return GetArrayValue<Color>("CustomColors"); }
            set
            {
                // Unlike the other setters, there is no equality check here: every assignment
                // writes the array and raises CustomColorsChanged.
                SetArrayValue("CustomColors", value);
                if (CustomColorsChanged != null)
                    CustomColorsChanged.Invoke(this, EventArgs.Empty);
            }
        }
        public event EventHandler<EventArgs> CustomColorsChanged;

        public eOffice2007ColorScheme ColorScheme
        {
            // The scheme is stored as its integer value and cast back on read.
            get { return (eOffice2007ColorScheme)GetValue<int>("ColorScheme"); }
            set
            {
                if (ColorScheme != value)
                {

                    SetValue("ColorScheme", (int)value);
                    OnColorSettingsChanged();
                }
            }
        }
        public bool ModifyScheme
        {
            get { return GetValue<bool>("ModifyScheme"); }
            set
            {
                if (ModifyScheme != value)
                {
                    SetValue("ModifyScheme", value);
                    OnColorSettingsChanged();
                }
            }
        }
        public Color ModifyColor
        {
            // White is passed as the default for when no color has been stored; the setter passes
            // the same default.
            get { return GetValue<Color>("ModifyColor", "White"); }
            set
            {
                if (ModifyColor != value)
                {

                    SetValue<Color>("ModifyColor", "White", value);
                    OnColorSettingsChanged();
                }
            }
        }
        protected virtual void OnColorSettingsChanged()
        {
            _defaultColorTable = null;
            if (ColorSettingsChanged != null)
                ColorSettingsChanged(this, EventArgs.Empty);
        }
        public event EventHandler ColorSettingsChanged;

        public Office2007ColorTable DefaultColorTable
        {
            get
            {
                // Built only when missing; with ModifyScheme on, the table is built from the
                // scheme together with ModifyColor.
                if (_defaultColorTable == null)
                {
                    if (ModifyScheme)
                        _defaultColorTable = new Office2007ColorTable(ColorScheme, ModifyColor);
                    else
                        _defaultColorTable = new Office2007ColorTable(ColorScheme);
                }
                return _defaultColorTable;
            }
        }
        /// <summary>
        /// Both read the item group's top background from the cached table, so they follow the
        /// current color settings.
        /// </summary>
        public Color DefaultContainerBackgroundColor { get { return DefaultColorTable.ItemGroup.TopBackground.Start; } }
        public LinearGradientColorTable DefaultContainerBackgroundGradient { get { return DefaultColorTable.ItemGroup.TopBackground; } }

        public void ApplyColorScheme(Form form)
        {
            if (ModifyScheme)
                RibbonPredefinedColorSchemes.ChangeOffice2007ColorTable(form, ColorScheme, ModifyColor);
            else RibbonPredefinedColorSchemes.ChangeOffice2007ColorTable(form, ColorScheme);
        }
    }
}
