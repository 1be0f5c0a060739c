using System;
using System.ComponentModel.Design;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevComponents.DotNetBar;
using Microsoft.Win32;

using MineTro.Utils.Configuration;
using PowerGui;
using PowerGui.Controls;
using PowerGui.DotNetBar;
using PowerGui.Utils;
using Xunit;

namespace MineTro.Tests.PowerGuiControls
{
    [Collection("WinForms")]
    public class WindowSettingsTests
    {
        [Fact]
        public void FormSnapperSnapsTheSlaveOnTheMastersEdge()
        {
            using (var master = new Form { StartPosition = FormStartPosition.Manual, Bounds = new Rectangle(50, 50, 300, 200) })
            using (var slave = new Form { StartPosition = FormStartPosition.Manual, Bounds = new Rectangle(400, 80, 120, 100) })
            {
                master.Show();
                slave.Show();
                Application.DoEvents();
                var snapper = new FormSnapper(master, slave);
                Rectangle outside = snapper.GetOutsideRect();
                slave.Location = new Point(outside.Right + 4, outside.Y + 10);
                snapper.FindCurrentEdge();
                Assert.Equal(SnapEdge.RightOutside, snapper.SnapEdge);
                Assert.Equal(outside.Right, slave.Left);
            }
        }

        [Fact]
        public void ToolTipManagerSetsATooltip()
        {
            var item = new ButtonItem();
            ToolTipManager.Shared.SetDefaultToolTip(item, "Body", "Head");
            Assert.Equal("Head" + Environment.NewLine + "Body", item.Tooltip);
        }

        [Fact]
        public void ControlUserSettingsMigratesOnceThenSavesAndReloads()
        {
            ConfigurationProvider.Shared.Root["PowerGui/ControlUserSettings"].Remove();
            var old = new global::PowerGui.Compatible.ControlUserSettings { ColorPickerSelectedTab = 2, CustomColorsArgb = new[] { Color.Blue.ToArgb() } };
            MineTro.Utils.SettingsWriter.Save("ControlUserSettings.xml", old);
            string oldFile = Path.Combine(MineTro.Utils.IO.Path.GetLocalAppPath(), "ControlUserSettings.xml");
            try
            {
                var first = (global::PowerGui.ControlUserSettings)Activator.CreateInstance(typeof(global::PowerGui.ControlUserSettings), true);
                Assert.Equal(2, first.ColorPickerSelectedTab);
                Assert.Equal(Color.Blue.ToArgb(), first.CustomColors[0].ToArgb());
                first.ColorPickerSelectedTab = 3;
                first.Save();

                var second = (global::PowerGui.ControlUserSettings)Activator.CreateInstance(typeof(global::PowerGui.ControlUserSettings), true);
                Assert.Equal(3, second.ColorPickerSelectedTab);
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
            string type = "Test" + Guid.NewGuid().ToString("N");
            try
            {
                var files = new RecentFiles(type, 2);
                files.Add("a.map");
                files.Add("b.map");
                files.Add("c.map");
                Assert.Equal(new[] { "c.map", "b.map", "a.map" }, new RecentFiles(type, 2).ToArray());
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(string.Format(@"Software\{0}\{1}\Last {2} Opened", Application.CompanyName, Application.ProductName, type), false);
            }
        }

        [Fact]
        public void OSNameNamesWindowsAfterVista()
        {
            Assert.Equal("Microsoft Windows Vista", OSName.GetOS(new OperatingSystem(PlatformID.Win32NT, new Version(6, 0))));
            Assert.Equal("Microsoft Windows 7", OSName.GetOS(new OperatingSystem(PlatformID.Win32NT, new Version(6, 1))));
            Assert.Equal("Microsoft Windows 10", OSName.GetOS(new OperatingSystem(PlatformID.Win32NT, new Version(10, 0, 19045))));
            Assert.Equal("Microsoft Windows 11", OSName.GetOS(new OperatingSystem(PlatformID.Win32NT, new Version(10, 0, 22631))));
        }

        [Fact]
        public void CustomRibbonTabWithNoPanelTypeClosesItsTransaction()
        {
            using (var surface = new DesignSurface())
            {
                surface.BeginLoad(typeof(Form));
                var host = (IDesignerHost)surface.GetService(typeof(IDesignerHost));
                var ribbon = (CustomRibbonControl)host.CreateComponent(typeof(CustomRibbonControl));
                var designer = (CustomRibbonControlDesigner)host.GetDesigner(ribbon);
                designer.Verbs.Cast<DesignerVerb>().First(v => v.Text == "Create Custom Tab").Invoke();
                Assert.False(host.InTransaction);
            }
        }
    }
}
