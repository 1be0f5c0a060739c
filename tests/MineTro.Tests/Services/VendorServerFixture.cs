/*
 * Sets up a throwaway vendor server for tests and undoes that setup afterwards. The constructor
 * creates a fresh temporary folder and starts the server on it. It then saves the four URLs of
 * ServiceSettings.Shared and points them at the server's BaseUrl. Dispose reverses these steps: it
 * restores the saved URLs, disposes the server and deletes the folder. Any code reading
 * ServiceSettings.Shared while a fixture is alive gets the server's URLs.
 */
using System;
using System.IO;
using MineTro.GUI;
using VendorServices;

namespace MineTro.Tests.Services
{
    /// <summary>
    /// The vendor services stand-in on a free loopback port, with a version file and a feedback
    /// folder in a temporary directory and the shipped tutorials; ServiceSettings point at it
    /// while it runs and get their values back afterwards.
    /// </summary>
    public sealed class VendorServerFixture : IDisposable
    {
        /// <summary>
        /// The shared settings' URLs as they were before the constructor overwrote them, written
        /// back by Dispose.
        /// </summary>
        readonly string _registrationUrl, _updateUrl, _feedbackUrl, _tutorialsUrl;

        public VendorServerFixture()
        {
            // A random name gives each fixture its own folder, so fixtures never read or clear
            // each other's version file or feedback.
            Folder = Path.Combine(Path.GetTempPath(), "VendorServices_" + Path.GetRandomFileName());
            Directory.CreateDirectory(Folder);
            VersionFile = Path.Combine(Folder, "version.txt");
            FeedbackFolder = Path.Combine(Folder, "feedback");
            // The tutorials folder is found beside the assembly that holds VendorServer, so it
            // follows that assembly's build output.
            string tutorials = Path.Combine(Path.GetDirectoryName(typeof(VendorServer).Assembly.Location), "tutorials");
            // Port 0 is passed; the URLs below are built from BaseUrl rather than from a fixed
            // port.
            Server = new VendorServer(0, VersionFile, FeedbackFolder, tutorials);

            ServiceSettings settings = ServiceSettings.Shared;
            // The old values must be read before the assignments below, or Dispose would restore
            // the fixture's own URLs.
            _registrationUrl = settings.RegistrationUrl;
            _updateUrl = settings.UpdateUrl;
            _feedbackUrl = settings.FeedbackUrl;
            _tutorialsUrl = settings.TutorialsUrl;
            // Paths are appended with no separator, so these URLs are only well formed when
            // BaseUrl ends in a slash.
            settings.RegistrationUrl = Server.BaseUrl + "register";
            settings.UpdateUrl = Server.BaseUrl + "update";
            settings.FeedbackUrl = Server.BaseUrl + "feedback";
            settings.TutorialsUrl = Server.BaseUrl + "Tutorials/Product4/Windows";
        }

        public VendorServer Server { get; private set; }
        public string Folder { get; private set; }
        public string VersionFile { get; private set; }
        public string FeedbackFolder { get; private set; }

        public void Dispose()
        {
            ServiceSettings settings = ServiceSettings.Shared;
            settings.RegistrationUrl = _registrationUrl;
            settings.UpdateUrl = _updateUrl;
            settings.FeedbackUrl = _feedbackUrl;
            settings.TutorialsUrl = _tutorialsUrl;
            // The folder is deleted recursively after the server is disposed, which also removes
            // any files the tests wrote into it.
            Server.Dispose();
            Directory.Delete(Folder, true);
        }
    }
}
