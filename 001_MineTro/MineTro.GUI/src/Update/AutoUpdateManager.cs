using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using MineTro.Data;
using MineTro.Utils;
using MineTro.Utils.Logging;

namespace MineTro.GUI
{
    /// <summary>
    /// Asks the update server (ServiceSettings.UpdateUrl) for the newest version. Its answer is
    /// the version on the first line and, optionally, the download page on the second.
    /// </summary>
    public static class AutoUpdateManager
    {
        /// <summary>
        /// At start, when CheckForUpdatesOnStartup is on: the check runs on a worker, and the user
        /// hears of it only when a newer version exists. Failures are only logged.
        /// </summary>
        public static void SilentCheck()
        {
            if (!NMPreferences.Instance.CheckForUpdatesOnStartup)
                return;
            Version running = AppInfo.AssemblyVersion;
            ThreadPool.QueueUserWorkItem(delegate
            {
                try
                {
                    string downloadUrl;
                    Version newest = GetNewerVersion(running, out downloadUrl);
                    if (newest != null)
                        TellNewerVersion(newest, downloadUrl);
                }
                catch (Exception ex)
                {
                    Logger.Shared.Log(LogSeverity.Warning, "update check failed", ex);
                }
            });
        }

        /// <summary>
        /// The "Check for update" command: the user is always told the outcome.
        /// </summary>
        public static void GuiCheck()
        {
            try
            {
                string downloadUrl;
                Version newest = GetNewerVersion(AppInfo.AssemblyVersion, out downloadUrl);
                if (newest != null)
                    TellNewerVersion(newest, downloadUrl);
                else
                    MessageBox.Show(string.Format("You are running the newest version ({0}).", AppInfo.AssemblyVersion), AppInfo.AssemblyTitle);
            }
            catch (Exception ex) when (ex is WebException || ex is FormatException || ex is ArgumentException || ex is OverflowException)
            {
                Logger.Shared.Log(LogSeverity.Warning, "update check failed", ex);
                MessageBox.Show("The update server could not be asked: " + ex.Message, AppInfo.AssemblyTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// The newest version when it is newer than running, otherwise null.
        /// </summary>
        public static Version GetNewerVersion(Version running, out string downloadUrl)
        {
            using (StringReader reader = new StringReader(ServerRequest.Get(ServiceSettings.Shared.UpdateUrl)))
            {
                Version newest = new Version((reader.ReadLine() ?? "").Trim());
                downloadUrl = reader.ReadLine();
                return newest > running ? newest : null;
            }
        }

        static void TellNewerVersion(Version newest, string downloadUrl)
        {
            string text = string.Format("A newer version ({0}) is available.", newest);
            if (string.IsNullOrEmpty(downloadUrl))
                MessageBox.Show(text, AppInfo.AssemblyTitle);
            else if (MessageBox.Show(text + " Open the download page?", AppInfo.AssemblyTitle, MessageBoxButtons.YesNo) == DialogResult.Yes)
                Shell.OpenWebBrowser(downloadUrl.Trim());
        }
    }
}
