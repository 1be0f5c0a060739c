/*
 * Shows word suggestions for the selected map branch, or for a typed search term, by querying a
 * word-suggest plugin on one long-lived background thread. Changes to SearchTerm, the selected
 * branch or the watched branch's text fill the shared _searchTerm and _exclude arrays, then either
 * start the thread or signal it to run again. Each pass filters the plugin's words and swaps them
 * into the Result collection on the UI thread. Hiding the panel suspends passes and showing it
 * replays one that was skipped. A button sends the selected suggestions, with definitions if
 * asked, to the document view as an AddSuggestion command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Threading;
using System.Collections.ObjectModel;
using MineTro.GUI.Plugins;
using MineTro.GUI;
using MineTro.Data;

namespace MineTro.Suggestorator {
  /// <summary>
  /// Interaction logic for SuggestoratorPanel.xaml
  /// </summary>
  public partial class SuggestoratorPanel : UserControl {
    /// <summary>
    /// Auto-reset, so each Set lets the worker run exactly one more pass before it blocks again.
    /// </summary>
    private AutoResetEvent _requerySignal = new AutoResetEvent(false);

    public SuggestoratorPanel() {
      InitializeComponent();
      // Each panel gets its own collection, since the property is registered without a default
      // value.
      this.Result = new ObservableCollection<string>();
    }

    public static readonly DependencyProperty ResultProperty =
        DependencyProperty.Register("Result", typeof(ObservableCollection<string>), typeof(SuggestoratorPanel));

    #region SearchTerm

    public static readonly DependencyProperty SearchTermProperty =
              DependencyProperty.Register("SearchTerm", typeof(string), typeof(SuggestoratorPanel), new PropertyMetadata(null, OnSearchTermChanged));

    public static readonly RoutedEvent SearchTermChangedEvent =
EventManager.RegisterRoutedEvent("SearchTermChangedEvent", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<string>), typeof(SuggestoratorPanel));

    private Thread _searchThread;
    /// <summary>
    /// Replaced as whole arrays by the UI thread and read by the worker; the worker copies them
    /// into fresh lists before each query.
    /// </summary>
    private volatile string[] _searchTerm;
    private volatile string[] _exclude;
    private IWordSuggest _suggestPlugin = null;

    void Search(string term) {
      List<string> sl = new List<string>();
      // A null or empty term gives an empty term list, which is how a query is cleared.
      if (!String.IsNullOrEmpty(term)) sl.Add(term);
      this.Search(sl, new List<string>());
    }

    NMMapBranch branch2Watch = null;
    private void Watch(NMMapBranch branch) {
      if (!PluginManager.IsWordSuggestPluginEnabled) return;
      // Drops the handler from the branch watched before, so text edits there no longer trigger
      // queries.
      if (branch2Watch != null) branch2Watch.EnclosedTextArea.TextChanged -= new EventHandler<Utils.GenericEventArgs<NMRichText>>(EnclosedTextArea_TextChanged);
      if (branch == null) {
        this.Search((string)null);
        return;
      }
      branch2Watch = branch;
      branch2Watch.EnclosedTextArea.TextChanged += new EventHandler<Utils.GenericEventArgs<NMRichText>>(EnclosedTextArea_TextChanged);
      this.Search(branch2Watch);
    }

    void Search(NMMapBranch branch) {
      if (!PluginManager.IsWordSuggestPluginEnabled) return;
      // A typed search term takes priority, so branch-driven queries are skipped while it is
      // non-empty.
      if (!String.IsNullOrEmpty(this.SearchTerm)) return;
      List<string> sl = new List<string>();
      sl.Add(branch.EnclosedTextArea.Text.String);
      List<string> ex = new List<string>();
      // Child texts become exclusions with spaces turned into underscores and duplicates dropped,
      // e.g. children "red apple", "red apple", "pear" give ["red_apple", "pear"].
      foreach (NMMapBranch child in branch.Children) {
        if (!ex.Contains(child.EnclosedTextArea.Text.String.Replace(' ', '_'))) {
          //replace " " with '_' in excluded words
          ex.Add(child.EnclosedTextArea.Text.String.Replace(' ', '_'));
        }
      }
      this.Search(sl, ex);
    }

    void EnclosedTextArea_TextChanged(object sender, Utils.GenericEventArgs<NMRichText> e) {
      if (branch2Watch != null && String.IsNullOrEmpty(SearchTerm)) this.Search(branch2Watch);
    }

    /// <summary>
    /// All searches end here; the exclusion list passed in is extended in place.
    /// </summary>
    void Search(List<string> searchTerm, List<string> exclude) {
      if (!PluginManager.IsWordSuggestPluginEnabled) return;
      if (_suggestPlugin == null) _suggestPlugin = PluginManager.GetWordSuggest();
      this._searchTerm = searchTerm.ToArray();
      // Adding the terms to the exclusions keeps the searched word itself out of its own
      // suggestions.
      exclude.AddRange(searchTerm);
      this._exclude = exclude.ToArray();
      // Only the first call creates the thread; later calls just signal it, and it reads the
      // newest arrays on its next pass.
      if (_searchThread == null) {
        _searchThread = new Thread(new ThreadStart(delegate {
          do {
            // While suspended the pass is skipped and remembered; continue goes to the WaitOne
            // check, so the thread blocks until resumed or signalled.
            if (this._suspendSearch) {
              this._needResumeSearch = true;
              continue;
            }
            if (_suggestPlugin != null) {
              List<string> result = this._suggestPlugin.GetSuggestedWords(new List<string>(_searchTerm), new List<string>(_exclude));
              result.RemoveAll(delegate(string s) {
                // Drops empty words and exact matches of exclusions, which use underscores in
                // place of spaces like the plugin's words.
                if (String.IsNullOrEmpty(s) || Array.IndexOf(_exclude, s) != -1) return true;
                return false;
              });

              // Result is bound on the UI thread, so it is rebuilt there; the worker blocks until
              // that is done.
              this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Utils.SimpleAction(delegate {
                Result.Clear();
                foreach (string word in result) {
                  // Underscores become spaces for display, e.g. ["green_apple", "fruit", "fruit"]
                  // shows as "green apple" and one "fruit".
                  string processedResult = word.Replace('_', ' ');
                  //throw away duplicates.
                  if (!this.Result.Contains(processedResult)) Result.Add(processedResult);
                }
              }));
            }
          } while (_requerySignal.WaitOne());
        }));
        // A background thread does not keep the process alive when the application exits.
        _searchThread.IsBackground = true;
        _searchThread.Name = "SuggestoratorThread";
        _searchThread.Start();
      } else {
        _requerySignal.Set();
      }
    }

    public ObservableCollection<string> Result {
      get { return (ObservableCollection<string>)GetValue(ResultProperty); }
      set { SetValue(ResultProperty, value); }
    }
    public string SearchTerm {
      get { return (string)GetValue(SearchTermProperty); }
      set { SetValue(SearchTermProperty, value); }
    }

    private static void OnSearchTermChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
      SuggestoratorPanel o = (SuggestoratorPanel)d;
      o.OnSearchTermChanged((string)e.OldValue, (string)e.NewValue);
    }

    public event RoutedPropertyChangedEventHandler<string> SearchTermChanged {
      add { this.AddHandler(SearchTermChangedEvent, value); }
      remove { this.RemoveHandler(SearchTermChangedEvent, value); }
    }

    protected virtual void OnSearchTermChanged(string oldValue, string newValue) {
      RoutedPropertyChangedEventArgs<string> args = new RoutedPropertyChangedEventArgs<string>(oldValue, newValue);
      args.RoutedEvent = SearchTermChangedEvent;
      this.RaiseEvent(args);

      // Clearing the term returns the panel to suggestions for the watched branch; otherwise the
      // term is searched, and an empty one with no branch clears the query.
      if (String.IsNullOrEmpty(newValue) && branch2Watch != null) {
        this.Search(branch2Watch);
      } else {
        this.Search(newValue);
      }
    }

    #endregion

    #region SelectedBranch

    public static readonly DependencyProperty SelectedBranchProperty =
              DependencyProperty.Register("SelectedBranch", typeof(NMMapBranch), typeof(SuggestoratorPanel), new PropertyMetadata(null, OnSelectedBranchChanged));

    public static readonly RoutedEvent SelectedBranchChangedEvent =
EventManager.RegisterRoutedEvent("SelectedBranchChangedEvent", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<NMMapBranch>), typeof(SuggestoratorPanel));

    public NMMapBranch SelectedBranch {
      get { return (NMMapBranch)GetValue(SelectedBranchProperty); }
      set { SetValue(SelectedBranchProperty, value); }
    }

    private static void OnSelectedBranchChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
      SuggestoratorPanel o = (SuggestoratorPanel)d;
      o.OnSelectedBranchChanged((NMMapBranch)e.OldValue, (NMMapBranch)e.NewValue);
    }

    public event RoutedPropertyChangedEventHandler<NMMapBranch> SelectedBranchChanged {
      add { this.AddHandler(SelectedBranchChangedEvent, value); }
      remove { this.RemoveHandler(SelectedBranchChangedEvent, value); }
    }

    protected virtual void OnSelectedBranchChanged(NMMapBranch oldValue, NMMapBranch newValue) {
      RoutedPropertyChangedEventArgs<NMMapBranch> args = new RoutedPropertyChangedEventArgs<NMMapBranch>(oldValue, newValue);
      args.RoutedEvent = SelectedBranchChangedEvent;
      this.RaiseEvent(args);
      // The routed event is raised before the switch, and the new branch then becomes the watched
      // one and is queried.
      this.Watch(newValue);
    }

    #endregion

    void Button_Click(object sender, RoutedEventArgs e) {
      foreach (string suggestion in this.listBoxResult.SelectedItems) {
        if (String.IsNullOrEmpty(suggestion)) continue;
        object payload = (object)suggestion;
        // When definitions are asked for, the payload becomes the word paired with its definitions
        // from the plugin instead of the bare word.
        if (this.checkBoxIncludeDefinitions.IsChecked != null && this.checkBoxIncludeDefinitions.IsChecked.Value) {
          List<MineTro.GUI.Plugins.WordDefinition> defs = this._suggestPlugin.GetDefinitionsForWord(suggestion);
          payload = new KeyValuePair<string, MineTro.GUI.Plugins.WordDefinition[]>(suggestion, defs.ToArray());
        }
        MineTro.GUI.Commands.AddSuggestion.Execute(payload, this.GetWpfNovaView());
      }
    }

    public WpfNovaView GetWpfNovaView() {
      // Assumes the panel's topmost logical parent is a DocumentWindow whose docViewer contains
      // the view.
      DocumentWindow dw = this.GetTopParent(this) as DocumentWindow;
      return this.GetChildOfType(dw.docViewer, typeof(WpfNovaView)) as WpfNovaView;
    }

    /// <summary>
    /// Depth-first search of the visual tree that returns the first descendant whose type is
    /// exactly t (subclasses do not match), or null.
    /// </summary>
    public object GetChildOfType(DependencyObject obj, Type t) {
      for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++) {
        DependencyObject child = VisualTreeHelper.GetChild(obj, i);

        if (child.GetType() == t) {
          return child;
        }

        object o = GetChildOfType(child, t);
        if (o != null) {
          return o;
        }
      }
      return null;
    }

    public FrameworkElement GetTopParent(FrameworkElement element) {
      // Climbs logical parents until one is not a FrameworkElement, returning the last element
      // reached.
      if (!(element.Parent is FrameworkElement)) return element;
      return this.GetTopParent(element.Parent as FrameworkElement);
    }

    private void buttonGiveMeMore_Click(object sender, RoutedEventArgs e) {
      // Runs the last query again with the same arrays; if the thread has not started yet, the
      // signal stays set and gives it an extra pass after its first.
      this._requerySignal.Set();
    }

    volatile bool _suspendSearch = false;
    /// <summary>
    /// Set by the worker when it skips a pass while hidden, so ResumeSearch knows to replay it.
    /// </summary>
    bool _needResumeSearch = false;

    private void SuspendSearch() {
      this._suspendSearch = true;
    }

    private void ResumeSearch() {
      this._suspendSearch = false;
      if (this._needResumeSearch) {
        this._needResumeSearch = false;
        this._requerySignal.Set();
      }
    }

    private void root_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
      // Tied to visibility so no queries run while the panel is hidden.
      if (this.IsVisible) this.ResumeSearch(); else this.SuspendSearch();
    }

  }
}
