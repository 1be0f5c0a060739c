/*
 * Exercises application services against real resources: a loopback single-instance channel, a
 * settings file reread by fresh configuration providers, the shared template store fed from disk,
 * and the plugin list. Each test that writes files works in its own random temp folder from
 * NewTempDir and deletes it in a finally block, so a failing assertion still cleans up. The
 * template test changes the shared DataProvider state and then removes the maps it added, so later
 * code sees the templates as they were loaded.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using MineTro.Data;
using MineTro.Data.Graphics;
using MineTro.GUI;
using MineTro.GUI.Plugins;
using MineTro.Utils.Configuration;
using Xunit;

namespace MineTro.Tests.AppServices
{
    public class AppServicesTests
    {
        /// <summary>
        /// Creates and returns a new folder under the system temp path; the random file name keeps
        /// concurrent runs apart, and the caller owns its deletion.
        /// </summary>
        static string NewTempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "AppServices_" + Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void SecondInstanceArgumentsReachTheFirst()
        {
            string[] received = null;
            var done = new ManualResetEventSlim();
            // Port 0 lets TryListen pick a free port, read back through first.Port; the callback
            // may arrive on another thread, so it stores the arguments and sets the event the test
            // waits on.
            using (SingleAppChannel first = SingleAppChannel.TryListen(0, a => { received = a; done.Set(); }))
            {
                // A null here would mean the first instance could not listen at all.
                Assert.NotNull(first);
                // A second instance finds the port taken: it is no server and sends instead.
                Assert.Null(SingleAppChannel.TryListen(first.Port, a => { }));
                // a file that exists goes by its full path, as the first instance has another folder
                string file = Path.GetFileName(typeof(SingleAppChannel).Assembly.Location);
                // The arguments mix a name that exists in the current folder with ones that do not
                // and an empty string, so the check below shows that only the existing file is
                // rewritten and the rest, empties included, pass through unchanged and in order.
                SingleAppChannel.Send(first.Port, new[] { file, "map.nmind", "Ideas", "" });
                // The ten-second limit turns a lost message into a failure instead of a hang.
                Assert.True(done.Wait(10000));
                Assert.Equal(new[] { Path.GetFullPath(file), "map.nmind", "Ideas", "" }, received);
            }
        }

        [Fact]
        public void WindowSettingsKeepLanguageAndImageFoldersAcrossAReload()
        {
            // One file is read by three successive providers, each disposed before the next opens,
            // so every check sees only what reached the file.
            string dir = NewTempDir();
            string file = Path.Combine(dir, "settings.config");
            try
            {
                using (var provider = new ConfigurationProvider(file))
                {
                    var settings = new WindowSettings(provider);
                    int changed = 0;
                    settings.ImageDirectoriesChanged += (s, e) => changed++;
                    settings.SetSelectedLanguage(CultureInfo.GetCultureInfo("de-DE"));
                    settings.ImageDirectories = new[] { "/one", "/two" };
                    // One assignment of ImageDirectories raises the event once; setting the
                    // language raises none.
                    Assert.Equal(1, changed);
                }
                using (var provider = new ConfigurationProvider(file))
                {
                    var settings = new WindowSettings(provider);
                    Assert.Equal("de-DE", settings.PreferedCulture.Name);
                    Assert.Equal(new[] { "/one", "/two" }, settings.ImageDirectories);
                    // Choosing the default again clears the choice.
                    settings.SetSelectedLanguage(settings.DefaultCulture);
                }
                using (var provider = new ConfigurationProvider(file))
                {
                    var settings = new WindowSettings(provider);
                    // With no stored choice, PreferedCulture is the very DefaultCulture instance,
                    // hence Same rather than Equal.
                    Assert.Same(settings.DefaultCulture, settings.PreferedCulture);
                }
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// Root text of a map, used to pick out template maps.
        /// </summary>
        static string RootText(NMMap map)
        {
            return map.Root.EnclosedTextArea.Text.String;
        }

        [Fact]
        public void TemplatesLoadAndSavedTemplatesJoinThem()
        {
            // xunit's test context runs posted callbacks on the thread pool, in no order; the
            // application's dispatcher runs them in order, as reading on the worker itself does.
            SynchronizationContext context = SynchronizationContext.Current;
            // The context is cleared only around Initialize and put back in finally even if
            // Initialize throws.
            SynchronizationContext.SetSynchronizationContext(null);
            try
            {
                DataProvider.Initialize();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(context);
            }
            // Loading goes on in the background: poll for up to 30 seconds until TemplatesLoading
            // turns false, and fail if it never does.
            Assert.True(SpinWait.SpinUntil(() => !DataProvider.TemplatesLoading, 30000));
            Assert.Contains("Topic", DataProvider.TemplateMaps.Select(RootText));
            Assert.Contains("Project", DataProvider.TemplateMaps.Select(RootText));

            string dir = NewTempDir();
            // The file takes the store's own template extension.
            string file = Path.Combine(dir, "mine" + DataProvider.TemplateExtension);
            try
            {
                NMMapsDoc doc = NMMapsDoc.CreateDefaultDocument();
                doc.Maps[0].Root.EnclosedTextArea.Text.String = "Mine";
                doc.Save(file, true);
                DataProvider.AddTemplate(file);
                NMMap added = DataProvider.TemplateMaps.Single(m => RootText(m) == "Mine");
                // The added map's document keeps the template's path, which the cleanup below uses
                // to find it.
                Assert.Equal(file, added.Document.Filename);

                // Saving over the template replaces its maps.
                doc.Maps[0].Root.EnclosedTextArea.Text.String = "Mine again";
                doc.Save(file, true);
                // Adding the same path again replaces its maps rather than appending, so exactly
                // one map with the new text remains.
                DataProvider.AddTemplate(file);
                Assert.DoesNotContain("Mine", DataProvider.TemplateMaps.Select(RootText));
                Assert.Single(DataProvider.TemplateMaps, m => RootText(m) == "Mine again");
            }
            finally
            {
                // ToArray takes a snapshot so that removing maps does not change the sequence
                // being enumerated.
                foreach (NMMap map in DataProvider.TemplateMaps.Where(m => m.Document.Filename == file).ToArray())
                    DataProvider.TemplateMaps.Remove(map);
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void ImportPluginsBesideTheProgramAreFound()
        {
            // The global prefix is needed because, inside MineTro.Tests, the bare name EvreRen
            // would find the MineTro.Tests.EvreRen namespace first.
            Assert.Contains(typeof(global::EvreRen.ImportEvreRen), PluginManager.Instance.ImportPlugins);
        }
    }
}
