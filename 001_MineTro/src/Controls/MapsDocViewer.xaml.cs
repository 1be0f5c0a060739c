using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using MineTro.Data;
using MineTro.GUI;
using MineTro.Utils;
using MineTro.Search;
using MineTro.Find;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace MineTro.Controls
{
    /// <summary>
    /// Interaction logic for MapsDocViewer.xaml
    /// </summary>
    public partial class MapsDocViewer : INotifyPropertyChanged, ISearchResultNavigator, IFilter
    {
        #region Public Properties
        private double _zoom = 100;

       


        /// <summary>
        /// Gets or sets the zoom factor (in %) of the selected view.
        /// </summary>
        public double Zoom
        {
            get
            {
                // The selected map keeps its own zoom (its view and the mouse wheel change it too).
                return SelectedMap != null ? SelectedMap.ZoomAmount : this._zoom;
            }
            set
            {
                //増倍率の制限
                if (value < 50) value = 50;
                if (value > 500) value = 500;
                if (Zoom == value) return;
                _zoom = value;
                // The selected map's view shows the map's zoom.
                if (SelectedMap != null) SelectedMap.ZoomAmount = (float)value;
                OnPropertyChanged("Zoom");
            }
        }

        NMMapsDocUI _docUI;
        readonly Dictionary<NMMap, WpfNovaView> views = new Dictionary<NMMap, WpfNovaView>();

        private NMMapsDoc _document;

        public NMMapsDoc Document
        {
            get { return _document; }
            set
            {
                //文書が変わってないならVoid
                if (Equals(_document, value)) return;
                // Handlers are detached from the old maps collection before the new one is hooked,
                // so removals in a replaced document no longer touch this cache.
                if (_document != null)
                {
                    _document.Maps.ItemRemoved -= Maps_ItemRemoved;
                    _document.Maps.ListChanged -= Maps_ListChanged;
                }
                _document = value;
                if (_document != null)
                {
                    _document.Maps.ItemRemoved += Maps_ItemRemoved;
                    _document.Maps.ListChanged += Maps_ListChanged;
                }
                // Views are keyed by map, so the cache from the previous document is dropped
                // before the new selection creates fresh views.
                views.Clear();
                _docUI.Document = value;
                // DocumentChanged fires while SelectedMap still holds the previous document's map.
                // The new selection is assigned below, after handlers have run.
                OnDocumentChanged(EventArgs.Empty);



                if (!App.IsExpressVersion)
                {
                    FindManager.Register(MsgStr.CurrentDocument, value);
                    SelectedMap = _document != null && _document.Maps.Count > 0 ? _document.Maps[0] : null;
                }
                else
                {

                    // ShowDialog blocks until the picker closes. If it closes without a choice,
                    // SelectedMap may end up null, which shows the overview.
                    if (value != null && value.Maps.Count > 1)
                    {
                        // open pick window

                        PickMindMapWindow win = new PickMindMapWindow();
                        win.Owner = Window.GetWindow(this);
                        win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        win.Maps = value.Maps;
                        win.ShowDialog();
                        SelectedMap = win.SelectedMap;
                    }
                    else
                    {
                        SelectedMap = value != null && value.Maps.Count > 0 ? value.Maps[0] : null;
                    }
                }

                
                // Presentation mode is reset on every real document change, after the selection is
                // set. Cached views bind to this property, so they all leave presentation mode
                // too.
                IsPresentationMode = false;
            }
        }

        void Maps_ListChanged(object sender, EventArgs e)
        {
            // Tab headers are re-read on any list change of the maps collection.
            tabControlMaps.Items.Refresh();
        }

        /// <summary>
        /// Drops the cached view so a removed map's view is not kept or returned again.
        /// </summary>
        void Maps_ItemRemoved(object sender, GenericEventArgs<NMMap> e)
        {
            views.Remove(e.Value);
        }

        /// <summary>
        /// Raises the DocumentChanged event.
        /// </summary>
        /// <param name="e">A <see cref="EventArgs"/> that contains the event data.</param>
        protected void OnDocumentChanged(EventArgs e)
        {
            if (DocumentChanged != null) DocumentChanged(this, e);
            OnPropertyChanged("Document");



        }

        /// <summary>
        /// Occurs when the document to display changes.
        /// </summary>
        public event EventHandler DocumentChanged;

        /// <summary>
        /// Gets the selected maps.
        /// </summary>
        /// <value>The selected maps.</value>
        public System.Collections.Generic.IList<NMMap> SelectedMaps
        {
            get
            {
                // _docUI is assigned only after InitializeComponent, so a read during construction
                // gets an empty array.
                if (_docUI == null) return new NMMap[0];
                return _docUI.SelectedMaps;
            }
        }
        /// <summary>
        /// Gets or sets the selected map.
        /// </summary>
        /// <value>The selected map.</value>

        private NMMap _selection;
        public NMMap SelectedMap
        {
            get { return _selection; }
            set
            {
                //Selectが変わってないならVoid
                if (_selection == value) return;
                _selection = value;
                OnSelectedMapChanged(EventArgs.Empty);
                // FocusView goes through GetView, so selecting a map also creates its view if
                // needed.
                FocusView();
            }
        }

        /// <summary>
        /// Updates the selection properties.
        /// </summary>
        private void UpdateSelectionProperties()
        {
            var view = GetView(SelectedMap);
            if (view == null)
            {
                SelectedBranch = null;
                // SelectedBranches and SelectedGraphics get empty arrays here, never null, because
                // OnSelectedBranchesChanged enumerates the new value and would throw on null.
                SelectedBranches = new NMMapBranch[0];
                SelectedGraphics = new NMGraphic[0];
            }
            else
            {
                var branches = view.MapUI.SelectedBranches ?? new NMMapBranch[0];
                // SelectedBranch is set only when exactly one branch is selected. With zero or
                // several branches it is null, while SelectedBranches holds them all.
                SelectedBranch = branches.Length == 1 ? branches[0] : null;
                SelectedBranches = branches;
                SelectedGraphics = view.MapUI.SelectedGraphics ?? new NMGraphic[0];
            }
        }

        /// <summary>
        /// Gets the currently selected view.
        /// </summary>
        public WpfNovaView SelectedView
        {
            // No caching of its own: each read goes through GetView and may create the view.
            get { return this.GetView(this.SelectedMap); }
        }
        /// <summary>
        /// Gets the view for the specified map.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0",
            Justification = "Null is a valid argument, it will just resultin a null return value.")]
        public WpfNovaView GetView(NMMap map)
        {
            // A null map returns null without touching the cache. Other maps get a view created on
            // first request, which is then reused until the map is removed or the document
            // changes.
            if (map == null) return null;
            WpfNovaView view;
            if (views.TryGetValue(map, out view)) return view;
            Binding binding;
            views[map] = view = new WpfNovaView { Map = map };
            // The view's IsPresentationMode follows this control's property, so switching mode
            // here affects every cached view.
            binding = new Binding("IsPresentationMode") { Source = this };
            BindingOperations.SetBinding(view, WpfNovaView.IsPresentationModeProperty, binding);
            // Every cached view hooks this handler, but UpdateSelectionProperties only reads the
            // selected map's view. A selection change in a background view therefore re-reads the
            // selected view's selection.
            view.MapUI.GraphicsSelection.SelectionChanged +=
                delegate { this.UpdateSelectionProperties(); };
            view.View.DoubleClicked += view_DoubleClicked;
            return view;
        }

        /// <summary>
        /// Raises the SelectedMapChanged event.
        /// </summary>
        /// <param name="e">A <see cref="EventArgs"/> that contains the event data.</param>
        protected virtual void OnSelectedMapChanged(EventArgs e)
        {
            FindManager.Register(MsgStr.CurrentMap, SelectedMap);
            // Selection properties are refreshed before SelectedMapChanged is raised, so its
            // handlers already see the branches and graphics of the new map.
            this.UpdateSelectionProperties();
            if (this.SelectedMapChanged != null) this.SelectedMapChanged(this, e);
            OnPropertyChanged("SelectedMap");
            // SelectedView and MultiviewVisibility are derived from SelectedMap and have no
            // setters, so their change must be announced here.
            OnPropertyChanged("SelectedView");
            OnPropertyChanged("MultiviewVisibility");
            // This forces commands to re-query CanExecute, because the target view has changed.
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Gets a visibility value determining whether to show the overview.
        /// </summary>
        public Visibility MultiviewVisibility
        {
            // The overview shares the grid row with the selected view and is visible only when no
            // map is selected.
            get { return SelectedMap == null ? Visibility.Visible : Visibility.Collapsed; }
        }

        /// <summary>
        /// Occurs when the selected map changes.
        /// </summary>
        public event EventHandler SelectedMapChanged;

        #endregion
        #region Selection Handling

        #region SelectedBranch Property

        /// <summary>
        /// Identifies the <see cref="SelectedBranch"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty SelectedBranchProperty =
            DependencyProperty.Register("SelectedBranch", typeof(NMMapBranch), typeof(MapsDocViewer),
            new PropertyMetadata(null, OnSelectedBranchChanged));

        /// <summary>
        /// Gets or sets the currently selected branch.
        /// </summary>
        /// <value>The selected branch.</value>
        public NMMapBranch SelectedBranch
        {
            get { return (NMMapBranch)GetValue(SelectedBranchProperty); }
            set { SetValue(SelectedBranchProperty, value); }
        }

        static void OnSelectedBranchChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var view = (MapsDocViewer)d;
            view.OnSelectedBranchChanged((NMMapBranch)e.OldValue, (NMMapBranch)e.NewValue);
        }

        /// <summary>
        /// Identifies the <see cref="SelectedBranchChanged"/> routed event.
        /// </summary>
        public static readonly RoutedEvent SelectedBranchChangedEvent =
            EventManager.RegisterRoutedEvent("SelectedBranchChangedEvent", RoutingStrategy.Bubble,
                                             typeof(RoutedPropertyChangedEventHandler<NMMapBranch>), typeof(MapsDocViewer));

        /// <summary>
        /// Occurs when the value of the <see cref="SelectedBranch"/> property changes.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<NMMapBranch> SelectedBranchChanged
        {
            add { AddHandler(SelectedBranchChangedEvent, value); }
            remove { RemoveHandler(SelectedBranchChangedEvent, value); }
        }

        /// <summary>
        /// Raises the <see cref="SelectedBranchChanged"/> event.
        /// </summary>
        /// <param name="oldValue">The old value of the SelectedBranch property.</param>
        /// <param name="newValue">The new value of the SelectedBranch property.</param>
        protected virtual void OnSelectedBranchChanged(NMMapBranch oldValue, NMMapBranch newValue)
        {
            var arg = new RoutedPropertyChangedEventArgs<NMMapBranch>(oldValue, newValue) { RoutedEvent = SelectedBranchChangedEvent };
            RaiseEvent(arg);
        }

        #endregion
        #region SelectedBranches Property

        /// <summary>
        /// Identifies the <see cref="SelectedBranches"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty SelectedBranchesProperty =
            DependencyProperty.Register("SelectedBranches", typeof(System.Collections.Generic.ICollection<NMMapBranch>), typeof(MapsDocViewer),
            new PropertyMetadata(null, OnSelectedBranchesChanged));

        /// <summary>
        /// Gets or sets the currently selected branches.
        /// </summary>
        /// <value>The selected branches.</value>
        public System.Collections.Generic.ICollection<NMMapBranch> SelectedBranches
        {
            get { return (System.Collections.Generic.ICollection<NMMapBranch>)GetValue(SelectedBranchesProperty); }
            set { SetValue(SelectedBranchesProperty, value); }
        }

        static void OnSelectedBranchesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var view = (MapsDocViewer)d;
            view.OnSelectedBranchesChanged((System.Collections.Generic.ICollection<NMMapBranch>)e.OldValue,
                (System.Collections.Generic.ICollection<NMMapBranch>)e.NewValue);
        }

        /// <summary>
        /// Identifies the <see cref="SelectedBranchesChanged"/> routed event.
        /// </summary>
        public static readonly RoutedEvent SelectedBranchesChangedEvent =
            EventManager.RegisterRoutedEvent("SelectedBranchesChangedEvent", RoutingStrategy.Bubble,
                                             typeof(RoutedPropertyChangedEventHandler<System.Collections.Generic.ICollection<NMMapBranch>>), typeof(MapsDocViewer));

        /// <summary>
        /// Occurs when the value of the <see cref="SelectedBranches"/> property changes.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<System.Collections.Generic.ICollection<NMMapBranch>> SelectedBranchesChanged
        {
            add { AddHandler(SelectedBranchesChangedEvent, value); }
            remove { RemoveHandler(SelectedBranchesChangedEvent, value); }
        }

        /// <summary>
        /// Raises the <see cref="SelectedBranchesChanged"/> event.
        /// </summary>
        /// <param name="oldValue">The old value of the SelectedBranches property.</param>
        /// <param name="newValue">The new value of the SelectedBranches property.</param>
        protected virtual void OnSelectedBranchesChanged(System.Collections.Generic.ICollection<NMMapBranch> oldValue, ICollection<NMMapBranch> newValue)
        {
            RoutedPropertyChangedEventArgs<System.Collections.Generic.ICollection<NMMapBranch>> arg = new RoutedPropertyChangedEventArgs<ICollection<NMMapBranch>>(oldValue, newValue) { RoutedEvent = SelectedBranchesChangedEvent };
            RaiseEvent(arg);
            CombinedFilter filter = new CombinedFilter();
            // The new value must not be null. An empty selection registers an empty
            // CombinedFilter, which replaces any earlier branch filter in FindManager.
            foreach (var br in newValue)
            {
                filter.Register(br);
            }
            FindManager.Register(MsgStr.SelectedBranches, filter);
        }

        #endregion
        #region SelectedGraphics Property

        /// <summary>
        /// Identifies the <see cref="SelectedGraphics"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty SelectedGraphicsProperty =
            DependencyProperty.Register("SelectedGraphics", typeof(System.Collections.Generic.ICollection<NMGraphic>), typeof(MapsDocViewer),
            new PropertyMetadata(null, OnSelectedGraphicsChanged));

        /// <summary>
        /// Gets or sets the currently selected graphics.
        /// </summary>
        /// <value>The selected graphics.</value>
        public System.Collections.Generic.ICollection<NMGraphic> SelectedGraphics
        {
            get { return (System.Collections.Generic.ICollection<NMGraphic>)GetValue(SelectedGraphicsProperty); }
            set { SetValue(SelectedGraphicsProperty, value); }
        }

        static void OnSelectedGraphicsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var view = (MapsDocViewer)d;
            view.OnSelectedGraphicsChanged((System.Collections.Generic.ICollection<NMGraphic>)e.OldValue,
                (System.Collections.Generic.ICollection<NMGraphic>)e.NewValue);
        }

        /// <summary>
        /// Identifies the <see cref="SelectedGraphicsChanged"/> routed event.
        /// </summary>
        public static readonly RoutedEvent SelectedGraphicsChangedEvent =
            EventManager.RegisterRoutedEvent("SelectedGraphicsChangedEvent", RoutingStrategy.Bubble,
                                             typeof(RoutedPropertyChangedEventHandler<System.Collections.Generic.ICollection<NMGraphic>>), typeof(MapsDocViewer));

        /// <summary>
        /// Occurs when the value of the <see cref="SelectedGraphics"/> property changes.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<System.Collections.Generic.ICollection<NMGraphic>> SelectedGraphicsChanged
        {
            add { AddHandler(SelectedGraphicsChangedEvent, value); }
            remove { RemoveHandler(SelectedGraphicsChangedEvent, value); }
        }

        /// <summary>
        /// Raises the <see cref="SelectedGraphicsChanged"/> event.
        /// </summary>
        /// <param name="oldValue">The old value of the SelectedGraphics property.</param>
        /// <param name="newValue">The new value of the SelectedGraphics property.</param>
        protected virtual void OnSelectedGraphicsChanged(System.Collections.Generic.ICollection<NMGraphic> oldValue, ICollection<NMGraphic> newValue)
        {
            var arg = new RoutedPropertyChangedEventArgs<System.Collections.Generic.ICollection<NMGraphic>>(oldValue, newValue) { RoutedEvent = SelectedGraphicsChangedEvent };
            RaiseEvent(arg);
        }

        #endregion

        #endregion

        public MapTabDragDropAdvisor DDAdvisor
        {
            get
            {
                if (ddAdvisor == null)
                {
                    ddAdvisor = new MapTabDragDropAdvisor { TabControl = tabControlMaps, DocViewer = this };
                }
                return ddAdvisor;
            }
        }

        private MapTabDragDropAdvisor ddAdvisor;

        /// <summary>
        /// プロパティ変更のイベント
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// プロパティ変更のイベント処理
        /// </summary>
        /// <param name="name"></param>
        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }


        /// <summary>
        /// Raises the <see cref="E:GraphicDoubleClicked"/> event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MineTro.Utils.GenericEventArgs&lt;MineTro.Data.NMGraphic&gt;"/> instance containing the event data.</param>
        void view_DoubleClicked(object sender, GenericEventArgs<NMGraphic> e)
        {
            if (GraphicDoubleClicked != null) GraphicDoubleClicked(this, e);

        }

        public event EventHandler<GenericEventArgs<NMGraphic>> GraphicDoubleClicked;


        private void button_Overview(object sender, RoutedEventArgs e)
        {
            // The TwoWay tab binding pushes null into SelectedMap, which shows the overview.
            tabControlMaps.SelectedItem = null;
        }
        private object GetControlTag(object sender)
        {
            var control = sender as Control;
            if (control == null) return null;
            return control.Tag;
        }
        private void button_CloseMap(object sender, RoutedEventArgs e)
        {
            var item = GetControlTag(sender) as NMMap;
            if (item == null) return;
            // Closing the last map of its document closes the whole document rather than leaving
            // it with no maps.
            if (item.Document.Maps.Count == 1) ApplicationCommands.Close.Execute(Document, this);
            else ApplicationCommands.Close.Execute(item, this);
        }
        private void preview_DoubleClick(object sender, RoutedEventArgs e)
        {
            var item = GetControlTag(sender) as NMMap;
            if (item == null) return;
            // Double-clicking a preview in the overview opens that map as the selected tab.
            this.SelectedMap = item;
        }
        private void listview_SelChanged(object sender, EventArgs e)
        {
            var lb = sender as ListBox;
            if (lb == null) return;
            var list = new List<NMMap>();
            // The selected items are copied into a new list, so _docUI gets a snapshot rather than
            // the live ListBox collection.
            foreach (NMMap item in lb.SelectedItems)
                list.Add(item);
            if (_docUI != null)
                _docUI.SelectedMaps = list;
        }

        #region ISearchResultNavigator Members

        public bool CanNavigateTo(SearchResultDescriptor obj)
        {
            // GetView creates and caches a view for every map it visits, so this check builds
            // views for maps that were never opened. A closed document has nothing to navigate.
            if (Document == null) return false;
            foreach (var map in Document.Maps)
            {
                var view = this.GetView(map);
                if (view.CanNavigateTo(obj)) return true;
            }

            return false;
        }

        /// <summary>
        /// ナビゲートする
        /// </summary>
        /// <param name="obj"></param>
        public void NavigateTo(SearchResultDescriptor obj)
        {
            if (Document == null) return;
            foreach (var map in Document.Maps)
            {
                var view = this.GetView(map);
                if (view.CanNavigateTo(obj))
                {
                    this.SelectedMap = map;
                    view.NavigateTo(obj);
                    break;
                }
            }
        }
        /// <summary>
        /// ブランチを選択する。
        /// </summary>
        /// <param name="branchText"></param>
        /// <returns></returns>
        public bool SelectBranch(string branchText)
        {
            if (App.IsExpressVersion)
            {
                // NOTE: In express, use the focused map only

                if (this.SelectedMap == null)
                    return false;
                else
                    return this.GetView(this.SelectedMap).Select(branchText);
            }
            else
            {
                if (Document == null) return false;
                foreach (var map in Document.Maps)
                {
                    // Maps are tried in document order. The first map whose view accepts the text
                    // becomes selected; if none accepts it, the selection is unchanged.
                    if (this.GetView(map).Select(branchText))
                    {
                        this.SelectedMap = map;
                        return true;
                    }
                }

                return false;
            }
        }

        public void SelectBranches(IEnumerable<NMMapBranch> branches)
        {
            Dictionary<NMMap, List<NMMapBranch>> map = new Dictionary<NMMap, List<NMMapBranch>>();
            foreach (NMMapBranch branch in branches)
            {
                // Null branches, branches without a map, and branches from another document are
                // skipped silently.
                if (branch == null || branch.Map == null || branch.Map.Document != this.Document)
                    continue;
                if (!map.ContainsKey(branch.Map))
                    map[branch.Map] = new List<NMMapBranch>();
                map[branch.Map].Add(branch);
            }
            // All per-map selections are made inside one undo group. SelectExclusive replaces the
            // selection only in maps that received branches; other maps keep theirs. For example,
            // branches from maps A, A and B give two calls, one with two graphics and one with
            // one.
            using (UndoManagerGroup group = UndoManager.BeginGroup(this.Document))
                foreach (var maps in map)
                {
                    this.GetView(maps.Key).MapUI.GraphicsSelection.SelectExclusive(
                        Array.ConvertAll(maps.Value.ToArray(), source => source.MainGraphic));
                }
        }

        #endregion

        #region IFilter Members

        public IEnumerable<System.IO.TextReader> GetTextChunks(FilterOptions options)
        {
            // Iterator body: Document is checked when enumeration starts, not when the method is
            // called. A null document yields no chunks.
            if (Document != null)
                foreach (var chunk in Document.GetTextChunks(options))
                    yield return chunk;
        }

        public IEnumerable<IFilter> GetChildFilters(FilterOptions options)
        {
            // Iterator body: Document is read when enumeration starts. A null document yields no
            // child filters.
            if (Document != null)
                foreach (var filter in Document.GetChildFilters(options))
                    yield return filter;
        }

        public event EventHandler FilterTextChanged;

        #endregion

        private void tabControlMaps_SourceUpdated(object sender, DataTransferEventArgs e)
        {

        }

        private void tabControlMaps_TargetUpdated(object sender, System.Windows.Data.DataTransferEventArgs e)
        {

        }
        // Refocus on the current view

        public void FocusView()
        {
            var view = GetView(SelectedMap);
            if (view != null)
                view.FocusView();
        }

        public void StopEditing()
        {
            var view = GetView(SelectedMap);
            if (view != null)
                view.StopEditing();
        }

        public void StartEditing()
        {
            var view = GetView(SelectedMap);
            if (view != null)
                view.StartEditing();
        }

        private void TabMouseUp(object sender, MouseButtonEventArgs e)
        {
            FocusView();
        }

        #region IsPresentationMode Property

        /// <summary>
        /// Identifies the <see cref="IsPresentationMode"/> dependency property.
        /// </summary>
        public static DependencyProperty IsPresentationModeProperty =
            DependencyProperty.Register("IsPresentationMode", typeof(bool), typeof(MapsDocViewer),
            new PropertyMetadata(false, OnIsPresentationModeChanged));

        /// <summary>
        /// Gets or sets a value determining whether the currently selected view is in presentation mode.
        /// </summary>
        /// <value>The property value.</value>
        public bool IsPresentationMode
        {
            get { return (bool)GetValue(IsPresentationModeProperty); }
            set { SetValue(IsPresentationModeProperty, value); }
        }

        static void OnIsPresentationModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var view = (MapsDocViewer)d;
            view.OnIsPresentationModeChanged((bool)e.OldValue, (bool)e.NewValue);
        }

        /// <summary>
        /// Identifies the <see cref="IsPresentationModeChanged"/> routed event.
        /// </summary>
        public static readonly RoutedEvent IsPresentationModeChangedEvent =
            EventManager.RegisterRoutedEvent("IsPresentationModeChangedEvent", RoutingStrategy.Bubble,
                                             typeof(RoutedPropertyChangedEventHandler<bool>), typeof(MapsDocViewer));

        /// <summary>
        /// Raises the <see cref="IsPresentationModeChanged"/> event.
        /// </summary>
        /// <param name="oldValue">The old value of the IsPresentationMode property.</param>
        /// <param name="newValue">The new value of the IsPresentationMode property.</param>
        protected virtual void OnIsPresentationModeChanged(bool oldValue, bool newValue)
        {
            var arg = new RoutedPropertyChangedEventArgs<bool>(oldValue, newValue) { RoutedEvent = IsPresentationModeChangedEvent };
            RaiseEvent(arg);
        }
        #endregion

        public MapsDocViewer()
        {
            // InitializeComponent runs before _docUI exists. Command bindings are added to this
            // control, so they apply to commands routed from its children.
            this.InitializeComponent();
            _docUI = new NMMapsDocUI();
            _docUI.SetupCommandBinding(this);
            // Map tabs are dragged to reorder them, or to copy or move a map to another window.
            MineTro.Wpf.DragAndDrop.DragDropManager.SetDragSourceAdvisor(tabControlMaps, DDAdvisor);
            MineTro.Wpf.DragAndDrop.DragDropManager.SetDropTargetAdvisor(tabControlMaps, DDAdvisor);
            CommandBindings.Add(new CommandBinding(MineTro.GUI.Commands.Zoom, command_Zoom_exec, command_Zoom_can));
            CommandBindings.Add(new CommandBinding(MineTro.GUI.Commands.FocusTarget, command_FocusTarget));
            CommandBindings.Add(new CommandBinding(MineTro.GUI.Commands.SetupOutlineNumbering, command_OutlineNumbering_exec, command_OutlineNumbering_can));
        }

        /// <summary>
        /// The numbering editor's levels (an OutlineFormat array) become the selected branch's
        /// children numbering; without levels the command goes on to the window, which opens the
        /// editor.
        /// </summary>
        void command_OutlineNumbering_exec(object sender, ExecutedRoutedEventArgs e)
        {
            SelectedBranch.ChildrenOutlineNumberFormatOverride.SetValues((OutlineFormat[])MineTro.Wpf.CommandTool.GetParameter(e));
        }
        void command_OutlineNumbering_can(object sender, CanExecuteRoutedEventArgs e)
        {
            if (!(MineTro.Wpf.CommandTool.GetParameter(e) is OutlineFormat[])) return;
            e.Handled = true;
            e.CanExecute = SelectedBranch != null;
            if (e.CanExecute)
                MineTro.Wpf.CommandTool.SetValue(e, SelectedBranch.ChildrenOutlineNumberFormatOverride.ToArray());
        }

        void command_Zoom_exec(object sender, ExecutedRoutedEventArgs e)
        {
            object tag = MineTro.Wpf.CommandTool.GetParameter(e);
            // Accepted parameters are float, double, or a string that parses as double under the
            // current culture. Anything else is ignored. The Zoom setter still clamps the result.
            if (tag is float)
            {
                this.Zoom = (float)tag;
            }
            else if (tag is double)
            {
                this.Zoom = (double)tag;
            }
            else
            {
                double d;
                if (tag is string && double.TryParse((string)tag, out d))
                {
                    this.Zoom = d;
                }
            }
        }
        void command_Zoom_can(object sender, CanExecuteRoutedEventArgs e)
        {
            MineTro.Wpf.CommandTool.SetValue(e, Zoom);
            MineTro.Wpf.CommandTool.SetMinMax(e, 50, 500);
            // The command is always enabled; the current zoom and its limits are reported back to
            // the command source.
            e.CanExecute = true;
        }
        void command_FocusTarget(object sender, ExecutedRoutedEventArgs e)
        {
            FocusView();
        }
    }
}
