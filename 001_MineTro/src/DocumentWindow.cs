/*
 * Runs one ribbon window per open map document, and all such windows share a static list whose add
 * and remove events register each window with the find navigator and a combined find filter. The
 * constructor binds the routed commands to handlers, which route file work through Save, SaveAs,
 * OpenFile and NewDocument or NewMap. Opening hands the file to the first import plugin that
 * accepts it on a worker thread, then back to the UI thread; saving picks a native save or an
 * export by extension. The style editors swap places with the map viewer, and a side panel area
 * shows one tool panel at a time with per-panel widths that are loaded from and saved to the
 * editor settings. Undo groups wrap open ribbon popups, and info log messages show in the status
 * bar for thirty seconds.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;
using System.Windows.Threading;
using System.Reflection;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using MineTro.Data.Styles;
using System.Windows.Media.Effects;
using System.IO;
using Microsoft.Win32;
using MineTro.GUI.ImportExports;
using MineTro.Search;
using MineTro.Panels;
using System.Collections;
using System.Windows;
using System.Windows.Input;
using Xceed.Wpf.DataGrid;
using System.Threading;
using MineTro.Data;
using DevComponents.WpfRibbon;
using MineTro.GUI;
using MineTro.Licensing;
using MineTro.Wpf;
using Path = System.IO.Path;
using PowerGui;
using Drawing = System.Drawing.Point;
using Drawing2D = System.Drawing.Drawing2D;
using MineTro.Find;
using MineTro.ErrorReporting;
using MessageBox = System.Windows.MessageBox;
using MineTro.Utils;
using MineTro.Utils.Logging;
using MineTro.Utils.Collections.Generic;
using MineTro.Ribbon;

namespace MineTro
{
    /// <summary>
    /// This is a main window, containing links to other windows, toolbar and statusbar
    /// Interaction logic for DocumentWindow.xaml
    /// </summary>
    public partial class DocumentWindow : RibbonWindow , ISearchResultNavigator, IAutoSave
    {
        #region static parts
        #region UndoManagerGroupsProperty
        /// <summary>
        /// This is a stack of UndoManagerGroups used for commands without begin()...commit verbs.
        /// (the color pickers for example)
        /// </summary>
        static readonly DependencyProperty UndoManagerGroupsProperty = DependencyProperty.RegisterAttached("UndoManagerGroups", typeof(Stack<UndoManagerGroup>), typeof(DocumentWindow));
        #endregion

        #region PreferredWidthProperty
        /// <summary>
        /// Attached width a panel's content may ask for. The default -1 means no preference;
        /// ShowPanel opens a panel at least this wide, even when a smaller width was remembered.
        /// </summary>
        public static readonly DependencyProperty PreferredPanelWidthProperty = DependencyProperty.RegisterAttached(
            "PreferredPanelWidth", typeof(double), typeof(DocumentWindow), 
            new UIPropertyMetadata(-1.0));
        /// <summary>
        /// Widths at or below this are not remembered: ShowPanel stores -1 instead, and OnClosed
        /// keeps the earlier entry.
        /// </summary>
        static readonly double MinimumPanelWidth = 100;

        public static double GetPreferredPanelWidth(DependencyObject obj)
        {
            return (double)obj.GetValue(PreferredPanelWidthProperty);
        }

        public static void SetPreferredPanelWidth(DependencyObject obj, double value)
        {
            obj.SetValue(PreferredPanelWidthProperty, value);
        }
        #endregion

        #region LastActiveWindow
        /// <summary>
        /// Remembered panel widths, indexed like toolsPanel.Children, with -1 for "none yet". They
        /// are read from settings in the constructor, checked against the button count in Loaded,
        /// updated by ShowPanel and written back in OnClosed.
        /// </summary>
        private double[] _panelWidths;
        /// <summary>
        /// Index of the panel button whose panel is open, or -1 when the panel area is hidden;
        /// ShowPanel reads it to store the outgoing panel's width before switching.
        /// </summary>
        private int _lastOpenTabIndex;
        /// <summary>
        /// Set only in DocumentWindow_Activated, and only when a different window becomes active.
        /// </summary>
        static DocumentWindow _lastActiveWindow;

        public static DocumentWindow ActiveWindow { get { return _lastActiveWindow; } }
        #endregion

        #region Window List Functions
        /// <summary>
        /// Every constructed window is added in the constructor and removed on Closed; the add and
        /// remove events keep the find navigator and the all-documents filter in step with this
        /// list.
        /// </summary>
        public static NMList<DocumentWindow> OpenDocuments
        {
            get;
            private set;
        }

        /// <summary>
        /// Undoes OpenDocuments_ItemAdded for a closed window, so find no longer searches or
        /// navigates into it.
        /// </summary>
        private static void OpenDocuments_ItemRemoved(object sender, GenericEventArgs<DocumentWindow> e)
        {
            FindManager.Navigator.Unregister(e.Value);
            _allDocumentsCombinedFilter.Unregister(e.Value.docViewer);
        }

        /// <summary>
        /// Makes the window a find navigation target and adds its viewer to the filter that backs
        /// the all-open-documents search scope.
        /// </summary>
        private static void OpenDocuments_ItemAdded(object sender, GenericEventArgs<DocumentWindow> e)
        {
            FindManager.Navigator.Register(e.Value);
            _allDocumentsCombinedFilter.Register(e.Value.docViewer);
        }

        /// <summary>
        /// Removing the window fires OpenDocuments_ItemRemoved. Unsubscribing from the shared
        /// logger stops status updates from being dispatched to a closed window.
        /// </summary>
        private void DocumentWindow_Closed(object sender, EventArgs e)
        {
            OpenDocuments.Remove(this);
            Logger.Shared.LogWritten -= new EventHandler<GenericEventArgs<LogMessage>>(Shared_LogWritten);
        }
        /// <summary>
        /// Shared by all windows: the first activation of any window clears it and runs the
        /// one-time startup work in DocumentWindow_Activated.
        /// </summary>
        static bool firstWindow = true;

        /// <summary>
        /// Creates the list and hooks its events before any instance exists, so the first window's
        /// Add in the constructor already registers with find. The combined filter is registered as
        /// a search scope only outside the express version, but windows are added to it in every
        /// version.
        /// </summary>
        static DocumentWindow()
        {
            OpenDocuments = new NMList<DocumentWindow>();
            OpenDocuments.ItemAdded += new EventHandler<GenericEventArgs<DocumentWindow>>(OpenDocuments_ItemAdded);
            OpenDocuments.ItemRemoved += new EventHandler<GenericEventArgs<DocumentWindow>>(OpenDocuments_ItemRemoved);
            _allDocumentsCombinedFilter = new CombinedFilter();

            if (!App.IsExpressVersion)
                FindManager.Register(MsgStr.AllOpenDocuments, _allDocumentsCombinedFilter);
        }
        #endregion

        #endregion
        
        #region constructor
        /// <summary>
        /// The logging group covers only InitializeComponent; the icon lines below run after the
        /// group has closed.
        /// </summary>
        public DocumentWindow()
        {
            using (Logger.Shared.BeginGroup("initializing main window"))
                InitializeComponent();


                // The platinum flag is tested first, so it decides the icon when both feature
                // flags are on.
                Uri iconUri = new Uri("pack://application:,,," + (App.EnablePlatinumFeatures ? "/MineTroPlatinum.ico" :
                    App.EnableProFeatures ? "/MineTroPro.ico" : "/MineTroExpress.ico"));

                IconBitmapDecoder ibd = new IconBitmapDecoder(iconUri, BitmapCreateOptions.None, BitmapCacheOption.Default);
                // Uses the last frame the icon decoder reports as the window icon.
                Icon = ibd.Frames[ibd.Frames.Count - 1];


            // Adding the window raises ItemAdded, which registers it and its docViewer with find,
            // so docViewer must already exist from InitializeComponent.
            OpenDocuments.Add(this);


            CommandBindings.Add(new CommandBinding(ApplicationCommands.Close, command_Close_execute));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Open, command_Open_execute));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.New, command_New_execute));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Save, command_Save_execute));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.SaveAs, command_SaveAs_execute));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Properties, command_Properties_execute));

            CommandBindings.Add(new CommandBinding(Commands.NewMap, command_NewMap_execute));
            // Execute and CanExecute handlers share one name here and for ZoomPopup; the overload
            // is chosen by the delegate type each parameter of CommandBinding expects.
            CommandBindings.Add(new CommandBinding(Commands.NewMapFromBranch, command_NewMapFromBranch, command_NewMapFromBranch));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Help, command_Help_execute));
            CommandBindings.Add(new CommandBinding(Commands.About, command_About_execute));
            CommandBindings.Add(new CommandBinding(Commands.Website, command_Website_execute));
            CommandBindings.Add(new CommandBinding(Commands.NavigateTo, command_NavigateTo_execute));
            CommandBindings.Add(new CommandBinding(Commands.FormatBackground, command_formatBackground_execute));
            CommandBindings.Add(new CommandBinding(Commands.EditBranchNotes, command_EditBranchNotes_execute));
            CommandBindings.Add(new CommandBinding(Commands.EditScreenScript, command_EditScreenScript_execute));
            CommandBindings.Add(new CommandBinding(Commands.ActivateGraphicsLibrary, command_ActivateGraphicsLibrary_execute));
            CommandBindings.Add(new CommandBinding(Commands.ActivateAdornmentsLibrary, command_ActivateAdornmentsLibrary_execute));
            CommandBindings.Add(new CommandBinding(Commands.SetupOutlineNumbering, command_SetupOutlineNumbering_execute));
            
            CommandBindings.Add(new CommandBinding(Commands.ZoomPopup, command_ZoomPopup, command_ZoomPopup));
            CommandBindings.Add(new CommandBinding(Commands.FormatShape, command_FormatShape_execute));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Find, command_Find_execute));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Replace, command_Replace_execute));
            CommandBindings.Add(new CommandBinding(Commands.EditMapStyle, command_EditMapStyles_execute));
            CommandBindings.Add(new CommandBinding(Commands.EditShapeStyle, command_EditShapeStyles_execute));
            CommandBindings.Add(new CommandBinding(Commands.BrowseStyles, command_BrowseStyles_execute));
            CommandBindings.Add(new CommandBinding(MineTro.GUI.Commands.Navigator, command_Navigator)); 
            CommandBindings.Add(new CommandBinding(Commands.ChangeViewMode , command_ChangeViewMode_exec , command_ChangeViewMode_can));

            // Application-wide bindings are added after the window's own ones.
            App.BindAppCommmands(this);


            // Restores the maximized state saved by OnClosed; a window that was not maximized
            // opens in its default state.
            if (EditorSettings.Shared.MainWindowMaximized)
                WindowState = WindowState.Maximized;

            // Paired with the unsubscribe in DocumentWindow_Closed.
            Logger.Shared.LogWritten +=new EventHandler<GenericEventArgs<LogMessage>>(Shared_LogWritten);
            // Passing true makes the handler run even when a popup's open or close event is
            // already marked handled. Both events share dcPopupPopping, which tells them apart by
            // RoutedEvent, so every open is matched by a close and the undo-group stack stays
            // balanced.
            AddHandler(ButtonDropDown.PopupOpenedEvent, new RoutedEventHandler(dcPopupPopping), true);
            AddHandler(ButtonDropDown.PopupClosedEvent, new RoutedEventHandler(dcPopupPopping), true);

            // The panel area starts hidden with zero-width columns; Loaded may reopen the last
            // panel afterwards.
            gridPanels.Visibility = Visibility.Collapsed;
            columnPanels.Width = new GridLength(0);
            columnSplitter.Width = new GridLength(0);
            // Selecting graphics shows or hides the drawing tools context tabs; double-clicking
            // one jumps to them.
            docViewer.SelectedGraphicsChanged += new RoutedPropertyChangedEventHandler<ICollection<NMGraphic>>(docViewer_SelectedGraphicsChanged);
            docViewer.GraphicDoubleClicked += graphicDoubleClicked;
            contextGroupDrawingTools.TabsVisibility = Visibility.Collapsed;
            contextGroupBackgroundStyleEditor.TabsVisibility = Visibility.Collapsed;

            // Both calls put the viewer in front and collapse the editors and their tabs.
            // _previousSelectedTab is still null here, so each selects the Home tab.
            CloseMapStyleEditor();
            CloseShapeStyleEditor();
            ribbonControl.SelectionChanged += new SelectionChangedEventHandler(ribbonControl_SelectionChanged);

            // Without the word-suggest plugin, its panel and the button that opens it are both
            // hidden.
            if (!MineTro.GUI.Plugins.PluginManager.IsWordSuggestPluginEnabled)
            {
                tabItemSuggesterator.Visibility = Visibility.Collapsed;
                buttonShowSuggesterator.Visibility = Visibility.Collapsed;
            }


            Activated += new EventHandler(DocumentWindow_Activated);
            Closed += new EventHandler(DocumentWindow_Closed);
            // Selecting Home is deferred to Render priority, so it runs after construction has
            // returned and the ribbon exists on screen.
            Dispatcher.BeginInvoke(DispatcherPriority.Render, new SimpleAction(delegate
                {
                    ribbonControl.SelectedItem = ribbonTabHome;
                })
            );
            UpdateTitle();
            Loaded += new RoutedEventHandler(DocumentWindow_Loaded);

            // Read from settings here but validated in Loaded, where toolsPanel's button count is
            // known. NewDocument may replace both values before the window is shown.
            _panelWidths = EditorSettings.Shared.PanelWidths;
            _lastOpenTabIndex = EditorSettings.Shared.LastOpenTabIndex;

        }

        private void DocumentWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The widths array must have one entry per status-bar panel button. A stored array
            // that is too short is discarded rather than padded; its new entries are -1, "no width
            // yet", as the hide path stores.
            if (_panelWidths == null || _panelWidths.GetLength(0) < toolsPanel.Children.Count)
            {
                _panelWidths = new double[toolsPanel.Children.Count];
                for (int i = 0; i < _panelWidths.Length; i++)
                    _panelWidths[i] = -1;
            }

            // Reopens the panel that was open when settings were saved. Example: index 2 with
            // three buttons opens the Tag content of button 2 at its remembered width; an index of
            // 3 or more, or a Tag that is not a UIElement, opens nothing. Each toolsPanel child is
            // taken to be a FrameworkElement.
            if (_lastOpenTabIndex != -1 && _lastOpenTabIndex < toolsPanel.Children.Count)
            {
                FrameworkElement fe = toolsPanel.Children[_lastOpenTabIndex] as FrameworkElement;
                UIElement panelContent = fe.Tag as UIElement;
                // No panel is open yet, so there is no width to remember before the restored one.
                _lastOpenTabIndex = -1;
                if (panelContent != null)
                    ShowPanel(panelContent, Visibility.Visible);
            }
        }
        #region viewmodes

        #region ViewMode
        /// <summary>
        /// Switches view mode from the command parameter; any parameter that is not a ViewMode is
        /// ignored, and values other than Presentation select normal mode.
        /// </summary>
        void command_ChangeViewMode_exec(object sender, ExecutedRoutedEventArgs e)
        {
            object param = CommandTool.GetParameter(e);
            if (param is ViewMode)
            {
                switch ((ViewMode)param)
                {
                    default:
                    case ViewMode.Normal:
                        IsPresentationMode = false;
                        break;
                    case ViewMode.Presentation:
                        IsPresentationMode = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Always enabled. It reports the current mode as the command value and checks only the
        /// source whose ViewMode parameter matches it; in presentation mode a Normal button is
        /// shown unchecked.
        /// </summary>
        void command_ChangeViewMode_can(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            CommandTool.SetValue(e, IsPresentationMode?ViewMode.Presentation:ViewMode.Normal);

            object param = CommandTool.GetParameter(e);
            if (param is ViewMode)
            {
                CommandTool.SetIsChecked(e, ((ViewMode)param == (IsPresentationMode?ViewMode.Presentation:ViewMode.Normal)));
            }
        }

        /// <summary>
        /// Wraps the viewer's presentation flag and the ribbon state: turning it on maximizes the
        /// window and minimizes the ribbon; turning it off restores the ribbon but leaves the
        /// window maximized.
        /// </summary>
        public bool IsPresentationMode
        {
            get { return docViewer.IsPresentationMode; }
            set
            {
                docViewer.IsPresentationMode = value;
                if (value == true)
                {
                    this.WindowState = System.Windows.WindowState.Maximized;
                }
                ribbonControl.IsMinimized = value;
            }
        }

        private bool _fullScreen;
        public bool FullScreen
        {
            get { return _fullScreen; }
            set
            {
                if (_fullScreen == value) return;
                _fullScreen = value;
            }
        }
        #endregion




        #endregion


        /// <summary>
        /// Example: a document saved as Plan.nmind gives "Plan - " followed by the program caption;
        /// an unsaved or missing document shows the caption alone.
        /// </summary>
        void UpdateTitle()
        {
            if (Document != null && !String.IsNullOrEmpty(Document.Filename))
            {
                this.Title = String.Format("{0} - {1}", Path.GetFileNameWithoutExtension(Document.Filename), App.ProgramCaption);
            }
            else
            {
                this.Title = App.ProgramCaption;
            }
        }
        /// <summary>
        /// The shape style editor replaces the viewer in the same space, and its ribbon tab is
        /// shown and selected. UpdateLayout runs before Focus so the newly visible editor can take
        /// focus, and the requery refreshes command states for the new focus.
        /// </summary>
        private void ShowShapeStyleEditor()
        {
            this.docViewer.Visibility = Visibility.Collapsed;
            shapeStyleEditor.Visibility = Visibility.Visible;
            ribbonTabShapeStyle.Visibility = Visibility.Visible;
            ribbonControl.SelectedItem = ribbonTabShapeStyle;
            this.UpdateLayout();
            shapeStyleEditor.Focus();
            CommandManager.InvalidateRequerySuggested();
        }
        /// <summary>
        /// Reverses ShowShapeStyleEditor. It goes back to the tab chosen before the editor's tab if
        /// that tab is still visible, otherwise Home, and gives focus to the map view.
        /// </summary>
        private void CloseShapeStyleEditor()
        {
            shapeStyleEditor.Visibility = Visibility.Collapsed;
            this.docViewer.Visibility = Visibility.Visible;
            ribbonTabShapeStyle.Visibility = Visibility.Collapsed;
            ribbonControl.SelectedItem = _previousSelectedTab != null && _previousSelectedTab.Visibility == Visibility.Visible ? _previousSelectedTab : ribbonTabHome;
            this.UpdateLayout();
            this.docViewer.Focus();
            this.docViewer.FocusView();
            CommandManager.InvalidateRequerySuggested();
        }
        /// <summary>
        /// Same steps as CloseShapeStyleEditor, for the map style editor and its ribbon tab.
        /// </summary>
        private void CloseMapStyleEditor()
        {
            mapStyleEditor.Visibility = Visibility.Collapsed;
            this.docViewer.Visibility = Visibility.Visible;
            ribbonTabMapStyle.Visibility = Visibility.Collapsed;
            ribbonControl.SelectedItem = _previousSelectedTab != null && _previousSelectedTab.Visibility == Visibility.Visible ? _previousSelectedTab : ribbonTabHome;
            this.UpdateLayout();
            this.docViewer.Focus();
            this.docViewer.FocusView();
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Mirrors ShowShapeStyleEditor for map styles; the style to edit is set by
        /// command_EditMapStyles_execute before this runs.
        /// </summary>
        private void ShowMapStyleEditor()
        {
            this.docViewer.Visibility = Visibility.Collapsed;
            mapStyleEditor.Visibility = Visibility.Visible;
            ribbonTabMapStyle.Visibility = Visibility.Visible;
            ribbonControl.SelectedItem = ribbonTabMapStyle;
            this.UpdateLayout();
            mapStyleEditor.Focus();
            CommandManager.InvalidateRequerySuggested();
        }
        #endregion

        private void command_SetupOutlineNumbering_execute(object sender, ExecutedRoutedEventArgs e)
        {
            // The editor's own levels (its parameter) are set by the map viewer; only a call
            // without them opens the editor.
            if (CommandTool.GetParameter(e) == null)
                ShowChildNumberingFormatPanel();
        }

   

        

        /// <summary>
        /// One filter shared by all windows, holding the viewer of each open window; created in the
        /// static constructor.
        /// </summary>
        static CombinedFilter _allDocumentsCombinedFilter;
        /// <summary>
        /// Re-registers the current-document, current-map and selected-branches search scopes only
        /// when a different window becomes active. The branch filter is a snapshot of the selection
        /// at activation, so branches selected later join it only after another activation switch.
        /// </summary>
        void DocumentWindow_Activated(object sender, EventArgs e)
        {
            if (ActiveWindow != this)
            {
                if (!App.IsExpressVersion)
                    FindManager.Register(MsgStr.CurrentDocument, docViewer.Document);

                FindManager.Register(MsgStr.CurrentMap, docViewer.SelectedMap);

                CombinedFilter selectedBranch = new CombinedFilter();
                if (docViewer.SelectedBranches != null)
                    foreach (NMMapBranch nmb in docViewer.SelectedBranches)
                        selectedBranch.Register(nmb);
                FindManager.Register(MsgStr.SelectedBranches, selectedBranch);
                _lastActiveWindow = this;
            }

            // The first activation of any window closes the splash screen, initializes the data
            // provider and the threaded image loader, and then, once the application is idle, asks
            // whether to show the tutorials.
            if (firstWindow)
            {
                firstWindow = false;
                AppMain.CloseSplashScreen();
                DataProvider.Initialize();
                MineTro.ImageLibrary.ThreadedImageLoader.Initialize(App.EnablePlatinumFeatures);
                //Process showing the Welcome Tutorial Window
                Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new SimpleAction(delegate
                {
                    if (MineTro.GUI.Tutor.TutorialMessageBox.QueryUserShowTutorials())
                        ShowTutorWindow();
                }));
            }
        }

        #region zoom, navigator, find and styles
        /// <summary>
        /// The single navigator window, or null when none is open; navWindow_Closed clears it.
        /// </summary>
        MineTro.Controls.NavigatorWindow navWindow;

        /// <summary>
        /// The zoom popup is enabled only while a map is selected, which the execute handler relies
        /// on to read ZoomAmount.
        /// </summary>
        private void command_ZoomPopup(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = docViewer.SelectedMap != null;
        }

        /// <summary>
        /// The dialog starts from the current zoom; on OK its action is executed against the
        /// element focused in this window, so it reaches the focused view.
        /// </summary>
        private void command_ZoomPopup(object sender, ExecutedRoutedEventArgs e)
        {
            MineTro.Controls.ZoomWindow zoomWindow = new MineTro.Controls.ZoomWindow();
            zoomWindow.ZoomText = docViewer.SelectedMap.ZoomAmount;
            if (zoomWindow.ShowDialog() == true)
            {
                SimpleCommandSource action = zoomWindow.GetAction();
                if (action != null)
                {
                    action.CommandTarget = FocusManager.GetFocusedElement(this);
                    CommandTool.Execute(action);
                }
            }
        }

        private void command_Navigator(object sender, ExecutedRoutedEventArgs e)
        {
            ShowNavigator();
        }

        /// <summary>
        /// Creates a navigator only when none is open; a second request while one is open does
        /// nothing. Binding to the viewer's SelectedView makes the navigator follow view changes,
        /// and the forwarded bindings let commands typed in it act on this window.
        /// </summary>
        private void ShowNavigator()
        {
            if (navWindow == null)
            {
                navWindow = new MineTro.Controls.NavigatorWindow();
                navWindow.Owner = this;
                navWindow.SetBinding(MineTro.Controls.NavigatorWindow.ViewProperty, new Binding("SelectedView") { Source = docViewer });
                SetupPropertyWindowCommmandBindings(navWindow);
                navWindow.Closed += new EventHandler(navWindow_Closed);
                navWindow.Show();
                navWindow.Activate();
            }
        }

        /// <summary>
        /// Unhooks and clears the field so the next Navigator command creates a fresh window.
        /// </summary>
        private void navWindow_Closed(object sender, EventArgs e)
        {
            navWindow.Closed -= new EventHandler(navWindow_Closed);
            navWindow = null;
        }

        private void command_Replace_execute(object sender, ExecutedRoutedEventArgs e)
        {
            FindManager.ShowFindWindow(true);
        }

        private void command_Find_execute(object sender, ExecutedRoutedEventArgs e)
        {
            FindManager.ShowFindWindow(false);
        }

        /// <summary>
        /// A string parameter is parsed as a StyleType name (Enum.Parse throws on an unknown name);
        /// a StyleType is used as is; anything else gives the enum's default value.
        /// </summary>
        private void command_BrowseStyles_execute(object sender, ExecutedRoutedEventArgs e)
        {
            StyleType type = default(StyleType);
            object param = CommandTool.GetParameter(e);
            if (param is string)
                type = (StyleType)Enum.Parse(typeof(StyleType), param as string);
            else if (param is StyleType)
                type = (StyleType)param;
            ShowBrowseStyleWindow(type);
        }

        /// <summary>
        /// Opens a modeless style browser owned by this window, with commands forwarded to this
        /// window's focused element.
        /// </summary>
        private void ShowBrowseStyleWindow(StyleType type)
        {
            StyleBrowser browser = new StyleBrowser();
            browser.StyleType = type;
            browser.Owner = this;
            SetupPropertyWindowCommmandBindings(browser);
            browser.Show();
        }

        /// <summary>
        /// The parameter becomes the style to edit; a parameter that is not a Style sets NMStyle to
        /// null.
        /// </summary>
        private void command_EditMapStyles_execute(object sender, ExecutedRoutedEventArgs e)
        {
            object param = CommandTool.GetParameter(e);
            mapStyleEditor.NMStyle = param as MineTro.Data.Styles.Style;
            ShowMapStyleEditor();
        }

        private void command_EditShapeStyles_execute(object sender, ExecutedRoutedEventArgs e)
        {
            ShowShapeStyleEditor();
        }
        #endregion

        /// <summary>
        /// Edits layout settings for the selected map, or for all selected maps when none is
        /// singled out. The dialog is seeded from the first map, and on OK the four values are
        /// written to every map in the list; with no maps nothing is shown.
        /// </summary>
        private void ConfigureLayout()
        {
            NMMap MapToConfigure = docViewer.SelectedMap;
            List<NMMap> maps = new List<NMMap>();

            if (MapToConfigure != null)
                maps.Add(MapToConfigure);
            else
                maps.AddRange(docViewer.SelectedMaps);
            if (maps.Count > 0)
            {
                MineTro.Panels.LayoutSettings Settings = new MineTro.Panels.LayoutSettings();
                Settings.FirstLevelSpacing = maps[0].FirstLevelSpacing;
                Settings.InterChildSpacing = maps[0].InterChildSpacing;
                Settings.RepelDistance = maps[0].RepelDistance;
                Settings.LayoutMode = maps[0].LayoutAssistanceMode;

                if (Settings.ShowDialog() == true)
                {
                    foreach (NMMap map in maps)
                    {
                        map.FirstLevelSpacing = Settings.FirstLevelSpacing;
                        map.InterChildSpacing = Settings.InterChildSpacing;
                        map.RepelDistance = Settings.RepelDistance;
                        map.LayoutAssistanceMode = Settings.LayoutMode;
                    }
                }
            }
        }

        /// <summary>
        /// Double-clicking a graphic selects the first drawing tools tab, if the context group has
        /// one.
        /// </summary>
        void graphicDoubleClicked(object sender, GenericEventArgs<NMGraphic> e)
        {
            if (contextGroupDrawingTools.LinkedTabs.Count > 0)
                ribbonControl.SelectedItem = contextGroupDrawingTools.LinkedTabs[0];


        }

        /// <summary>
        /// A missing parameter means the whole document. A map of this document closes the document
        /// when it is the last map, otherwise only that map after CanCloseMap. Other parameters, a
        /// map of another document, or no document leave the event unhandled so the command can
        /// route on.
        /// </summary>
        private void command_Close_execute(object sender, ExecutedRoutedEventArgs e)
        {
            if (Document == null) return;

            object param = CommandTool.GetParameter(e);
            if (param == null)
                param = Document;

            if (param == Document)
            {
                if (CanCloseDocument())
                    Document = null;
            }
            else if (param is NMMap)
            {
                NMMap map = (NMMap)param;
                if (map.Document != Document)
                    return;
                if (Document.Maps.Count == 1)
                {
                    if (CanCloseDocument())
                        Document = null;
                }
                else
                {
                    if (CanCloseMap(map))
                        map.Document.Maps.Remove(map);
                }
            }
            else return;


            e.Handled = true;
        }

        /// <summary>
        /// A string parameter is opened directly as a path; otherwise an open-file dialog asks for
        /// one.
        /// </summary>
        private void command_Open_execute(object sender, ExecutedRoutedEventArgs e)
        {
            object param = CommandTool.GetParameter(e);
            if (param is string)
                OpenFile((string)param);
            else
                OpenFile();
            e.Handled = true;
        }

        /// <summary>
        /// Create a new document.
        /// If the given command-parameter is "formTemplate" a document-template will be opened
        /// If the given command-parameter is of type NMMapsDoc the map will be added to this document
        /// otherwise a complete new document will be created
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void command_New_execute(object sender, ExecutedRoutedEventArgs e)
        {
            object param = CommandTool.GetParameter(e);
            // The "fromTemplate" parameter is compared case-insensitively and opens the template
            // picker, which creates a new document.
            if (param is string && "fromTemplate".Equals(param as string, StringComparison.OrdinalIgnoreCase))
            {
                NewMapFromTemplate(true);
            }
            else
                if (param is NMMapsDoc)
                {
                    NewMap((NMMapsDoc)param);
                }
                else
                {
                    NewDocument();
                }
            e.Handled = true;
        }

        /// <summary>
        /// Marked handled even when Save does nothing because there is no document.
        /// </summary>
        private void command_Save_execute(object sender, ExecutedRoutedEventArgs e)
        {
            Save();
            e.Handled = true;
        }

        private void command_SaveAs_execute(object sender, ExecutedRoutedEventArgs e)
        {
            // A string parameter is the target extension (for example "pdf" or "screenplay"); any
            // other parameter gives null, which SaveAs turns into the native extension.
            SaveAs(CommandTool.GetParameter(e) as string);
            e.Handled = true;
        }

        /// <summary>
        /// Like command_New_execute but adds a map: "fromTemplate" picks a template map, an NMMap
        /// parameter is added as is, and anything else adds a default map.
        /// </summary>
        private void command_NewMap_execute(object sender, ExecutedRoutedEventArgs e)
        {
            object param = CommandTool.GetParameter(e);
            if (param is string && "fromTemplate".Equals(param as string, StringComparison.OrdinalIgnoreCase))
            {
                NewMapFromTemplate(false);
            }
            else
                if (param is NMMap)
                {
                    NewMap(param as NMMap);
                }
                else
                {
                    NewMap();
                }
            e.Handled = true;
        }


        /// <summary>
        /// Builds a map from the first selected branch; the can-execute handler allows this only
        /// when exactly one branch is selected. With pro features the map joins this document,
        /// otherwise it becomes a new document, in a new window if this one already has a document.
        /// </summary>
        private void command_NewMapFromBranch(object sender, ExecutedRoutedEventArgs e)
        {
            NMMapBranch branch = new List<NMMapBranch>(docViewer.SelectedBranches)[0];
            if (App.EnableProFeatures)
                NewMap(branch.MapFromBranch());
            else
                NewDocument(branch.MapFromBranch());
        }

        /// <summary>
        /// Needs a selected view and exactly one selected branch.
        /// </summary>
        private void command_NewMapFromBranch(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = docViewer.SelectedView != null && docViewer.SelectedBranches.Count == 1;
        }
        /// <summary>
        /// The chosen template is cloned so edits do not touch the template itself, and the clone's
        /// undo history is cleared so the new map's history starts empty.
        /// </summary>
        private void NewMapFromTemplate(bool createDocument)
        {
            NewDocumentWindow templateSelection = new NewDocumentWindow();

            if (templateSelection.ShowDialog() == true)
            {
                NMMap template = templateSelection.SelectedTemplate.Clone();
                if (template.UndoManager != null)
                    template.UndoManager.Clear();

                if (createDocument)
                    NewDocument(template);
                else
                    NewMap(template);
            }

        }


        /// <summary>
        /// A temporary WinForms button serves as the parent control that Help.ShowHelp requires;
        /// the manual path is relative to the current directory.
        /// </summary>
        private void command_Help_execute(object sender, ExecutedRoutedEventArgs e)
        {
            System.Windows.Forms.Control control = new System.Windows.Forms.Button();
            System.Windows.Forms.Help.ShowHelp(control, "../MineTro4Manual.chm");
            e.Handled = true;
        }

        private void command_About_execute(object sender, ExecutedRoutedEventArgs e)
        {
            MineTro.GUI.Dialogs.AboutBox ab = new MineTro.GUI.Dialogs.AboutBox();
            ab.ShowDialog();
            e.Handled = true;
        }

        private void command_Website_execute(object sender, ExecutedRoutedEventArgs e)
        {
            MineTro.Utils.Shell.OpenWebBrowser("http://www.vendor.example");
            e.Handled = true;
        }

        /// <summary>
        /// Only a string parameter is opened in the browser; other parameters leave the event
        /// unhandled.
        /// </summary>
        private void command_NavigateTo_execute(object sender, ExecutedRoutedEventArgs e)
        {
            object param = CommandTool.GetParameter(e);
            if (param is string)
            {
                MineTro.Utils.Shell.OpenWebBrowser(param as string);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Preferences open only for a parameterless call; calls with a parameter stay unhandled
        /// for other bindings on the route.
        /// </summary>
        private void command_Properties_execute(object sender, ExecutedRoutedEventArgs e)
        {
            if (CommandTool.GetParameter(e) == null)
            {
                MineTro.Panels.Preferences preferences = new Preferences();
                preferences.ShowDialog();
                e.Handled = true;
            }
        }

        void showFormatBackground(object sender, EventArgs e)
        {
            ShowFormatBackgroundDialog();
        }

        private void command_formatBackground_execute(object sender, ExecutedRoutedEventArgs e)
        {
            ShowFormatBackgroundDialog();
        }

        private void command_FormatShape_execute(object sender, ExecutedRoutedEventArgs e)
        {
            ShowFormatShapeDialog();
        }

        private void command_EditBranchNotes_execute(object sender, ExecutedRoutedEventArgs e)
        {
            ShowBranchNotesTab();
        }

        private void command_EditScreenScript_execute(object sender, ExecutedRoutedEventArgs e)
        {
            ShowScreenScriptTab();
        }

        private void command_ActivateGraphicsLibrary_execute(object sender, ExecutedRoutedEventArgs e)
        {
            ShowGraphicsLibraryTab();
        }

        private void command_ActivateAdornmentsLibrary_execute(object sender, ExecutedRoutedEventArgs e)
        {
            ShowAdornmentsLibraryTab();
        }

        /// <summary>
        /// Shares the single tool window kept by ShowFormatDialog.
        /// </summary>
        private void ShowFormatBackgroundDialog()
        {
            ShowFormatDialog(new MineTro.Panels.BackgroundFormat(), this, MsgStr.FormatBackground);
        }

        #region Document
        /// <summary>
        /// Null while docViewer is not yet created, which is the case inside InitializeComponent.
        /// Setting it also refreshes the title, so all document changes in this window go through
        /// this setter.
        /// </summary>
        public NMMapsDoc Document
        {
            get
            {
                if (docViewer == null)
                    return null;

                return docViewer.Document;
            }
            set
            {
                docViewer.Document = value;
                UpdateTitle();
            }
        }


        #endregion


        #region overrides
        protected override void OnClosed(EventArgs e)
        {
            // The panel still open keeps its width too.
            if (_lastOpenTabIndex != -1 && _lastOpenTabIndex < _panelWidths.Length && columnPanels.Width.Value > MinimumPanelWidth)
                _panelWidths[_lastOpenTabIndex] = columnPanels.Width.Value;
            // Example: with panel 1 open at 320 pixels, entry 1 becomes 320 and index 1 is saved,
            // so the next window reopens that panel at that width; with no panel open, -1 is saved
            // and Loaded opens none.
            EditorSettings.Shared.LastOpenTabIndex = _lastOpenTabIndex;
            EditorSettings.Shared.PanelWidths = _panelWidths;
            EditorSettings.Shared.MainWindowMaximized = WindowState == WindowState.Maximized;
            EditorSettings.Shared.Save();
            base.OnClosed(e);
        }

        /// <summary>
        /// Cancels closing when the user cancels the save prompt or a requested save leaves the
        /// document dirty.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            e.Cancel = !CanCloseDocument();
        }
        #endregion

        #region UndoManagerGroup Functions
        /// <summary>
        /// Find the UndoManagerGroups stack for the given dependency object
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        static Stack<UndoManagerGroup> GetUndoManagerGroups(DependencyObject obj)
        {
            return (Stack<UndoManagerGroup>)obj.GetValue(DocumentWindow.UndoManagerGroupsProperty);
        }
        /// <summary>
        /// Set the UndoManagerGroups stack for the given dependency object
        /// </summary>
        static void SetUndoManagerGroups(DependencyObject obj, Stack<UndoManagerGroup> value)
        {
            obj.SetValue(DocumentWindow.UndoManagerGroupsProperty, value);
        }

        /// <summary>
        /// The handler is attached to this window, so sender is the window and one stack serves all
        /// its popups. Each opened popup pushes a new undo group, so changes made through open
        /// popups become one undo step; closing pops and ends the most recent group. When the last
        /// one closes, focus is sent back to the focus target.
        /// </summary>
        void dcPopupPopping(object sender, RoutedEventArgs e)
        {
            // The close path does not need the manager: it pops whatever groups were pushed, even
            // if the document has changed or gone since.
            UndoManager manager = Document == null ? null : Document.UndoManager;
            if (e.RoutedEvent == ButtonDropDown.PopupOpenedEvent)
            {
                if (manager != null)
                {
                    // if popup is opened, get or create stack of UndoManagerGroup and push a new group on it
                    // this mechanism has to be done because several PopUps can be opened parallel for example if
                    // some are pinned
                    Stack<UndoManagerGroup> stack = GetUndoManagerGroups(sender as DependencyObject);
                    if (stack == null)
                    {
                        stack = new Stack<UndoManagerGroup>();
                        SetUndoManagerGroups(sender as DependencyObject, stack);
                    }
                    stack.Push(manager.BeginGroup());
                }
            }
            else if (e.RoutedEvent == ButtonDropDown.PopupClosedEvent)
            {
                Stack<UndoManagerGroup> stack = GetUndoManagerGroups(sender as DependencyObject);
                if (stack != null)
                {
                    // if popup is closed, pop the most recently pushed group from the stack and close it.
                    // if the stack is empty remove it from the dependency object
                    UndoManagerGroup group = stack.Pop();
                    group.Dispose();
                    if (stack.Count == 0)
                    {
                        SetUndoManagerGroups(sender as DependencyObject, null);
                        CommandTool.Execute(Commands.FocusTarget);
                    }
                }
            }
        }
        #endregion

        #region file commands



        /// <summary>
        /// Description and pattern alternate, separated by '|'. The template pair appears only with
        /// pro features, so its position after the autosave pair shifts the "All files" entry.
        /// </summary>
        private static string OpenFileFilter
        {
            get
            {
                return string.Format("{0}|*.nmind|{1}|*.nmbak|{2}|*.nmautosave{3}|{4}|*.*",
                    MsgStr.fileNMIND, MsgStr.fileNMBAK, MsgStr.fileAUTOSAVE, App.EnableProFeatures ? "|" + MsgStr.fileNMTEMPLATE + "|*.nmtemplate" :"",
                    MsgStr.fileALL);
            }
        }
        /// <summary>
        /// Pairs are native, template (pro only), RTF, PNG, JPEG and PDF: six pairs with pro
        /// features, five without. SaveAs and HasValidExtension both split this string, so pattern
        /// positions must stay at odd indexes.
        /// </summary>
        private static string SaveFileFilter
        {
            get
            {
                return string.Format("{0}|*.nmind{1}|{2}|*.rtf|{3}|*.png|{4}|*.jpeg|{5}|*.pdf"
                    , MsgStr.fileNMIND, App.EnableProFeatures ? "|" + MsgStr.fileNMTEMPLATE + "|*.nmtemplate" :"",
                     MsgStr.fileRTF, MsgStr.filePNG, MsgStr.fileJPEG, MsgStr.filePDF);
            }
        }





        /// <summary>
        /// A document without a name, or whose name does not end in .nmind (for example one
        /// imported from another format), goes through the Save As dialog; the extension check
        /// ignores case.
        /// </summary>
        public void Save()
        {
            if (Document == null) return;
            if (String.IsNullOrEmpty(Document.Filename) || Path.GetExtension(Document.Filename).ToLower() != ".nmind")
                SaveAs();
            else
                Save(Document.Filename);
        }

        public void SaveAs()
        {
            SaveAs("nmind");
        }
        /// <summary>
        /// Normalizes the extension: ".PDF" becomes "pdf", and null or empty becomes "nmind".
        /// </summary>
        public void SaveAs(string extension)
        {
            const string defaultExtension = "nmind";

            if (!string.IsNullOrEmpty(extension))
            {
                extension = extension.ToLower();
                if (extension[0] == '.')
                    extension = extension.Substring(1);
            }
            else
            {
                extension = defaultExtension;
            }
            // Nothing is saved for an empty document, and an unlicensed copy only shows the
            // demo-mode warning.
            if (Document == null || Document.Maps.Count == 0) return;
            if (!LicenseUtil.IsLicensed)
            {
                App.ShowDemoModeWarning();
                return;
            }
            // "screenplay" skips the file dialog and hands the selected map to the screen script
            // exporter, then reactivates this window; without a selected map nothing happens.
            if (string.Equals(extension, "screenplay"))
            {
                if (docViewer != null && docViewer.SelectedMap != null)
                {
                    MineTro.GUI.ImportExports.ScreenScriptExports sse = new MineTro.GUI.ImportExports.ScreenScriptExports();
                    sse.Save(docViewer.SelectedMap);
                    this.Activate();
                }
                return;
            }
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter = SaveFileFilter;
            // An unsaved document gets its default name from the first map's name, with runs of
            // white space collapsed and characters invalid in file names removed.
            string defFilename = Document.Filename;
            if (string.IsNullOrEmpty(defFilename))
            {
                defFilename = Document.Maps[0].UserName;
                defFilename = MineTro.Utils.IO.Path.RemoveMultipleWhiteSpaces(defFilename);
                defFilename = MineTro.Utils.IO.Path.RemoveInvalidFilenameCharacters(defFilename);
            }
            // Example: "Plan.nmind" becomes "Plan" (the extension is removed, then the trailing
            // dot), so the dialog does not show the extension twice.
            if (defFilename != null && defFilename.EndsWith(defaultExtension))
            {
                defFilename = defFilename.Remove(defFilename.Length - defaultExtension.Length, defaultExtension.Length);
                defFilename = defFilename.TrimEnd('.');
            }
            // Finds the filter whose pattern contains the extension, at odd split indexes; the
            // last match wins, and no match keeps the first filter. Example with pro features:
            // "pdf" matches "*.pdf" at index 11, so index is 5 and FilterIndex 6.
            int index = 0;
            string[] split = SaveFileFilter.Split(new char[] { '|' });
            if (!string.IsNullOrEmpty(extension))
            {
                for (int i = 1; i < split.Length; i += 2)
                {
                    if (split[i].Contains(extension))
                    {
                        index = (i / 2);
                    }
                }
            }
            sfd.FileName = defFilename;
            // FilterIndex counts from 1, hence the added 1.
            sfd.FilterIndex = 1 + index;
            // Templates are saved in the custom template folder, which is created first if needed;
            // other types start from the folder of the last dialog use.
            switch (extension)
            {
                case "nmtemplate":
                    if (!System.IO.Directory.Exists(DataProvider.CustomTemplateDirectory))
                        System.IO.Directory.CreateDirectory(DataProvider.CustomTemplateDirectory);

                    sfd.InitialDirectory = DataProvider.CustomTemplateDirectory;
                    break;

                default:
                  sfd.RestoreDirectory = true;
                    break;
            }
            
            
            sfd.AddExtension = true;
            // The dialog's own overwrite prompt is off because the extension may still be appended
            // below; the check runs afterwards on the final name.
            sfd.OverwritePrompt = false;
            if (sfd.ShowDialog() == true)
            {
                string file = sfd.FileName;
                if (!HasValidExtension(file))
                {
                    // The chosen filter's pattern gives the extension. Example: FilterIndex 3 with
                    // pro features reads split[5], "*.rtf", giving "rtf" and the name "Plan.rtf".
                    extension = split[sfd.FilterIndex * 2 - 1].Replace("*.", "");

                    file = file + "." + extension;
                }
                if (File.Exists(file))
                {
                    // Any answer other than Yes, including No, abandons the save.
                    if(MessageBox.Show(string.Format(MsgStr.OverwriteFilePrompt, file), null, MessageBoxButton.YesNoCancel, MessageBoxImage.Question) != MessageBoxResult.Yes)
                        return;

                }
                Save(file);
                UpdateTitle();
            }
        }

        /// <summary>
        /// Compares "*" plus the lower-cased extension with each pattern in SaveFileFilter.
        /// Example: "Plan.PNG" gives "*.png" and passes; a name without extension gives "*" and
        /// fails.
        /// </summary>
        private bool HasValidExtension(string file)
        {
            string extension = Path.GetExtension(file);
            string[] split = SaveFileFilter.Split(new char[] { '|' });
            for (int i = 1; i < split.Length; i += 2)
            {
                if (split[i] == "*" + extension.ToLower())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Only dirty documents are saved, and an unlicensed copy only logs the demo-mode status. A
        /// document never saved opens the Save As dialog. If its file is missing on disk, the
        /// document is written under its own name; otherwise it goes to a sibling .nmautosave file
        /// and the main file is left as it was.
        /// </summary>
        public void AutoSave()
        {
            if (Document == null || !Document.IsDirty) return;
            if (!LicenseUtil.IsLicensed)
            {
                App.LogDemoModeWarningAsStatus();
                return;
            }
            if (String.IsNullOrEmpty(Document.Filename))
                SaveAs();
            else
                if (!File.Exists(Document.Filename))
                    Document.Save(Document.Filename, false);
                else
                    Document.Save(Path.ChangeExtension(Document.Filename, ".nmautosave"), false);

        }


        /// <summary>
        /// Creates the default document, in this window if it is empty, otherwise in a new window.
        /// </summary>
        public void NewDocument()
        {
            NewDocument(null);
        }

        /// <summary>
        /// An empty window takes the new document here: the given map in a fresh document, or the
        /// default document with its first map selected. Otherwise a new window is built, which
        /// then takes this branch itself.
        /// </summary>
        public void NewDocument(NMMap map)
        {

            if (Document == null)
            {
                if (map != null)
                {
                    Document = new NMMapsDoc();
                    docViewer.Document.Maps.Add(map);
                    docViewer.SelectedMap = map;
                }
                else
                {
                    Document = NMMapsDoc.CreateDefaultDocument();
                    docViewer.SelectedMap = Document.Maps[0];
                }
            }
            else
            {
                DocumentWindow window = new DocumentWindow();
                window.NewDocument(map);
               // The widths array is copied rather than shared, so each window tracks its own
               // panels; the values are set before Show, so the new window's Loaded reopens the
               // same panel at the same width.
               window._panelWidths = new double[_panelWidths.Length]; 
                _panelWidths.CopyTo(window._panelWidths, 0);
                window._lastOpenTabIndex = _lastOpenTabIndex;
                window.Show();
            }
        }

        /// <summary>
        /// Adds the given map, or a default map when null, to the current document, creating an
        /// empty document first if there is none, and selects it. Dispatcher.Invoke blocks until
        /// StartEditing has run at idle priority, so editing has begun when this returns.
        /// </summary>
        private void NewMap(NMMap map)
        {
            if (Document != null)
            {
                if (map != null)
                {
                    docViewer.Document.Maps.Add(map);
                    docViewer.SelectedMap = map;
                }
                else
                {
                    docViewer.SelectedMap = Document.AddDefaultMap();
                }
            }
            else
            {
                Document = new NMMapsDoc();
                if (map != null)
                {
                    docViewer.Document.Maps.Add(map);
                    docViewer.SelectedMap = map;
                }
                else
                {
                    docViewer.SelectedMap = Document.AddDefaultMap();
                }
            }
            Dispatcher.Invoke(DispatcherPriority.ApplicationIdle, new ThreadStart(docViewer.StartEditing));
        }
        /// <summary>
        /// Adds a default map only when the given document is the one shown here; other documents
        /// are ignored.
        /// </summary>
        private void NewMap(NMMapsDoc doc)
        {
            if (doc != Document) return;
            docViewer.SelectedMap = Document.AddDefaultMap();
        }
        public void NewMap()
        {
            NewMap((NMMap)null);
        }
        /// <summary>
        /// The filter offers native, backup and autosave files, templates with pro features, and
        /// all files; the chosen path goes to OpenFile(string).
        /// </summary>
        public void OpenFile()
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.RestoreDirectory = true;
            ofd.Filter = OpenFileFilter;
            if (ofd.ShowDialog() == true)
                OpenFile(ofd.FileName);
        }

        public bool CanCloseDocument()
        {
            if (Document == null || !Document.IsDirty)
                return true;


            // Closing the box without an answer counts as cancel. OK and Yes both save before
            // closing, and a save that did not happen (cancelled, demo mode) keeps it open.
            switch (MessageBox.Show(MsgStr.DocumentCloseSaveChanges, MsgStr.Confirmation, MessageBoxButton.YesNoCancel))
            {
                case MessageBoxResult.Cancel:
                case MessageBoxResult.None:
                default:
                    return false;

                case MessageBoxResult.OK:
                case MessageBoxResult.Yes:
                    Save();
                    // Yes saves first; if the save was cancelled or did not run, the document is
                    // still dirty and closing is refused.
                    return Document == null || !Document.IsDirty;

                case MessageBoxResult.No:
                    break;
            }

            return true;
        }
        /// <summary>
        /// Null can always close. A map of another document is refused, and so is the last map,
        /// which command_Close_execute handles by closing the document. A default map closes
        /// without asking; any other map needs an OK.
        /// </summary>
        public bool CanCloseMap(NMMap map)
        {
            if (map == null) return true;
            if (map.Document != Document) return false;

            if (map.Document.Maps.Count == 1)
                return false;

            if (map.IsDefault)
                return true;

            return MessageBox.Show(MsgStr.DeleteSelectedMap, MsgStr.Confirmation, MessageBoxButton.OKCancel) == MessageBoxResult.OK;
        }

        /// <summary>
        /// Chooses the action by extension. RTF, PNG, JPEG and PDF are exports that return early,
        /// without a recent-files entry or backup. Native and template files take the document save
        /// below, and any other extension is turned into a native name first.
        /// </summary>
        public void Save(string file)
        {

            if (String.IsNullOrEmpty(file)) return;
            if (Document == null) return;


            try
            {
                string ext = Path.GetExtension(file).ToLower();
                // A name without extension gives "" here, which becomes "."; the default case
                // below then makes "Plan" into "Plan.nmind".
                if (!ext.StartsWith("."))
                    ext = "." + ext;
                switch (ext)
                {
                    case ".rtf":
                        using (RtfExportDialog rtfDialog = new RtfExportDialog())
                        {
                            if (rtfDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                                File.WriteAllText(file, RtfExports.ToRtf(Document, rtfDialog.TX_INCL));
                        }
                        return;
                    case ".png":
                        // PNG and JPEG render the selected map, or the first map when none is
                        // selected.
                        using (System.Drawing.Image image = Map2Image.ToBitmap(docViewer.SelectedMap ?? Document.Maps[0]))
                        {
                            image.Save(file, System.Drawing.Imaging.ImageFormat.Png);
                        }
                        return;
                    case ".jpeg":
                        using (System.Drawing.Image image = Map2Image.ToBitmap(docViewer.SelectedMap ?? Document.Maps[0]))
                        {
                            using (JpgExportDialog jpgDialog = new JpgExportDialog())
                            {
                                if (jpgDialog.ShowImage(image) == System.Windows.Forms.DialogResult.OK)
                                    PowerGui.Utils.ImageUtil.SaveJpeg(file, image, ImportExportSettings.Shared.JpgExportQuality);
                            }
                        }
                        return;
                    case ".pdf":
                        using (PdfExportDialog pdfDialog = new PdfExportDialog(Document))
                        {
                            if (pdfDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                            {
                                // The wait cursor is restored in finally even if the PDF export
                                // throws; the outer catch then reports the error.
                                Cursor = Cursors.Wait;
                                try
                                {
                                    PdfExport.ExportToFile(pdfDialog.MapsToExport, file, pdfDialog.ExportMapBackground, PdfExport.PdfDocumentMetadata.FromMineTroDocumentMetadata(Document));
                                }
                                finally
                                {
                                    Cursor = Cursors.Arrow;
                                }
                            }
                        }
                        return;
                    case ".xps":
                        Logger.Shared.Log(LogSeverity.Error, "Unsupported SaveFile extension", Path.GetExtension(file).ToLower());
                        return;
                    // A template takes the native save below and then joins the template list
                    // (once it is written). It is kept out of the recent files.
                    case ".nmtemplate":
                        break;
                    case ".nmind":

                        break;
                    // Example: "Plan.txt" becomes "Plan.txt.nmind", because the old extension is
                    // kept inside the new one.
                    default:
                        file = System.IO.Path.ChangeExtension(file, ext.TrimEnd('.') + ".nmind");
                        break;
                }
                if (ext != ".nmtemplate")
                    DataProvider.RecentFiles.Add(file);

                // With backups on, an existing file is first copied to a .nmbak beside it,
                // replacing any older backup.
                if (Data.NMPreferences.Instance.SaveBackup)
                    if (System.IO.File.Exists(file))
                    {
                        string backupFile = System.IO.Path.ChangeExtension(file, ".nmbak");
                        System.IO.File.Copy(file, backupFile, true);
                    }
                Document.Save(file, true);
                if (ext == ".nmtemplate")
                    MineTro.GUI.DataProvider.AddTemplate(file);
            }
            catch (Exception e)
            {
                Logger.Shared.Log(LogSeverity.Error, "Writing Error", Path.GetExtension(file).ToLower(), e);
                MessageBox.Show(e.Message, MsgStr.Problem, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public void OpenFile(string file)
        {
            OpenFile(file, null);
        }

        /// <summary>The branch named by select is selected once the import has delivered the document.</summary>
        public void OpenFile(string file, string select)
        {
            if (String.IsNullOrEmpty(file) || !File.Exists((file)))
                return;
            // The loading error message applies only while this method runs; the finally clears it
            // as soon as the worker has started, before the import finishes.
            GlobalExceptionHandler.ExceptionMessage = MsgStr.ErrorWhileLoadingFile;
            try
            {
                foreach (Type pluginType in MineTro.GUI.Plugins.PluginManager.Instance.ImportPlugins)
                {
                    IImport import = Activator.CreateInstance(pluginType) as IImport;
                    if (import.CanImportDocument(file))
                    {
                        bool isCancelled = false;
                        ImportProgressBarWindow progressWindow = new ImportProgressBarWindow();
                        // Setting Owner throws InvalidOperationException when this window has not
                        // been shown yet; the progress window is then shown without an owner.
                        try
                        {
                            progressWindow.Owner = this;
                        }
                        catch (InvalidOperationException)
                        {
                        }
                        progressWindow.Title = string.Format("...\\{0}", Path.GetFileName(file));
                        progressWindow.cancelButton.Visibility = import.CanCancelImport() ? Visibility.Visible : Visibility.Collapsed;
                        // Cancel sets the flag and asks the plugin to stop; the flag keeps the
                        // result from opening even if the import still returns a document.
                        progressWindow.cancelButton.Click += delegate
                        {
                            isCancelled = true;
                            import.CancelImport();
                        };
                        progressWindow.Show();

                        Thread importThread = new Thread(delegate()
                            {
                                import.ImportProgressChanged += delegate(object sender, ProgressChangedEventArgs e)
                                {
                                    Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action<int>(delegate(int percentage)
                                    {
                                        progressWindow.progressBar.IsIndeterminate = false;
                                        progressWindow.progressBar.Value = percentage;
                                    }), e.ProgressPercentage);
                                };
                                NMMapsDoc doc = null;
                                try
                                {
                                    doc = import.ImportDocument(file);
                                }
                                catch (Exception ex)
                                {
                                    Logger.Shared.Log(LogSeverity.Error, "could not open file", ex);
                                    isCancelled = true;
                                }
                                finally
                                {
                                    // The finally always closes the progress window on the UI
                                    // thread. When not cancelled, the document (possibly null)
                                    // goes to OpenDocument, which reports a null document, and the
                                    // branch named by select is selected afterwards.
                                    Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action<NMMapsDoc>(delegate(NMMapsDoc newdoc)
                                    {
                                        progressWindow.Close();

                                        if (!(isCancelled))
                                        {

                                            OpenDocument(file, newdoc);
                                            SelectBranch(select);

                                        }

                                    }), doc);
                                }
                            });
                        importThread.IsBackground = true;
                        importThread.Name = "ImportWorker";
                        importThread.Start();

                        // Only the first accepting plugin is used; the later ones are not asked.
                        return;
                    }
                }
                // Reached only when no plugin accepts the file.
                MessageBoxEx.Show(string.Format(MsgStr.CantOpenFileNAMED, file), MsgStr.Problem);
            }
            finally
            {
                GlobalExceptionHandler.ExceptionMessage = null;
            }
        }
        /// <summary>
        /// Records the path and adds it to the recent files. Without platinum features the four
        /// platinum display options are turned off and each map is marked clean so that change does
        /// not count as an edit. A window holding a real, non-default document opens the file in a
        /// new window; otherwise this window takes it.
        /// </summary>
        private void OpenDocument(string file, NMMapsDoc doc)
        {
            if (doc == null)
            {
                MessageBoxEx.Show(string.Format(MsgStr.CantOpenFileNAMED, file), MsgStr.Problem);
                return;
            }
            doc.Filename = file;
            DataProvider.RecentFiles.Add(file);
            //disable features not supported by the PRO-Edition
            if (!App.EnablePlatinumFeatures)
                foreach (NMMap map in doc.Maps)
                {
                    map.ShowPercentageComplete = false;
                    map.ShowResourcesAllocated = false;
                    map.ShowPriorities = false;
                    map.ShowScreenwritingTextIndicators = false;
                    map.IsDirty = false;
                }
            if (Document != null && !Document.IsDefault)
            {
                DocumentWindow window = new DocumentWindow();
                window.Show();
                // The new window is shown before its document is set, so Loaded runs on an empty
                // window first.
                window.Document = doc;
            }
            else
            {
                this.Show();
                Document = doc;
            }
        }
        #endregion
        #region format dialogs

        /// <summary>
        /// The single format tool window; opening another format dialog replaces it at the same
        /// screen position.
        /// </summary>
        Window formatDialog;
        /// <summary>
        /// Closes any open format window and opens a new one with the given content, at the old
        /// position if one was open, otherwise centred on the owner. It is sized to its content,
        /// cannot be resized and forwards commands to the owner's focused element.
        /// </summary>
        void ShowFormatDialog(UIElement content, Window owner, string title)
        {
            Point lastPosition = new Point(0, 0);
            bool wasVisible = false;
            if (formatDialog != null)
            {
                lastPosition = new Point(formatDialog.Left, formatDialog.Top);
                wasVisible = true;
                formatDialog.Close();
                formatDialog = null;
            }
            formatDialog = new Window();
            formatDialog.ShowInTaskbar = false;
            formatDialog.WindowStyle = WindowStyle.ToolWindow;
            formatDialog.Content = content;
            formatDialog.Owner = owner;
            formatDialog.ResizeMode = ResizeMode.NoResize;
            formatDialog.Title = title;
            if (wasVisible)
            {
                formatDialog.WindowStartupLocation = WindowStartupLocation.Manual;
                formatDialog.Left = lastPosition.X;
                formatDialog.Top = lastPosition.Y;
            }
            else
            {
                formatDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            formatDialog.SizeToContent = SizeToContent.WidthAndHeight;
            SetupPropertyWindowCommmandBindings(formatDialog);
            formatDialog.Show();
        }

        /// <summary>
        /// Empty or null text selects nothing; OpenFile passes its select argument here after
        /// loading.
        /// </summary>
        internal void SelectBranch(string branchText)
        {
            if (!String.IsNullOrEmpty(branchText) && docViewer != null)
                docViewer.SelectBranch(branchText);
        }

        /// <summary>
        /// Lets a tool window pass commands to its owner. Reflection collects the static command
        /// properties of four command classes, skipping nulls and duplicates. Each command the tool
        /// window does not already bind gets a binding that executes and queries it against the
        /// element focused in the owner window, read at each call, so the commands act on the map
        /// view.
        /// </summary>
        private void SetupPropertyWindowCommmandBindings(Window w)
        {
            List<ICommand> _implementedCommands = new List<ICommand>();
            foreach (CommandBinding binding in w.CommandBindings)
            {
                //prevent double command bindings
                if (!_implementedCommands.Contains(binding.Command))
                    _implementedCommands.Add(binding.Command);
            }
            List<ICommand> _availableCommands = new List<ICommand>();
            //get all commands from all available commands defined in framework classes and
            //from MineTro.GUI.Commands and MineTro.Wpf.CommandPreview
            Type[] commandList = new Type[] { typeof(ApplicationCommands), typeof(NavigationCommands), typeof(MineTro.GUI.Commands), typeof(MineTro.Wpf.CommandPreview) };
            foreach (Type commandType in commandList)
                foreach (PropertyInfo propertyInfo in commandType.GetProperties())
                {
                    if (new List<Type>(propertyInfo.PropertyType.GetInterfaces()).Contains(typeof(ICommand)))
                    {
                        // Command classes expose static properties, so the getter is invoked with
                        // a null target.
                        MethodInfo getterMethod = propertyInfo.GetGetMethod();
                        ICommand command = getterMethod.Invoke(null, null) as ICommand;
                        if (command == null)
                        {
                            Logger.Shared.Log(LogSeverity.Warning, "could not get command instance", "ignoring command", propertyInfo.ReflectedType.FullName, propertyInfo.Name);
                        }
                        else
                        {
                            if (!_availableCommands.Contains(command))
                                _availableCommands.Add(command);
                        }

                    }
                }
            List<CommandBinding> bindings = new List<CommandBinding>();
            foreach (ICommand command in _availableCommands)
            {
                if (_implementedCommands.Contains(command))
                {
                    Logger.Shared.Log(LogSeverity.Debug, "command is already implemented on window - command is ignored", command);
                    continue;
                }
                // w.Owner is read when the command runs; a window without an owner passes null to
                // GetFocusedElement.
                bindings.Add(new CommandBinding(command,
                    (sender, e) => CommandTool.Execute(e.Command, e.Parameter, FocusManager.GetFocusedElement(w.Owner)),
                    (sender, e) => e.CanExecute = CommandTool.CanExecute(e.Command, e.Parameter, FocusManager.GetFocusedElement(w.Owner))));

            }
            w.CommandBindings.AddRange(bindings);
        }

        private void shapeStyleDialog(object sender, EventArgs e)
        {
            ShowFormatShapeDialog();
        }

        private void ShowColorModeDialog()
        {
            ShowFormatDialog(new BranchColorMode(), this, MsgStr.FormatBranchColorMode);

        }

        private void ShowFormatShapeDialog()
        {
            ShowFormatDialog(new ShapeFormat(), this, MsgStr.FormatShape);
        }

        private void showChildNumberingFormatPanel(object sender, EventArgs e)
        {
            ShowChildNumberingFormatPanel();
        }

        private void ShowChildNumberingFormatPanel()
        {
            ShowFormatDialog(new OutlineNumberingFormat(), this, MsgStr.ChildNumberingFormat);
        }


        /// <summary>
        /// Panel buttons keep their panel content in Tag; a Tag that is not a UIElement does
        /// nothing.
        /// </summary>
        void ShowPanelInTag(object sender, EventArgs e)
        {
            if (sender is FrameworkElement)
            {
                object tag = (sender as FrameworkElement).Tag;
                if (tag is UIElement)
                    ShowPanel(tag as UIElement, Visibility.Visible);
            }
        }

        void ShowBranchNotesTab()
        {
            ShowPanel(tabItemBranchNotes, Visibility.Visible);
        }

        void ShowScreenScriptTab()
        {
            ShowPanel(tabItemScreenwritingPanel, Visibility.Visible);
        }

        void ShowGraphicsLibraryTab()
        {
            ShowPanel(tabItemGraphicLibrary, Visibility.Visible);          
        }

        void ShowAdornmentsLibraryTab()
        {
            ShowPanel(tabItemAdornmentLibrary, Visibility.Visible);          
        }

        /// <summary>
        /// Returns the position of the toolsPanel button whose Tag is the given content, or -1 when
        /// no button holds it; that position indexes _panelWidths.
        /// </summary>
        int GetPanelIndex(UIElement element)
        {
            for (int i = 0; i < toolsPanel.Children.Count; i++)
            {
                UIElement panelContent = (toolsPanel.Children[i] as FrameworkElement).Tag as UIElement;

                if (element == panelContent)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Hides the panel area, or shows one panel in it. It first stores the width of the panel
        /// that was open, then sizes the column for the new one and makes it the only visible
        /// child. Example: remembered 150 with preferred 200 opens at 200; remembered 320 opens at
        /// 320; remembered -1 without a preference sizes to content.
        /// </summary>
        private void ShowPanel(UIElement element, Visibility visibility)
        {
            gridPanels.Visibility = visibility;


            if (_lastOpenTabIndex != -1 && _lastOpenTabIndex < _panelWidths.Length)
            {
                // Example: an outgoing panel dragged to 80 pixels, at or under the 100 minimum, is
                // stored as -1, so it reopens at its preferred or content width.
                _panelWidths[_lastOpenTabIndex] = columnPanels.Width.Value > MinimumPanelWidth ? columnPanels.Width.Value : -1;
            }

            if (gridPanels.Visibility != Visibility.Visible)
            {
                // With the panel area hidden, neither the panel column nor the splitter takes space
                // (as at start).
                columnPanels.Width = new GridLength(0);
                columnSplitter.Width = new GridLength(0);
                _lastOpenTabIndex = -1;
                return;
            }
            else
            {
                
                double preferred = element != null ? GetPreferredPanelWidth(element) : -1;
                int index = GetPanelIndex(element);
                double last = index != -1 && index < _panelWidths.Length ? _panelWidths[index] : -1;
                if (preferred != -1 && last < preferred)
                    last = preferred;
                // Auto width lets the column size to the panel's content; the splitter gets 4
                // pixels only while a panel is shown.
                columnPanels.Width = last == -1 ? new GridLength(1.0, GridUnitType.Auto) : new GridLength(last);
                columnSplitter.Width = new GridLength(4);
                _lastOpenTabIndex = index;  
                // Heavy panel content is created on first show only.
                InitializeContent(element);
            }
            // Every UIElement child of the panel grid except the chosen one is collapsed.
            foreach (object child in LogicalTreeHelper.GetChildren(gridPanels))
            {
                UIElement childElement;
                if (child is UIElement)
                {
                    childElement = child as UIElement;
                    childElement.Visibility = (element == childElement) ? Visibility.Visible : Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Fills a panel the first time it is shown, under a wait cursor. For the library and
        /// screenwriting panels, one child in the named DockPanel means the content is not yet
        /// added; after the first call there are two, so it is not created again. Branch notes use
        /// their own initialized flag.
        /// </summary>
        private void InitializeContent(UIElement element)
        {

            if (element == tabItemGraphicLibrary)
            {
                DockPanel dp = tabItemGraphicLibrary.FindName("PART_GraphicLibraryContent") as DockPanel;
                if (dp != null && dp.Children.Count == 1)
                {
                    using (this.UseTemporaryCursor(Cursors.Wait))
                    {
                        dp.Children.Add(new MineTro.ImageLibrary.WpfImageLibrary());
                    }
                }
            }
            else if (element == tabItemAdornmentLibrary)
            {
                DockPanel dp = tabItemAdornmentLibrary.FindName("PART_AdornmentLibraryContent") as DockPanel;
                if (dp != null && dp.Children.Count == 1)
                {
                    using (this.UseTemporaryCursor(Cursors.Wait))
                    {
                        var lib = new MineTro.ImageLibrary.WpfImageLibrary();
                        // The same library control, switched to adornment content.
                        lib.ContentType = MineTro.ImageLibrary.WpfImageLibrary.LibraryType.AdornmentLibrary;
                        dp.Children.Add(lib);
                    }
                }
            }
            else if (element == tabItemBranchNotes)
            {
                if (!branchNotes.IsContentInitialized)
                {
                    using (this.UseTemporaryCursor(Cursors.Wait))
                    {
                        branchNotes.InitializeContent();
                    }
                }
            }
            else if (element == tabItemScreenwritingPanel)
            {


                DockPanel dp = tabItemScreenwritingPanel.FindName("PART_ScreenWritingPanelContent") as DockPanel;
                if (dp != null && dp.Children.Count == 1)
                {
                    using (this.UseTemporaryCursor(Cursors.Wait))
                    {
                        var lib = new WpfScreenwritingPanel();
                        // The screenwriting panel follows the viewer's selected branch through
                        // this binding.
                        lib.SetBinding(MineTro.GUI.WpfScreenwritingPanel.BranchProperty, new Binding("SelectedBranch") { Source = docViewer });
                        dp.Children.Add(lib);
                    }
                }
            }
        }

    
        /// <summary>
        /// Hides the panel area; ShowPanel stores the open panel's width first and resets the open
        /// index to -1.
        /// </summary>
        private void showHidePanels(object sender, EventArgs e)
        {
            ShowPanel(null, Visibility.Collapsed);
        }



        private void buttonLicense_Click(object sender, RoutedEventArgs e)
        {
            LicenseUtil.ShowLicenseInformation(this);
        }

        private void buttonTutor_Click(object sender, RoutedEventArgs e)
        {
            ShowTutorWindow();
        }

        private void ShowTutorWindow()
        {
            TutorWindow tw = new TutorWindow();
            tw.Owner = this;
            tw.Show();
        }

        /// <summary>
        /// The feedback window opens only when a network connection is available; otherwise the
        /// click does nothing.
        /// </summary>
        private void buttonSendFeedback(object sender, RoutedEventArgs e)
        {
            if (App.IsNetworkConnectionAvailable())
                Feedback.ShowFeedbackWindow();
        }

        #region ISearchResultNavigator Members

        /// <summary>
        /// A result can be shown if either the map viewer or the branch notes can navigate to it.
        /// </summary>
        public bool CanNavigateTo(SearchResultDescriptor obj)
        {
            return (docViewer != null && docViewer.CanNavigateTo(obj)) || (branchNotes != null && branchNotes.CanNavigateTo(obj));
        }

        /// <summary>
        /// Both the viewer and the branch notes are tried, so one result may be shown in both; the
        /// window is activated first so the result is seen.
        /// </summary>
        public  void NavigateTo(SearchResultDescriptor obj)
        {
            if (docViewer != null && docViewer.CanNavigateTo(obj))
            {
                if (!IsActive)
                    this.Activate();

                docViewer.NavigateTo(obj);
            }
            if (branchNotes != null && branchNotes.CanNavigateTo(obj))
            {
                if (!IsActive)
                    this.Activate();

                branchNotes.NavigateTo(obj);
            }
        }
        #endregion

        #endregion

        /// <summary>
        /// Dragging over a panel button opens its panel, in the same way as a click through
        /// ShowPanelInTag.
        /// </summary>
        private void PanelButton_PreviewDragOver(object sender, DragEventArgs e)
        {
            if (sender is FrameworkElement)
            {
                object tag = (sender as FrameworkElement).Tag;
                if (tag is UIElement)
                    ShowPanel(tag as UIElement, Visibility.Visible);
            }
        }


        /// <summary>
        /// The item's Tag is passed as the style to edit and the command runs against this window,
        /// which reaches command_EditMapStyles_execute.
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            CommandTool.Execute(MineTro.GUI.Commands.EditMapStyle, (sender as Control).Tag, this);
        }

        private void buttonCloseMapStyle_Click(object sender, RoutedEventArgs e)
        {
            CloseMapStyleEditor();
        }

        private void buttonCloseShapeStyle_Click(object sender, RoutedEventArgs e)
        {
            CloseShapeStyleEditor();
        }
        /// <summary>
        /// Selection made in the task panel is applied to the viewer.
        /// </summary>
        private void WpfTaskPanel_SelectedBranchesChanged(object sender, GenericEventArgs<NMMapBranch[]> e)
        {
            if (docViewer != null)
                docViewer.SelectBranches(e.Value);
        }

        /// <summary>
        /// Shows the drawing tools context tabs while any graphic is selected. When the selection
        /// empties while one of those tabs is active, Home is selected and that tab remembered;
        /// when graphics are selected again before another tab change, it is selected again.
        /// </summary>
        void docViewer_SelectedGraphicsChanged(object sender, RoutedPropertyChangedEventArgs<ICollection<NMGraphic>> e)
        {
            contextGroupDrawingTools.TabsVisibility = e.NewValue.Count > 0 ? Visibility.Visible : Visibility.Collapsed;

            if (contextGroupDrawingTools.TabsVisibility == Visibility.Visible)
            {
                if (_previousContextGroupTab != null)
                {
                    ribbonControl.SelectedItem = _previousContextGroupTab;
                    _previousContextGroupTab = null;
                }
            }
            else if (ribbonControl.SelectedItem is RibbonTab && (ribbonControl.SelectedItem as RibbonTab).ContextGroup == contextGroupDrawingTools)
            {
                RibbonTab temp = ribbonControl.SelectedItem as RibbonTab;
                ribbonControl.SelectedItem = ribbonTabHome;
                // Stored after changing the selection because ribbonControl_SelectionChanged
                // clears _previousContextGroupTab, which would erase it if set earlier.
                _previousContextGroupTab = temp;
            }
            
        }


        /// <summary>
        /// Only info messages whose first part is a string reach the status bar. The logger may
        /// write from any thread, so the update is dispatched to the UI at idle priority, and each
        /// new message restarts the thirty-second timer.
        /// </summary>
        void Shared_LogWritten(object sender, GenericEventArgs<LogMessage> e)
        {
            if (e.Value.Severity == LogSeverity.Info
                && e.Value.Messages.Length > 0
                && e.Value.Messages[0] is string)
            {
                Dispatcher.BeginInvoke(new SimpleAction(delegate
                {
                    this.statusText.Text = e.Value.Messages[0] as string;
                    if (statusTimer == null)
                    {
                        statusTimer = new DispatcherTimer();
                        statusTimer.Tick += new EventHandler(statusTimer_Tick);
                        statusTimer.Interval = TimeSpan.FromSeconds(30);
                        statusTimer.Start();
                    }
                    else
                    {
                        statusTimer.Stop();
                        statusTimer.Start();
                    }
                }), DispatcherPriority.ApplicationIdle);
            }
        }

        /// <summary>
        /// Clears the status text thirty seconds after the last message and stops the timer until
        /// the next one.
        /// </summary>
        void statusTimer_Tick(object sender, EventArgs e)
        {
            statusTimer.Stop();
            statusText.Text = "";
        }

        /// <summary>
        /// Created on the first status message and reused afterwards.
        /// </summary>
        DispatcherTimer statusTimer;
        /// <summary>
        /// Drawing tools tab to select again when graphics are selected; cleared by every ribbon
        /// tab change.
        /// </summary>
        RibbonTab _previousContextGroupTab;
        /// <summary>
        /// Tab chosen before the current one; the style editors' close methods return to it if it
        /// is still visible.
        /// </summary>
        RibbonTab _previousSelectedTab;
        RibbonTab _selectedTab;
        /// <summary>
        /// Selectors inside ribbon tabs also raise SelectionChanged, which bubbles here; only the
        /// ribbon's own tab changes, where the ribbon is the original source, update the tab
        /// history.
        /// </summary>
        void ribbonControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.OriginalSource != sender)
                return;

            _previousSelectedTab = _selectedTab;
            _selectedTab = ribbonControl.SelectedItem as RibbonTab;
            _previousContextGroupTab = null;
        }

        /// <summary>
        /// Tab contents are built lazily on first selection and kept afterwards, under a wait
        /// cursor. The format tab's buttons are wired to this window's shape and outline numbering
        /// dialogs.
        /// </summary>
        private void RibbonTabFormat_Selected(object sender, RoutedEventArgs e)
        {
            RibbonTab tab = sender as RibbonTab;
            if (tab != null && tab.Content == null)
            {
                using (this.UseTemporaryCursor(Cursors.Wait))
                {
                    RibbonTabFormatContent _content = new RibbonTabFormatContent();

                    _content.ShowShapeStyleDialog += delegate(object o, EventArgs eventArgs)
                    { ShowFormatShapeDialog(); };

                    _content.ShowChildNumberingFormatPanel += delegate(object o, EventArgs eventArgs)
                    { ShowChildNumberingFormatPanel(); };
                    tab.Content = _content;
                }
            }
        }

        /// <summary>
        /// Builds the background style editor tab once; its close button closes the map style
        /// editor and its format button opens the background dialog.
        /// </summary>
        private void RibbonTabBackgroundEditor_Selected(object sender, RoutedEventArgs e)
        {
            RibbonTab tab = sender as RibbonTab;
            if (tab != null && tab.Content == null)
            {
                using (this.UseTemporaryCursor(Cursors.Wait))
                {
                    var _content = new RibbonTabBackgroundStyleEditorContent();

                    _content.CloseBackgroundEditor += delegate(object o, EventArgs eventArgs)
                    { CloseMapStyleEditor(); };

                    _content.ShowFormatBackground += delegate(object eventsender, EventArgs eventArgs)
                    { ShowFormatBackgroundDialog(); };

                    tab.Content = _content;
                }
            }

        }



        /// <summary>
        /// Builds the shape style editor tab once and wires its close, outline numbering and shape
        /// dialog requests to this window.
        /// </summary>
        private void RibbonTabShapeStyleEditor_Selected(object sender, RoutedEventArgs e)
        {
            RibbonTab tab = sender as RibbonTab;
            if (tab != null && tab.Content == null)
            {
                using (this.UseTemporaryCursor(Cursors.Wait))
                {
                    var _content = new RibbonTabShapeStyleEditorContent();

                    _content.CloseShapeStyleEditor += delegate(object o, EventArgs eventArgs)
                     { CloseShapeStyleEditor(); };

                    _content.ShowChildNumberingFormatPanel += delegate(object o, EventArgs eventArgs)
                     { ShowChildNumberingFormatPanel(); };

                    _content.ShapeStyleDialog += delegate(object o, EventArgs eventArgs)
                     { ShowFormatShapeDialog(); };
                    tab.Content = _content;
                }
            }
        }

        /// <summary>
        /// Builds the view tab content on its first selection; it has no events to wire.
        /// </summary>
        private void RibbonTabView_Selected(object sender, RoutedEventArgs e)
        {
            RibbonTab tab = sender as RibbonTab;
            if (tab != null && tab.Content == null)
            {
                using (this.UseTemporaryCursor(Cursors.Wait))
                {
                    var _content = new RibbonTabViewContent();

                    tab.Content = _content;
                }
            }
        }

        /// <summary>
        /// Builds the insert tab content on its first selection; it has no events to wire.
        /// </summary>
        private void RibbonTabInsert_Selected(object sender, RoutedEventArgs e)
        {
            RibbonTab tab = sender as RibbonTab;
            if (tab != null && tab.Content == null)
            {
                using (this.UseTemporaryCursor(Cursors.Wait))
                {
                    var _content = new RibbonTabInsertContent();

                    tab.Content = _content;
                }
            }
        }

        /// <summary>
        /// Builds the map design tab once and wires its layout, branch colour mode and background
        /// requests to this window's dialogs.
        /// </summary>
        private void RibbonTabMapDesign_Selected(object sender, RoutedEventArgs e)
        {
            RibbonTab tab = sender as RibbonTab;
            if (tab != null && tab.Content == null)
            {
                using (this.UseTemporaryCursor(Cursors.Wait))
                {
                    var _content = new RibbonTabMapDesignContent();

                    _content.ConfigureLayout += delegate(object o, EventArgs eventArgs)
                    { ConfigureLayout(); };

                    _content.ShowColorModeDialog += delegate(object o, EventArgs eventArgs)
                    { ShowColorModeDialog(); };

                    _content.ShowFormatBackground += delegate(object eventsender, EventArgs eventArgs)
                    { ShowFormatBackgroundDialog(); };

                    tab.Content = _content;
                }
            }
        }
    }
}
