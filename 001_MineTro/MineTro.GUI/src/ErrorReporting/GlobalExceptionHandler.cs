using System;
using System.Threading;
using System.Windows.Threading;
using MineTro.Utils.Logging;
using WF = System.Windows.Forms;

namespace MineTro.ErrorReporting
{
    /// <summary>
    /// Catches the exceptions nothing else handles: logs them, tells the user (with
    /// ExceptionMessage, the note on what was being done, when one is set) and raises
    /// SaveAllDocument so the open documents can be saved.
    /// </summary>
    public static class GlobalExceptionHandler
    {
        static bool _initialized;
        static bool _handling;

        /// <summary>Shown instead of the exception's own message while set.</summary>
        public static string ExceptionMessage { get; set; }

        public static event EventHandler SaveAllDocument;

        public static void Initialize()
        {
            if (_initialized) return;
            _initialized = true;
            AppDomain.CurrentDomain.UnhandledException += (s, e) => Handle(e.ExceptionObject as Exception);
            WF.Application.SetUnhandledExceptionMode(WF.UnhandledExceptionMode.CatchException);
            WF.Application.ThreadException += (s, e) => Handle(e.Exception);
            if (System.Windows.Application.Current != null)
                System.Windows.Application.Current.DispatcherUnhandledException += OnDispatcherUnhandledException;
        }

        static void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            e.Handled = true;
            Handle(e.Exception);
        }

        static void Handle(Exception ex)
        {
            // An exception raised while one is handled (e.g. in a save) is only logged.
            Logger.Shared.Log(LogSeverity.Critical, "unhandled exception", ex);
            if (_handling) return;
            _handling = true;
            try
            {
                string text = ExceptionMessage ?? (ex != null ? ex.Message : "");
                PowerGui.MessageBoxEx.Show(text, MsgStr.Problem, WF.MessageBoxButtons.OK, WF.MessageBoxIcon.Error);
                EventHandler save = SaveAllDocument;
                if (save == null) return;
                // Documents are saved on the application's thread.
                Dispatcher dispatcher = System.Windows.Application.Current != null ? System.Windows.Application.Current.Dispatcher : null;
                if (dispatcher != null && !dispatcher.CheckAccess())
                    dispatcher.Invoke(save, null, EventArgs.Empty);
                else
                    save(null, EventArgs.Empty);
            }
            finally
            {
                _handling = false;
            }
        }
    }
}
