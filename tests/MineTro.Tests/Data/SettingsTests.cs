/*
 * Covers settings in three forms: a style file read from a folder, written and read back as XML
 * and applied to a map; preferences saved to the per-user config file; and a document's print
 * setup, which starts from the preferences and can be undone. StyleXml is a hand-written style
 * dictionary in the key and value layout that the style reader expects. The preference test
 * changes and saves the shared NMPreferences instance, then restores and saves the old values in
 * finally; the collection attribute keeps it from running alongside other classes of the
 * MineTro.Data collection.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using MineTro.Data;
using MineTro.Data.Graphics;
using MineTro.Data.Styles;
using MineTro.Utils.Configuration;
using Xunit;

namespace MineTro.Tests.Data
{
    [Collection("MineTro.Data")]
    public class SettingsTests
    {
        private static string Item(string key, string value)
        {
            return "<dictionaryItem><key>" + key + "</key><value>" + value + "</value></dictionaryItem>";
        }

        /// <summary>
        /// Named Ovals; the branch part sets a branch type, a boundary and its margin, each with
        /// its apply flag, and the map part sets a background colour of red 1, green 0, blue 0,
        /// alpha 1, which is the full red checked after applying.
        /// </summary>
        private const string StyleXml = "<NSDictionary>"
            + "<dictionaryItem><key>NMStyleName</key><value>Ovals</value></dictionaryItem>"
            + "<dictionaryItem><key>branch</key><value><NSDictionary>"
            + "<dictionaryItem><key>applyBranchType</key><value><NSNumber>1</NSNumber></value></dictionaryItem>"
            + "<dictionaryItem><key>branchType</key><value><NSNumber>3</NSNumber></value></dictionaryItem>"
            + "<dictionaryItem><key>applyBoundary</key><value><NSNumber>1</NSNumber></value></dictionaryItem>"
            + "<dictionaryItem><key>hasBoundary</key><value><NSNumber>1</NSNumber></value></dictionaryItem>"
            + "<dictionaryItem><key>boundaryMargin</key><value><NSNumber>7</NSNumber></value></dictionaryItem>"
            + "</NSDictionary></value></dictionaryItem>"
            + "<dictionaryItem><key>map</key><value><NSDictionary>"
            + "<dictionaryItem><key>applyBackground</key><value><NSNumber>1</NSNumber></value></dictionaryItem>"
            + "<dictionaryItem><key>backgroundColor</key><value><NSColor><redComponent>1</redComponent><greenComponent>0</greenComponent>"
            + "<blueComponent>0</blueComponent><alphaComponent>1</alphaComponent></NSColor></value></dictionaryItem>"
            + "</NSDictionary></value></dictionaryItem></NSDictionary>";

        [Fact]
        public void StylesLoadSaveAgainAndApplyToAMap()
        {
            string dir = Path.Combine(Path.GetTempPath(), "DataTests_" + Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            try
            {
                // LoadFromDirectory must find exactly this one .NMStyle file, which Single
                // asserts.
                File.WriteAllText(Path.Combine(dir, "Ovals.NMStyle"), StyleXml);
                Style style = Style.LoadFromDirectory(dir).Single();
                Assert.Equal("Ovals", style.Name);

                StringBuilder sb = new StringBuilder();
                // Disposing the writer flushes it into sb before sb is read back into a fresh
                // Style.
                using (XmlWriter writer = XmlWriter.Create(sb)) style.WriteXml(writer);
                Style again = new Style();
                using (XmlReader reader = XmlReader.Create(new StringReader(sb.ToString()))) again.ReadXml(reader);
                Assert.Equal("Ovals", again.Name);

                NMMap map = NMMapsDoc.CreateDefaultDocument().Maps[0];
                again.ApplyStyle(new object[] { map }); // the map part has no background image
                // The background becomes an explicit value; ToArgb compares the channels only,
                // since Color equality also compares whether a colour is a named one.
                Assert.False(map.BackgroundSettings.Inherits);
                Assert.Equal(Color.Red.ToArgb(), map.BackgroundSettings.Value.Color.ToArgb());
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void PreferencesAreSavedAndReadBack()
        {
            NMPreferences prefs = NMPreferences.Instance;
            // Original values are kept so finally can restore and save them.
            int spacing = prefs.BranchSpacingFirstLevel;
            PrintDictionary print = prefs.PrintSetupDictionary;
            try
            {
                prefs.BranchSpacingFirstLevel = 123;
                PrintDictionary changed = prefs.PrintSetupDictionary;
                changed.MapLandscape = false;
                // The changed print setup is assigned back through the setter rather than relied
                // on through the object alone.
                prefs.PrintSetupDictionary = changed;
                prefs.Save();

                Assembly entry = Assembly.GetEntryAssembly();
                // The config path is rebuilt here from the local app folder and the entry
                // assembly's file name plus .config, which is where Save is expected to write.
                string file = Path.Combine(MineTro.Utils.IO.Path.GetLocalAppPath(), Path.GetFileName(entry.Location) + ".config");
                ConfigSetting stored = new ConfigurationProvider(file).Root["MineTro/Data/NMPreferences"];
                Assert.Equal("123", stored["BranchSpacingFirstLevel"].Value);
                // A new document takes its first-level spacing from the preferences.
                Assert.Equal(123, new NMMapsDoc().FirstLevelSpacing);
                Assert.False(prefs.PrintSetupDictionary.MapLandscape);
            }
            finally
            {
                prefs.BranchSpacingFirstLevel = spacing;
                prefs.PrintSetupDictionary = print;
                prefs.Save();
            }
        }

        [Fact]
        public void PrintSettingsFallBackResizeTheCanvasAndUndo()
        {
            NMMapsDoc doc = NMMapsDoc.CreateDefaultDocument();
            NMMap map = doc.Maps[0];
            // The document's print setup starts from the preference values, as the first assertion
            // shows.
            PrintDictionary print = doc.PrintSetupDictionary;
            Assert.Equal(NMPreferences.Instance.PrintSetupDictionary.MapLandscape, print.MapLandscape);
            // The three changes are grouped into one update; the single Undo below is expected to
            // revert the group.
            print.BeginUpdate();
            print.MapLandscape = false;
            print.PrinterPaperSize = new Size(850, 1100);
            print.MapMargins = new Margins(25, 25, 50, 50);
            print.EndUpdate();
            // Printable area is paper minus margins: 850 - 25 - 25 = 800 wide and 1100 - 50 - 50 =
            // 1000 high.
            Assert.Equal(new Size(800, 1000), print.MapPrintableArea);
            // Hundredths of an inch become points at 72 per inch: 800 gives 8 inches and 576
            // points, 1000 gives 10 inches and 720 points.
            Assert.Equal(new SizeF(576, 720), map.GetPageSize());
            // The canvas width is a whole number of page widths, to one decimal place.
            Assert.Equal(map.CanvasSize.Width % 576, 0, 1);
            doc.UndoManager.Undo();
            Assert.Equal(NMPreferences.Instance.PrintSetupDictionary.MapLandscape, print.MapLandscape);
        }
    }
}
