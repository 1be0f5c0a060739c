/*
 * Puts the Windows Forms NovaView into WPF by hosting it in a WindowsFormsHost that is this
 * element's single logical and visual child, sized to fill the element. The Map dependency
 * property, presentation mode and the navigation and editing calls are passed on to the view.
 * Changing Map sets the view's map first and then raises the bubbling MapChanged routed event. The
 * AddSuggestion command binding turns a word, or a word with its definitions, into a new child
 * branch.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Forms.Integration;
using System.Windows.Input;
using System.Windows.Media;
using MineTro.Data;
using MineTro.GUI.Plugins;
using MineTro.Search;

namespace MineTro.GUI
{
    /// <summary>
    /// The map view in WPF: a WindowsFormsHost holding a NovaView, which does the work.
    /// </summary>
    public partial class WpfNovaView : FrameworkElement
    {
        /// <summary>
        /// Created in the constructor with the view as its child and kept for the element's
        /// lifetime.
        /// </summary>
        readonly WindowsFormsHost host;
        readonly NovaView view;

        public WpfNovaView()
        {
            view = new NovaView();
            host = new WindowsFormsHost { Child = view };
            // The host is registered as both a logical and a visual child, and the overrides below
            // report it as the only one.
            AddLogicalChild(host);
            AddVisualChild(host);
            // The binding sits on this element, so an AddSuggestion command routed from inside it
            // is handled here.
            CommandBindings.Add(new CommandBinding(Commands.AddSuggestion, command_AddSuggestion_exec, command_AddSuggestion_can));
        }

        public NovaView View
        {
            get { return view; }
        }

        public MapUI MapUI
        {
            get { return view.MapUI; }
        }

        #region Visual child

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            // Index 0 is the only valid index, since there is exactly one child.
            if (index != 0) throw new ArgumentOutOfRangeException("index");
            return host;
        }

        protected override System.Collections.IEnumerator LogicalChildren
        {
            get { return new object[] { host }.GetEnumerator(); }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            host.Measure(availableSize);
            // The element takes all the space it is offered, using the host's desired size only
            // for an infinite dimension, e.g. 800 x infinity gives 800 x the host's desired
            // height.
            return new Size(double.IsInfinity(availableSize.Width) ? host.DesiredSize.Width : availableSize.Width,
                double.IsInfinity(availableSize.Height) ? host.DesiredSize.Height : availableSize.Height);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // The host fills the whole final size.
            host.Arrange(new Rect(finalSize));
            return finalSize;
        }

        #endregion

        #region Map Property

        /// <summary>
        /// Defaults to null; OnMapChanged runs on every change.
        /// </summary>
        public static readonly DependencyProperty MapProperty =
            DependencyProperty.Register("Map", typeof(NMMap), typeof(WpfNovaView),
            new PropertyMetadata(null, OnMapChanged));

        public NMMap Map
        {
            get { return (NMMap)GetValue(MapProperty); }
            set { SetValue(MapProperty, value); }
        }

        static void OnMapChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            WpfNovaView v = (WpfNovaView)d;
            // The view gets the new map before the event is raised, so handlers already see it on
            // the view.
            v.view.Map = (NMMap)e.NewValue;
            v.OnMapChanged((NMMap)e.OldValue, (NMMap)e.NewValue);
        }

        public static readonly RoutedEvent MapChangedEvent =
            EventManager.RegisterRoutedEvent("MapChanged", RoutingStrategy.Bubble,
                typeof(RoutedPropertyChangedEventHandler<NMMap>), typeof(WpfNovaView));

        public event RoutedPropertyChangedEventHandler<NMMap> MapChanged
        {
            add { AddHandler(MapChangedEvent, value); }
            remove { RemoveHandler(MapChangedEvent, value); }
        }

        protected virtual void OnMapChanged(NMMap oldValue, NMMap newValue)
        {
            RaiseEvent(new RoutedPropertyChangedEventArgs<NMMap>(oldValue, newValue) { RoutedEvent = MapChangedEvent });
        }

        #endregion

        #region IsPresentationMode Property

        /// <summary>In presentation mode the map is shown without selection, scroll bars or editing.</summary>
        public static readonly DependencyProperty IsPresentationModeProperty =
            DependencyProperty.Register("IsPresentationMode", typeof(bool), typeof(WpfNovaView),
            new PropertyMetadata(false, OnIsPresentationModeChanged));

        public bool IsPresentationMode
        {
            get { return (bool)GetValue(IsPresentationModeProperty); }
            set { SetValue(IsPresentationModeProperty, value); }
        }

        static void OnIsPresentationModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NovaView view = ((WpfNovaView)d).view;
            bool presenting = (bool)e.NewValue;
            // Editing ends whether presentation mode is entered or left.
            view.StopEditing();
            // The selection is cleared only when presentation mode is entered; leaving it does not
            // restore the selection.
            if (presenting) view.MapUI.GraphicsSelection.Clear();
            // Scroll bars are hidden while presenting and shown as needed otherwise.
            view.HorizontalScrollBarPolicy = view.VerticalScrollBarPolicy =
                presenting ? PowerGui.Controls.ScrollBarPolicy.AlwaysHidden : PowerGui.Controls.ScrollBarPolicy.WhenRequired;
        }

        #endregion

        /// <summary>
        /// Adds the suggested word as a child of the selected branch (or the root). The parameter
        /// is the word, or the word paired with its definitions, which become the child's note.
        /// </summary>
        void command_AddSuggestion_exec(object sender, ExecutedRoutedEventArgs e)
        {
            // A pair parameter is not a string, so word starts as null and is taken from the pair
            // below.
            string word = e.Parameter as string;
            string note = null;
            if (e.Parameter is KeyValuePair<string, WordDefinition[]>)
            {
                KeyValuePair<string, WordDefinition[]> pair = (KeyValuePair<string, WordDefinition[]>)e.Parameter;
                word = pair.Key;
                // The definitions become the note, one per line, e.g. two definitions give a
                // two-line note.
                note = string.Join(Environment.NewLine, Array.ConvertAll(pair.Value, d => d.Definition));
            }
            // Null or empty words add nothing; AddChild also returns null when the map has no
            // root.
            if (!string.IsNullOrEmpty(word)) view.AddChild(word, note);
        }

        void command_AddSuggestion_can(object sender, CanExecuteRoutedEventArgs e)
        {
            // The command is disabled without a map and in presentation mode.
            e.CanExecute = Map != null && !IsPresentationMode;
        }

        public bool CanNavigateTo(SearchResultDescriptor result)
        {
            return view.CanNavigateTo(result);
        }

        public void NavigateTo(SearchResultDescriptor result)
        {
            view.NavigateTo(result);
        }

        public bool Select(string branchText)
        {
            return view.Select(branchText);
        }

        public void FocusView()
        {
            // The host is focused first so WPF keyboard focus moves into it, then the Windows
            // Forms view inside it takes focus.
            host.Focus();
            view.Focus();
        }

        public void StartEditing()
        {
            view.StartEditing();
        }

        public void StopEditing()
        {
            view.StopEditing();
        }
    }
}
