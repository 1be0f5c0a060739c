using System;
using MineTro.Utils;
using MineTro.Utils.Logging;
using PowerGui.Utils;

namespace MineTro.GUI
{
    /// <summary>
    /// The application's state for code outside the application (plug-ins, hyperlinks): the
    /// edition and licence, and the ways to open a map or quit.
    /// </summary>
    public static class NMRuntime
    {
        public static bool IsPlatinumVersion { get; set; }
        public static bool IsProVersion { get; set; }
        public static bool IsExpressVersion { get; set; }
        public static bool AppLicensed { get; set; }

        /// <summary>Ends the application (set by the application at start).</summary>
        public static UIMessage QuitMessage { get; set; }

        /// <summary>Raised to open a map file and select a branch in it (file may be empty to
        /// select the branch in the active window).</summary>
        public static event Action<string, string> OpenMindMapHandler;

        public static void ShowDemoModeWarning()
        {
            PowerGui.MessageBoxEx.Show(MsgStr.DemoModeWarning, MsgStr.Problem);
        }

        public static void LogDemoModeWarningAsStatus()
        {
            // Windows show informational log messages in their status bar.
            Logger.Shared.Log(LogSeverity.Info, MsgStr.DemoModeWarning);
        }
    }
}
