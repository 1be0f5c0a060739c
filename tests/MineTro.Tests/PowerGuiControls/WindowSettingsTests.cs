/*
 * Tests settings kept between runs. One test covers the control settings' one-time move from an
 * old XML file into the configuration store. The other covers the recent-files list stored in the
 * registry under a throwaway type name. Each test removes what it wrote in a finally block.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;

using MineTro.Utils.Configuration;
using PowerGui;
using PowerGui.Utils;
using Xunit;

namespace MineTro.Tests.PowerGuiControls
{
    [Collection("WinForms")]
    public class WindowSettingsTests
    {
        [Fact]
        public void ControlUserSettingsMigratesOnceThenSavesAndReloads()
        {
            // Removing the stored section makes the next instance migrate from the old file.
            ConfigurationProvider.Shared.Root["PowerGui/ControlUserSettings"].Remove();
            var old = new global::PowerGui.Compatible.ControlUserSettings { ColorPickerSelectedTab = 2, CustomColorsArgb = new[] { Color.Blue.ToArgb() } };
            MineTro.Utils.SettingsWriter.Save("ControlUserSettings.xml", old);
            string oldFile = Path.Combine(MineTro.Utils.IO.Path.GetLocalAppPath(), "ControlUserSettings.xml");
            try
            {
                // The constructor is non-public, hence Activator with nonPublic set to true.
                var first = (global::PowerGui.ControlUserSettings)Activator.CreateInstance(typeof(global::PowerGui.ControlUserSettings), true);
                Assert.Equal(2, first.ColorPickerSelectedTab);
                Assert.Equal(Color.Blue.ToArgb(), first.CustomColors[0].ToArgb());
                first.ColorPickerSelectedTab = 3;
                first.Save();

                // The old file still holds tab 2, so reading 3 shows that the saved section is
                // used and no second migration ran.
                var second = (global::PowerGui.ControlUserSettings)Activator.CreateInstance(typeof(global::PowerGui.ControlUserSettings), true);
                Assert.Equal(3, second.ColorPickerSelectedTab);
                // The configuration file is named after the entry assembly and lives in the local
                // application folder.
                string config = Path.Combine(MineTro.Utils.IO.Path.GetLocalAppPath(), Path.GetFileName(Assembly.GetEntryAssembly().Location) + ".config");
                Assert.Equal("3", new ConfigurationProvider(config).Root["PowerGui/ControlUserSettings/ColorPickerSelectedTab"].Value);
            }
            finally
            {
                File.Delete(oldFile);
            }
        }

        [Fact]
        public void RecentFilesKeepsItsListAcrossAReload()
        {
            // A unique type name gives this test its own registry key.
            string type = "Test" + Guid.NewGuid().ToString("N");
            try
            {
                var files = new RecentFiles(type, 2);
                files.Add("a.map");
                files.Add("b.map");
                files.Add("c.map");
                // A new instance reads the stored list back, newest first.
                Assert.Equal(new[] { "c.map", "b.map", "a.map" }, new RecentFiles(type, 2).ToArray());
            }
            finally
            {
                // Passing false means no exception is thrown if the key is already gone.
                Registry.CurrentUser.DeleteSubKeyTree(string.Format(@"Software\{0}\{1}\Last {2} Opened", Application.CompanyName, Application.ProductName, type), false);
            }
        }
    }
}
