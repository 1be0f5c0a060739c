/*
 * A WPF find-and-replace window that runs searches on a background thread and fills an observable
 * result list on the UI thread. Changing the search term, the match-case flag or the selected
 * target sets a cancel flag if a search is running, then signals an AutoResetEvent. The worker
 * loop wakes, clears the list through a blocking Dispatcher.Invoke, runs a Searcher and queues
 * each hit back to the UI at background priority. Each hit's source filter gets one
 * reference-counted FilterTextChanged subscription, so an edited source has only its own hits
 * recomputed in place. Selecting a hit navigates through Navigator unless navigation is
 * suppressed, and the replace buttons call Replacer and then patch or rerun the list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using MineTro.Search;
using MineTro.Utils;

namespace MineTro.Find
{
  public partial class FindWindow : Window, INotifyPropertyChanged
  {
    /// <summary>
    /// Hits shown in the result list; the collection is created in the constructor and changed only
    /// by code running on the UI thread, either dispatcher callbacks from the worker or the event
    /// handlers below.
    /// </summary>
    public static readonly DependencyProperty ResultsProperty =
      DependencyProperty.Register("Results", typeof (ObservableCollection<SearchResultDescriptor>), typeof (FindWindow),
                                  new UIPropertyMetadata(null));

    public ObservableCollection<SearchResultDescriptor> Results
    {
      get { return (ObservableCollection<SearchResultDescriptor>) GetValue(ResultsProperty); }
      set { SetValue(ResultsProperty, value); }
    }

    public static readonly DependencyProperty SearchTermProperty =
      DependencyProperty.Register("SearchTerm", typeof (string), typeof (FindWindow),
                                  new
                                    PropertyMetadata(null, OnSearchTermChanged));

    public string SearchTerm
    {
      get { return (string) GetValue(SearchTermProperty); }
      set { SetValue(SearchTermProperty, value); }
    }

    /// <summary>
    /// Static property callback that forwards old and new values to the instance overload.
    /// </summary>
    private static void
      OnSearchTermChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var source = (FindWindow) d;

      source.OnSearchTermChanged((string) e.OldValue, (string) e.NewValue);
    }

    public static readonly RoutedEvent SearchTermChangedEvent =
      EventManager.RegisterRoutedEvent("SearchTermChangedEvent", RoutingStrategy.Bubble,
                                       typeof (RoutedPropertyChangedEventHandler<string>),
                                       typeof (FindWindow));

    public event RoutedPropertyChangedEventHandler<string> SearchTermChanged
    {
      add { AddHandler(SearchTermChangedEvent, value); }
      remove { RemoveHandler(SearchTermChangedEvent, value); }
    }

    /// <summary>
    /// Raises the routed event first, then hands the term to the worker thread.
    /// </summary>
    protected virtual void
      OnSearchTermChanged(string oldValue, string newValue)
    {
      var args =
        new RoutedPropertyChangedEventArgs<string>(oldValue, newValue);
      args.RoutedEvent = SearchTermChangedEvent;
      RaiseEvent(args);

      // The worker reads this volatile copy rather than the dependency property, because a
      // DependencyObject's GetValue is bound to the thread that owns it.
      _searchQuery = newValue;
      InvalidateSearch();
    }

    /// <summary>
    /// Fields marked volatile are written on the UI thread and read by the worker loop.
    /// </summary>
    private volatile bool _matchCase;
    /// <summary>
    /// Remembered so the Targets setter can reselect the same target by name when a new array
    /// arrives.
    /// </summary>
    private string _lastSelectedTargetName;
    private SearchTarget[] _targets;
    private volatile string _searchQuery;
    private volatile bool _searchActive;
    private volatile MineTro.Search.IFilter _searchTarget;

    /// <summary>
    /// A running search is told to stop queuing hits, then the worker is woken. The event stays set
    /// until the worker waits again, so several calls during one search collapse into a single
    /// rerun.
    /// </summary>
    private void InvalidateSearch()
    {
      if (_searchActive)
        _cancelSignal = true;
      _startSearchSignal.Set();
    }

    public static readonly DependencyProperty SearchTargetProperty =
      DependencyProperty.Register("SearchTarget", typeof(MineTro.Search.IFilter), typeof(FindWindow),
                                  new
                                    PropertyMetadata(null, OnSearchTargetChanged));

    public MineTro.Search.IFilter SearchTarget
    {
      get { return (MineTro.Search.IFilter)GetValue(SearchTargetProperty); }
      set { SetValue(SearchTargetProperty, value); }
    }

    private static void
      OnSearchTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var source = (FindWindow)d;

      source.OnSearchTargetChanged((MineTro.Search.IFilter)e.OldValue, (MineTro.Search.IFilter)e.NewValue);
    }

    public static readonly RoutedEvent SearchTargetChangedEvent =
      EventManager.RegisterRoutedEvent("SearchTargetChangedEvent", RoutingStrategy.Bubble,
                                       typeof(RoutedPropertyChangedEventHandler<MineTro.Search.IFilter>),
                                       typeof(FindWindow));

    public event RoutedPropertyChangedEventHandler<MineTro.Search.IFilter> SearchTargetChanged
    {
      add { AddHandler(SearchTargetChangedEvent, value); }
      remove { RemoveHandler(SearchTargetChangedEvent, value); }
    }

    protected virtual void OnSearchTargetChanged(MineTro.Search.IFilter oldValue, MineTro.Search.IFilter newValue)
    {
      var args = new RoutedPropertyChangedEventArgs<MineTro.Search.IFilter>(oldValue, newValue);
      args.RoutedEvent = SearchTargetChangedEvent;
      RaiseEvent(args);

      // Cancel and signal wrap the filter store, so the next run picks up the new filter.
      if (_searchActive)
        _cancelSignal = true;
      _searchTarget = newValue;
      _startSearchSignal.Set();
    }

    public static readonly DependencyProperty EnableReplaceProperty =
      DependencyProperty.Register("EnableReplace", typeof(bool), typeof(FindWindow),
                                  new
                                    PropertyMetadata(false, OnEnableReplaceChanged));

    public bool EnableReplace
    {
      get { return (bool)GetValue(EnableReplaceProperty); }
      set { SetValue(EnableReplaceProperty, value); }
    }

    private static void
      OnEnableReplaceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var source = (FindWindow)d;

      source.OnEnableReplaceChanged((bool)e.OldValue, (bool)e.NewValue);
    }

    public static readonly RoutedEvent EnableReplaceChangedEvent =
      EventManager.RegisterRoutedEvent("EnableReplaceChangedEvent", RoutingStrategy.Bubble,
                                       typeof(RoutedPropertyChangedEventHandler<bool>),
                                       typeof(FindWindow));

    public event RoutedPropertyChangedEventHandler<bool> EnableReplaceChanged
    {
      add { AddHandler(EnableReplaceChangedEvent, value); }
      remove { RemoveHandler(EnableReplaceChangedEvent, value); }
    }

    protected virtual void OnEnableReplaceChanged(bool oldValue, bool newValue)
    {
      var args = new RoutedPropertyChangedEventArgs<bool>(oldValue, newValue);
      args.RoutedEvent = EnableReplaceChangedEvent;
      RaiseEvent(args);

      // The title names both actions while replace is enabled.
      if (EnableReplace)
        Title = string.Format("{0} / {1}", MsgStr.Find, MsgStr.Replace);
      else
        Title = MsgStr.Find;
    }

    /// <summary>
    /// Plain CLR property backed by a volatile field; any assignment, even of the same value,
    /// restarts the search.
    /// </summary>
    public bool MatchCase
    {
      get { return _matchCase; }
      set
      {
        _matchCase = value;
        InvalidateSearch();
      }
    }

    /// <summary>
    /// Auto-reset, so each WaitOne in the worker consumes exactly one pending signal.
    /// </summary>
    private AutoResetEvent
      _startSearchSignal = new AutoResetEvent(false);

    /// <summary>
    /// Receives result selections; while null, selecting a hit does nothing.
    /// </summary>
    public MineTro.Search.ISearchResultNavigator Navigator { get; set; }

    public FindWindow()
    {
      InitializeComponent();

      Title = MsgStr.Find;
      Results = new ObservableCollection<SearchResultDescriptor>();

      DataContext = this;

      // A background thread does not keep the process alive, which matters because the worker
      // loops on WaitOne with no exit.
      var searchThread = new Thread(SearchWorker) {IsBackground = true, Priority = ThreadPriority.BelowNormal, Name = "SearchThread"};
      searchThread.Start();
    }

    /// <summary>
    /// Nesting counter; any value above zero stops result selection from navigating.
    /// </summary>
    private int _supressNavigation;
    /// <summary>
    /// Set from the UI thread when a running search is stale, cleared by the worker when that run
    /// ends.
    /// </summary>
    private bool _cancelSignal;

    /// <summary>
    /// Assigning the same array does nothing. Otherwise the entry whose TargetName matches the last
    /// chosen one is selected, or else the first entry; an empty array leaves the selection alone.
    /// Setting SelectedItem raises listBoxTargets_SelectionChanged, which may start a search.
    /// </summary>
    public SearchTarget[] Targets
    {
      get { return _targets; }
      set
      {
        if (this._targets == value)
          return;

        this._targets = value;
        OnPropertyChanged("Targets");

        bool selectedTargetWasFound = false;

        foreach(SearchTarget entry in Targets)
          if (entry.TargetName == _lastSelectedTargetName)
          {
            listBoxTargets.SelectedItem = entry;
            selectedTargetWasFound = true;
            break;
          }
        
        if (!selectedTargetWasFound && Targets.Length > 0)
          listBoxTargets.SelectedItem = Targets[0];
      }
    }

    /// <summary>
    /// A do-while, so the first pass runs at startup; with no query yet it goes straight to
    /// waiting. The query and options are copied once per run, so later changes only take effect on
    /// the next run.
    /// </summary>
    private void SearchWorker()
    {
      var dispatcherOperations = new List<DispatcherOperation>();

      do
      {
        _searchActive = true;
        string query = _searchQuery;
        SearchOptions searchOptions = (_matchCase) ? SearchOptions.CaseSenitive : SearchOptions.None;

        try
        {
          // Aborts UI additions still queued from the previous run, so they cannot land after the
          // list is cleared.
          JoinPendingOperations(dispatcherOperations, true);
          // In a do-while, continue jumps to the WaitOne condition; the finally block still runs.
          if (String.IsNullOrEmpty(query))
            continue;

          // Invoke blocks until the UI has cleared the list and dropped its listeners, so every
          // later addition follows the clear.
          Dispatcher.Invoke(DispatcherPriority.Normal, (SimpleAction)(() =>
            {
              foreach (SearchResultDescriptor descriptor in Results)
                RemoveTextChangedListener(descriptor.SourceObject);

              Results.Clear();
            }));

          var results = new Searcher(query, _searchTarget, searchOptions).Results;

          foreach (SearchResultDescriptor entry in results)
          {
            // Cancellation is checked once per hit; remaining hits are simply not queued.
            if (_cancelSignal)
              break;

            // Background priority lets input and rendering go first; the operations are kept so
            // they can be awaited or aborted.
            dispatcherOperations.Add(Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action<SearchResultDescriptor>) (obj =>
              {
                AddTextChangedListener(obj.SourceObject);
                Results.Add((SearchResultDescriptor) obj);
              }
            ), entry));
          }
        }
        finally
        {
          // Waits for this run's additions to finish unless a cancel arrived, in which case they
          // are aborted; either way the next run starts after them.
          JoinPendingOperations(dispatcherOperations, false);

          if (_cancelSignal)
            _cancelSignal = false;

          _searchActive = false;
        }
      }
      while (_startSearchSignal.WaitOne());
    }

    private Dictionary<MineTro.Search.IFilter, int> _observedFilter = new Dictionary<MineTro.Search.IFilter, int>();

    /// <summary>
    /// The count per filter is the number of listed hits from that filter, so it is subscribed
    /// once. Three hits from one filter give a count of 3, and removing two keeps the subscription.
    /// </summary>
    private void AddTextChangedListener(MineTro.Search.IFilter filter)
    {
      if (!_observedFilter.ContainsKey(filter))
      {
        filter.FilterTextChanged += filter_FilterTextChanged;
        _observedFilter[filter] = 1;
      }
      else
        _observedFilter[filter]++;
    }

    /// <summary>
    /// Unsubscribes only when the last hit from the filter goes; an unknown filter is ignored.
    /// </summary>
    private void RemoveTextChangedListener(MineTro.Search.IFilter filter)
    {
      if (_observedFilter.ContainsKey(filter))
      {
        if (_observedFilter[filter] == 1)
        {
          filter.FilterTextChanged -= filter_FilterTextChanged;
          _observedFilter.Remove(filter);
        }
        else
          _observedFilter[filter]--;
      }
    }

    private void SupressNavigation()
    {
      _supressNavigation++;
    }

    private void ResumeNavigation()
    {
      _supressNavigation--;
    }

    /// <summary>
    /// Recomputes the hits of a source whose text changed, skipped during replace because the
    /// replace handlers update the list themselves. The selected index is restored afterwards: if
    /// index 4 was selected and the list still has five or more items, index 4 is selected again.
    /// Suppression keeps that reselect from navigating.
    /// </summary>
    private void
      filter_FilterTextChanged(object sender, EventArgs e)
    {
      SupressNavigation();

      try
      {
        if (_isReplacing)
          return;

        int preSelectedIndex = listBoxResults.SelectedIndex;
        InvalidateFilter(sender as MineTro.Search.IFilter);
        if (preSelectedIndex != -1 && preSelectedIndex < Results.Count)
          listBoxResults.SelectedItem = Results[preSelectedIndex];
      }
      finally
      {
        ResumeNavigation();
      }
    }

    /// <summary>
    /// With abort true every unfinished operation is aborted; otherwise each is waited for unless a
    /// cancel was signalled. The list is emptied either way.
    /// </summary>
    private void JoinPendingOperations(List<DispatcherOperation> operations, bool abort)
    {
      foreach (DispatcherOperation operation in operations)
        if (operation.Status != DispatcherOperationStatus.Completed)
        {
          if (abort || _cancelSignal)
            operation.Abort();
          else
            operation.Wait();
        }

      operations.Clear();
    }

    /// <summary>
    /// Removes every hit from the filter, noting where the first one stood, reruns the search on
    /// that filter alone and inserts the new hits there. Reversing first keeps search order: hits
    /// A, B, C become C, B, A, and inserting each at index 2 leaves A, B, C from index 2. A filter
    /// that had no hits gets its new ones at the top.
    /// </summary>
    private void InvalidateFilter(MineTro.Search.IFilter filter)
    {
      List<SearchResultDescriptor>
        descriptorsToRemove = new List<SearchResultDescriptor>();
      int insertIndex = -1;

      foreach (SearchResultDescriptor descriptor in Results)
        if (descriptor.SourceObject == filter)
        {
          if (insertIndex == -1)
            insertIndex = Results.IndexOf(descriptor);
          descriptorsToRemove.Add(descriptor);
        }

      foreach (SearchResultDescriptor descriptorToRemove in descriptorsToRemove)
      {
        RemoveTextChangedListener(descriptorToRemove.SourceObject);
        Results.Remove(descriptorToRemove);
      }

      Searcher
        searcher = new Searcher(_searchQuery, filter, (_matchCase) ? SearchOptions.CaseSenitive : SearchOptions.None);
      List<SearchResultDescriptor>
        descriptorsToAdd = new List<SearchResultDescriptor>(searcher.Results);
      descriptorsToAdd.Reverse();

      foreach (SearchResultDescriptor descriptorToAdd in descriptorsToAdd)
      {
        AddTextChangedListener(descriptorToAdd.SourceObject);
        Results.Insert((insertIndex != -1) ? insertIndex : 0, descriptorToAdd);
      }
    }

    private void
      listBoxResults_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // Selection changes made by code under suppression do not navigate.
      if (_supressNavigation != 0)
        return;

      // Navigates only when a navigator is set, a hit is selected and the navigator accepts it.
      if (Navigator != null
        && listBoxResults.SelectedItem != null &&
          listBoxResults.SelectedItem is SearchResultDescriptor &&
          Navigator.CanNavigateTo((SearchResultDescriptor) listBoxResults.SelectedItem))
        Navigator.NavigateTo((SearchResultDescriptor) listBoxResults.SelectedItem);
    }

    protected void OnPropertyChanged(string name)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(name));
      }
    }

    #region INotifyPropertyChanged members

    public event PropertyChangedEventHandler PropertyChanged;

    #endregion

    private void listBoxTargets_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // Acts only when the chosen target's filter differs from the current one. The field is
      // written directly, so SearchTargetChanged is not raised.
      if (listBoxTargets.SelectedItem is SearchTarget && _searchTarget != (listBoxTargets.SelectedItem as SearchTarget).Filter)
      {
        _lastSelectedTargetName = (listBoxTargets.SelectedItem as SearchTarget).TargetName;
        _searchTarget = (listBoxTargets.SelectedItem as SearchTarget).Filter;
        InvalidateSearch();
      }
    }

    /// <summary>
    /// True while replacing, so text-change events caused by replacements do not trigger a refresh.
    /// </summary>
    private bool _isReplacing;

    /// <summary>
    /// Replaces the selected hit, passing every listed hit from the same source along to Replacer.
    /// It then drops that hit and its listener reference and reselects the same index, so removing
    /// index 2 of 5 selects what was index 3.
    /// </summary>
    private void buttonReplace_Click(object sender, RoutedEventArgs e)
    {
      _isReplacing = true;

      try
      {
        if (listBoxResults.SelectedItem is SearchResultDescriptor)
        {
          SearchResultDescriptor descriptor = (SearchResultDescriptor) listBoxResults.SelectedItem;
          if (descriptor.SourceObject is ISearchReplaceTarget)
          {
            List<SearchResultDescriptor>
              relativeDescriptors = GetRelatedSearchResults(descriptor);
            Replacer.Replace(descriptor.SourceObject as ISearchReplaceTarget, descriptor, textBoxReplace.Text,
                             relativeDescriptors);

            int preSelectedIndex = listBoxResults.SelectedIndex;
            Results.Remove(descriptor);
            RemoveTextChangedListener(descriptor.SourceObject);
            if (preSelectedIndex < listBoxResults.Items.Count)
              listBoxResults.SelectedIndex = preSelectedIndex;
          }
        }
      }
      finally
      {
        _isReplacing = false;
      }
    }

    /// <summary>
    /// Collects every listed hit whose source is the same object, the given descriptor included.
    /// </summary>
    private List<SearchResultDescriptor> GetRelatedSearchResults(SearchResultDescriptor descriptor)
    {
      var result = new List<SearchResultDescriptor>();
      foreach (SearchResultDescriptor res in Results)
        if (res.SourceObject == descriptor.SourceObject)
          result.Add(res);

      return result;
    }

    /// <summary>
    /// Replaces each hit from a replaceable source, then reruns the whole search instead of editing
    /// the list.
    /// </summary>
    private void buttonReplaceAll_Click(object sender, RoutedEventArgs e)
    {
      _isReplacing = true;

      try
      {
        foreach (SearchResultDescriptor descriptor in Results)
          if (descriptor.SourceObject is ISearchReplaceTarget)
            Replacer.Replace(descriptor.SourceObject as ISearchReplaceTarget, descriptor, textBoxReplace.Text,
                             GetRelatedSearchResults(descriptor));

        InvalidateSearch();
      }
      finally
      {
        _isReplacing = false;
      }
    }
  }
}
