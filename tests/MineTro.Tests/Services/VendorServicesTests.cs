/*
 * Tests the network-facing services against the local server of VendorServerFixture, which the
 * class shares. The update check reads the fixture's version file, feedback lands as a file in its
 * feedback folder, and tutorials come from a plist the server serves.
 */
using System;
using System.IO;
using System.Linq;
using MineTro.GUI;
using MineTro.GUI.Tutor;
using Xunit;

namespace MineTro.Tests.Services
{
    public class VendorServicesTests : IClassFixture<VendorServerFixture>
    {
        readonly VendorServerFixture _fixture;

        public VendorServicesTests(VendorServerFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void UpdateCheckFindsANewerVersionThenNone()
        {
            string downloadUrl;
            // The version file holds a version line, then the download address.
            File.WriteAllText(_fixture.VersionFile, "4.1.2.0\nhttp://127.0.0.1/download\n");
            Assert.Equal(new Version(4, 1, 2, 0), AutoUpdateManager.GetNewerVersion(new Version(4, 0, 5, 0), out downloadUrl));
            Assert.Equal("http://127.0.0.1/download", downloadUrl);

            File.WriteAllText(_fixture.VersionFile, "4.1.2.0\n");
            // The same version as the running one is not newer, so the result is null.
            Assert.Null(AutoUpdateManager.GetNewerVersion(new Version(4, 1, 2, 0), out downloadUrl));
        }

        [Fact]
        public void FeedbackReachesTheServersFolder()
        {
            // Send returns the server's reply text, here "OK".
            Assert.Equal("OK", Feedback.Send("The outline view, please.", "user@example.com"));
            // Exactly one feedback file is expected, with each field on a "name: value" line.
            string text = File.ReadAllText(Directory.GetFiles(_fixture.FeedbackFolder).Single());
            Assert.Contains("message: The outline view, please.", text);
            Assert.Contains("email: user@example.com", text);
        }

        [Fact]
        public void TutorialsAreLoadedFromTheShippedPList()
        {
            // the address TutorWindow builds for the Express edition
            TutorialData[] tutorials = TutorialDataLoader.LoadFromPList(ServiceSettings.Shared.GetTutorialsUrl("Express"));
            Assert.Equal(new[] { "Your first mind map", "Styles and shapes" }, tutorials.Select(t => t.Title));
            Assert.StartsWith("Start a map", tutorials[0].Description);
            // the page's relative address is resolved against the plist's, on the same server
            Assert.Equal(_fixture.Server.BaseUrl + "Tutorials/Product4/Windows/Express/FirstMap.html", tutorials[0].Url);
        }
    }
}
