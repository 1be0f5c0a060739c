/*
 * Sets up and runs the application: it enforces a single running instance, applies edition flags,
 * culture, resources, licensing and key gestures, and then opens map files from command-line
 * arguments or a new map. Arguments that arrive before Setup finishes are queued in pendingArgs
 * and replayed once started is true. Later arguments reach ProcessArguments on the UI dispatcher,
 * whether they come from another instance via SingleApp or from NMRuntime's open requests. Quit
 * closes WinForms forms first and then each DocumentWindow, and it shuts down only if every
 * document window actually closed.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;

using MineTro.GUI;
using MineTro.Utils;
using MineTro.Licensing;
using MineTro.Utils.Configuration;

using WF = System.Windows.Forms;
using PGUI=PowerGui;
using PowerGui.Utils;
using System.Windows.Markup;
using System.Reflection;
using MineTro.ErrorReporting;
using System.Windows.Forms;
using MineTro.Data;
using MineTro.Wpf.Controls;
using System.Net.NetworkInformation;
using System.Globalization;
namespace MineTro
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        public readonly static string ProgramCaption = AppInfo.AssemblyTitle;

        /// <summary>
        /// Starts every run as the Express edition: the IsExpressVersion setter clears both feature
        /// flags.
        /// </summary>
        static App()
        {
            IsExpressVersion = true;
        }

        /// <summary>
        /// Set only after Setup completes; until then ProcessArguments queues its input instead of
        /// opening files.
        /// </summary>
        bool started = false;
        /// <summary>
        /// Each entry is one argument array, from startup or from a later request, waiting to be
        /// processed.
        /// </summary>
        List<string[]> pendingArgs = new List<string[]>();

        public static bool EnablePlatinumFeatures { get; private set; }
        public static bool EnableProFeatures { get; private set; }

        /// <summary>
        /// The three setters ignore the assigned value. Each one writes a fixed pair of flags:
        /// Express clears both, Pro sets only EnableProFeatures, and Platinum sets both.
        /// </summary>
        public static bool IsExpressVersion
        {
            get { return !EnableProFeatures && !EnablePlatinumFeatures; }
            private set
            {
                bool enable = false;
                EnablePlatinumFeatures = enable;
                EnableProFeatures = enable;
            }
        }
        public static bool IsProVersion
        {
            get { return EnableProFeatures && !EnablePlatinumFeatures; }
            private set
            {
                EnablePlatinumFeatures = false;
                EnableProFeatures = true;
            }
        }
        public static bool IsPlatinumVersion
        {
            get { return EnablePlatinumFeatures && EnableProFeatures; }
            private set
            {
                bool enable = true;
                EnablePlatinumFeatures = enable;
                EnableProFeatures = enable;
            }
        }
        void OnStartupEvent(object sender, StartupEventArgs e)
        {
            WF.Application.EnableVisualStyles();

            //check for available single app instane first
            if (!IsSingleApp(e.Args))
            {
                //само излез, ако имаме вече отворен друг екземпляр на прозореца
                Shutdown();
                return;
            }

            if (e.Args != null && e.Args.Length > 0) pendingArgs.Add(e.Args);

            // While Setup runs, closing a window (for example a dialog raised during setup) would
            // otherwise end the application, because no document window is open yet.
            ShutdownMode = ShutdownMode.OnExplicitShutdown;
            Setup();
            ShutdownMode = ShutdownMode.OnLastWindowClose;
            started = true;
            // With no arguments this opens a new, empty map; OpenFile only opens a file when it is
            // given a name that exists.
            if (pendingArgs.Count == 0)
            {
                OpenFile(null, null);
                pendingArgs.Clear();
            }
            else
            {
                foreach (string[] args in pendingArgs) ProcessArguments(args);
                // Arguments that name no existing file open nothing: a new map opens instead.
                if (DocumentWindow.OpenDocuments.Count == 0) OpenFile(null, null);
            }

        }

        void SetupResources()
        {
            // Platinum is checked first, so when both flags are set the platinum logo is used.
            Resources.Add("logoSource", new Uri("pack://application:,,,/images/" + (EnablePlatinumFeatures ? "logo_platinum.png" : EnableProFeatures ? "logo_pro.png" : "logo_express.png"), UriKind.RelativeOrAbsolute));

            Style tt = new Style(typeof(DevComponents.WpfRibbon.SuperToolTip));
            // This reads CurrentUICulture, so it relies on Setup having already set the preferred
            // culture.
            tt.Setters.Add(new Setter(FrameworkElement.FlowDirectionProperty, System.Globalization.CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft ? System.Windows.FlowDirection.RightToLeft : System.Windows.FlowDirection.LeftToRight));
            tt.Setters.Add(new Setter(FrameworkElement.WidthProperty, 220.0));
            tt.Seal();
            // Keyed by the type, so it acts as the implicit style for every SuperToolTip in the
            // application; Seal makes it read-only.
            Resources.Add(typeof(DevComponents.WpfRibbon.SuperToolTip), tt);
        }

        void Setup()
        {
            // Must come before SetupResources, whose tooltip style takes its flow direction from
            // this culture.
            System.Threading.Thread.CurrentThread.CurrentUICulture=WindowSettings.Shared.PreferedCulture;
            SetupResources();

            Xceed.Wpf.DataGrid.Licenser.LicenseKey = "XXXXX-XXXXX-XXXXX-XXXX";
            GlobalExceptionHandler.Initialize();
            GlobalExceptionHandler.SaveAllDocument += new EventHandler(GlobalExceptionHandler_SaveAllDocument);
            LicenseCheck();
            AutoSaveManager.Init();
            AutoUpdateManager.SilentCheck();

            EditingCommands.ToggleBold.InputGestures.Add(new KeyGesture(Key.B, ModifierKeys.Control, MsgStr.Ctrl + "+B"));
            EditingCommands.ToggleItalic.InputGestures.Add(new KeyGesture(Key.I, ModifierKeys.Control, MsgStr.Ctrl + "+I"));
            ApplicationCommands.Open.InputGestures.Add(new KeyGesture(Key.O, ModifierKeys.Control, MsgStr.Ctrl + "+O"));
            ApplicationCommands.Print.InputGestures.Add(new KeyGesture(Key.P, ModifierKeys.Control, MsgStr.Ctrl + "+P"));
            ApplicationCommands.SaveAs.InputGestures.Add(new KeyGesture(Key.F12));
            EditingCommands.ToggleUnderline.InputGestures.Add(new KeyGesture(Key.U, ModifierKeys.Control, MsgStr.Ctrl + "+U"));
            EditingCommands.IncreaseFontSize.InputGestures.Add(new KeyGesture(Key.OemPeriod, ModifierKeys.Control, MsgStr.Ctrl + "+>"));
            EditingCommands.DecreaseFontSize.InputGestures.Add(new KeyGesture(Key.OemComma, ModifierKeys.Control, MsgStr.Ctrl + "+<"));

            // Copies the edition flags fixed at startup to NMRuntime; later changes to App's flags
            // are not propagated.
            NMRuntime.IsPlatinumVersion = IsPlatinumVersion;
            NMRuntime.IsProVersion = IsProVersion;
            NMRuntime.IsExpressVersion = IsExpressVersion;

            // Quit is marshalled onto the active window's dispatcher; if no window is active, the
            // request is dropped.
            NMRuntime.QuitMessage = new PGUI.Utils.UIMessage(delegate()
                {
                    if (DocumentWindow.ActiveWindow != null)
                    {
                        DocumentWindow.ActiveWindow.Dispatcher.Invoke(DispatcherPriority.Normal, new SimpleAction(Quit));
                    }
                }
                );
            NMRuntime.OpenMindMapHandler += NMRuntime_OpenMindMapHandler;
        }

        void NMRuntime_OpenMindMapHandler(string file, string branchToSelect)
        {
            // A request with no file but with a branch name selects that branch in the active
            // window. Every other combination is treated as command-line arguments, and in
            // ProcessArguments an empty file name opens nothing.
            if ((String.IsNullOrEmpty(file)) && (!String.IsNullOrEmpty(branchToSelect)))
            {
                DocumentWindow.ActiveWindow.Dispatcher.Invoke(DispatcherPriority.Normal,
                    new SimpleAction(delegate()
                    {
                        DocumentWindow.ActiveWindow.docViewer.SelectBranch(branchToSelect);
                    }));
            }
            else
            {
                //нека е на главната нишка , защото може да се изпълни Dispatcher invoke кода в DocumentWindow конструктура 
                this.Dispatcher.Invoke(DispatcherPriority.Normal,
                    new SimpleAction(delegate()
                    {
                        ProcessArguments(new string[] { file, branchToSelect });
                    }
                    ));
            }
        }

        void LicenseCheck()
        {
            // Takes the current license state once, then the subscription below keeps
            // NMRuntime.AppLicensed in step with later changes.
            LicenseUtil.QueryLicense();
            NMRuntime.AppLicensed = LicenseUtil.IsLicensed;
            LicenseUtil.IsLicensedChanged +=
                (s, b) => NMRuntime.AppLicensed = b.Value;
        }

        bool IsSingleApp(string[] args)
        {
            // In the serving instance, arguments forwarded by later instances are dispatched to
            // ProcessArguments on the UI thread.
            if (SingleApp.IsServer)
            {
                SingleApp.ArgsSend = a =>
                {
                    Dispatcher.Invoke(DispatcherPriority.Normal, new Action<string[]>(ProcessArguments), a);
                };
                return true;
            }
            else
            {
                // A failure while forwarding is ignored; this instance still reports false and
                // OnStartupEvent shuts it down.
                try { SingleApp.SendArgs(args); }
                catch { }
                return false;
            }
        }

        void ProcessArguments(string[] args)
        {
            // Before startup completes, the whole array is queued unchanged and handled later by
            // OnStartupEvent.
            if (args == null || args.Length == 0) return;
            if (started)
            {
                for (int i = 0; i < args.Length; i++)
                {
                    string s = args[i];
                    if (String.IsNullOrEmpty(s)) continue;
                    // Entries that do not name an existing file are skipped. The entry after an
                    // existing file becomes the branch to select, unless it is a file itself. For
                    // example, {"a.map", "Topic"} opens a.map and selects Topic, while {"a.map",
                    // "b.map"} opens both files with no selection.
                    if (System.IO.File.Exists(s))
                    {
                        string file = s;
                        string select = null;
                        if (args.Length > i + 1)
                        {
                            s = args[i + 1];
                            if (!System.IO.File.Exists(s)) select = s;
                        }
                        OpenFile(file, select);
                    }
                }
            }
            else
            {
                pendingArgs.Add(args);
            }
        }

        void OpenFile(string file, string select)
        {
            // If the file is already open, its window is reused and no second copy is opened. A
            // null file matches an open document whose Filename is null.
            foreach (DocumentWindow doc in DocumentWindow.OpenDocuments)
            {
                if (doc.Document != null && doc.Document.Filename == file)
                {
                    doc.Activate();
                    doc.SelectBranch(select);
                    return;
                }
            }

            DocumentWindow w = new DocumentWindow();
            if ((!String.IsNullOrEmpty(file)) && System.IO.File.Exists(file))
            {
                w.OpenFile(file, select);
            }
            else
            {
                w.NewDocument();
            }

            w.Show();
        }

        void GlobalExceptionHandler_SaveAllDocument(object sender, EventArgs e)
        {
            // Saves every open document window in turn; a failed save shows an error and moves on
            // to the next window.
            foreach (Window w in System.Windows.Application.Current.Windows)
            {
                if (w is DocumentWindow)
                {
                    DocumentWindow docWind = (DocumentWindow)w;
                    try
                    {
                        docWind.SaveAs();
                    }
                    catch
                    {
                        PowerGui.MessageBoxEx.Show(MsgStr.SaveFileFail, MsgStr.Problem, MessageBoxButtons.OK, MessageBoxIcon.Error); // "There was a problem saving information to file!"
                    }
                }
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // The configuration is saved after the base exit handling has run.
            base.OnExit(e);
            ConfigurationProvider.Shared.Save();
        }

        #region NMRuntime Methods
        static public bool IsNetworkConnectionAvailable()
        {
            // Besides returning false, this shows the user an information message, so callers need
            // not report the missing connection themselves.
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                PowerGui.MessageBoxEx.Show(MsgStr.NoNetworkConnectionAvailable /* "No network connectioni is available!" */,
                    MsgStr.Problem /* "Problem" */,
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }
            return true;
        }
        static public void ShowDemoModeWarning()
        {
            NMRuntime.ShowDemoModeWarning();
        }
        static public void LogDemoModeWarningAsStatus()
        {
            NMRuntime.LogDemoModeWarningAsStatus();
        }
        #endregion

        /// <summary>
        /// Called for each element that should handle the application-wide commands: check for
        /// update, exit and UI language.
        /// </summary>
        public static void BindAppCommmands(UIElement e)
        {
            e.CommandBindings.Add(new CommandBinding(MineTro.GUI.Commands.CheckForUpdate, command_CheckForUpdate, command_CheckForUpdate));
            e.CommandBindings.Add(new CommandBinding(MineTro.GUI.Commands.ExitApp, command_ExitApp));
            e.CommandBindings.Add(new CommandBinding(MineTro.GUI.Commands.SetUILanguage, command_SetUILanguage_exec, command_SetUILanguage_can));
        }

        static void command_SetUILanguage_exec(object sender, ExecutedRoutedEventArgs e)
        {
            object language = Wpf.CommandTool.GetParameter(e);
            // Parameters that are not a CultureInfo are ignored. The choice is only stored here,
            // because CurrentUICulture is set once, in Setup.
            CultureInfo cu = language as CultureInfo;
            if (cu != null)
            {
                WindowSettings.Shared.SetSelectedLanguage(cu);
                System.Windows.MessageBox.Show(MsgStr.RestartMineTroNecessary);
            }
        }
        static void command_SetUILanguage_can(object sender, CanExecuteRoutedEventArgs e)
        {
            // Passes the preferred culture back as the command's value. The command is enabled
            // only when more than one language is available.
            Wpf.CommandTool.SetValue(e, WindowSettings.Shared.PreferedCulture);
            e.CanExecute = WindowSettings.Shared.AvailableLanguages.Count > 1;
        }

        static void command_CheckForUpdate(object sender, ExecutedRoutedEventArgs e)
        {
            AutoUpdateManager.GuiCheck();
        }
        static void command_CheckForUpdate(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        static void command_ExitApp(object sender, ExecutedRoutedEventArgs e)
        {
            Quit();
        }
        static void Quit()
        {
            #region Phase 1 - close all WinForms
            List<WF.Form> fList = new List<WF.Form>();
            // The open forms are copied first because closing a form changes OpenForms.
            // BeginInvoke posts each Close to that form's own message loop instead of closing it
            // inline.
            foreach (WF.Form f in System.Windows.Forms.Application.OpenForms)
            {
                fList.Add(f);
            }
            foreach (WF.Form f in fList)
            {
                f.BeginInvoke(new SimpleAction(f.Close));
            }
            #endregion

            #region Phase 2 - close all WPF document windows
            List<DocumentWindow> wList = new List<DocumentWindow>();
            // Copied into a list because closing a window changes Application.Windows during the
            // loop.
            foreach (Window w in System.Windows.Application.Current.Windows)
            {
                if (w is DocumentWindow)
                {
                    wList.Add((DocumentWindow)w);
                }
            }

            foreach (DocumentWindow w in wList)
            {
                // Quitting stops at the first window that declines to close (its OnClosing asks
                // whether to save). Windows closed before it stay closed, and the application keeps
                // running.
                w.Close();
                if (DocumentWindow.OpenDocuments.Contains(w))
                    return;
            }
            System.Windows.Application.Current.Shutdown();
            #endregion
        }
    }
}
