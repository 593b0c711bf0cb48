/*
 * View model that wraps a ParameterDescriptorTree and adds a debounced text search over it. Each
 * change to SearchCriteria restarts a one-shot 1.5 second timer. When the timer fires, the search
 * runs on the UI dispatcher and either filters the tree by the criteria split on single dots or
 * removes the filter. Selection changes in the tree are forwarded through SelectedItemChanged.
 * Dispose detaches the tree and timer handlers and nulls the tree, so a timer callback that is
 * already queued skips the search.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using System.Timers;
using System.Windows.Controls;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Design;
using Obtanix.ToolKit.Design.ParameterTree;
using static Obtanix.ToolKit.Design.ParameterTree.DelimitedNameTree;
using Obtanix.ToolKit.Tool;
using Application = System.Windows.Application;

namespace Obtanix.ToolKit.WpfUtility
{
  public class SearchableParameterTreeViewModel : INotifyPropertyChanged, IDisposable
  {
    /// <summary>
    /// Debounce delay in milliseconds: a search runs only after 1500 ms pass with no further edits
    /// to SearchCriteria.
    /// </summary>
    const int SearchTimeout = 1500;
    /// <summary>
    /// _previousSearchCriteria holds the text of the last search that actually ran, and
    /// CanClearSearchCriteria compares the current text against it.
    /// </summary>
    string _searchCriteria, _previousSearchCriteria;
    Timer _searchTimer;

    public SearchableParameterTreeViewModel(IEnumerable<IParameterDescriptor> parameterDescriptors)
    {
      ParameterTree = new ParameterDescriptorTree(parameterDescriptors);
      ParameterTree.SelectedItemChanged += ParameterTreeSelectedItemChanged;
      InitializeSearchTimer();
    }

    public SearchableParameterTreeViewModel(
      IEnumerable<IParameterDescriptor> parameterDescriptors,
      IParameterTreeNodeFactory folderLeafFactory,
      Func<IParameterDescriptor, IParameterTreeNodeFactory> createLeafFactory,
      DataTemplateSelector dataTemplateSelector)
    {
      ParametersDataTemplateSelector = dataTemplateSelector;
      ParameterTree = new ParameterDescriptorTree(parameterDescriptors, folderLeafFactory, createLeafFactory);
      ParameterTree.SelectedItemChanged += ParameterTreeSelectedItemChanged;
      InitializeSearchTimer();
    }

    public void Dispose()
    {
      ParameterTree.SelectedItemChanged -= ParameterTreeSelectedItemChanged;
      ParameterTree = null;
      _searchTimer.Elapsed -= SearchTimerElapsed;
      _searchTimer = null;
    }

    public event Action SelectedItemChanged;
    public event PropertyChangedEventHandler PropertyChanged;

    public ParameterDescriptorTree ParameterTree { get; private set; }

    public DataTemplateSelector ParametersDataTemplateSelector { get; }

    public TreeNode SelectedItem { get { return ParameterTree.SelectedItem; } }

    public IParameterDescriptor SelectedParameterDescriptor
    {
      get
      {
        if (SelectedItem != null)
        {
          // The cast assumes every selectable node in the tree is a ParameterDescriptorTreeNode.
          return ((ParameterDescriptorTreeNode)SelectedItem).ParameterDescriptor;
        }
        return null;
      }
    }

    public void SetSelectedItem(ParameterDescriptor parameterDescriptor)
    {
      ParameterTree.SetSelectedItem(parameterDescriptor);
      // The selection is made on the tree first, then PropertyChanged for SelectedItem lets
      // bindings read the new node.
      SignalPropertyChanged(() => SelectedItem);
    }

    public string SearchCriteria
    {
      get { return _searchCriteria; }
      set
      {
        // Stopping then starting the timer restarts the countdown. Typing "abc" quickly therefore
        // leads to one search 1500 ms after the last character, not three.
        _searchTimer.Stop();
        _searchCriteria = value;
        SignalPropertyChanged(() => SearchCriteria);
        SignalPropertyChanged(() => CanClearSearchCriteria);
        _searchTimer.Start();
      }
    }

    public bool CanClearSearchCriteria
    {
      // True only when the box is non-empty and its current text has already been searched. For
      // example, after searching "a.b" and then typing "a.bc", it stays false until the timer
      // fires.
      get { return !string.IsNullOrEmpty(SearchCriteria) && SearchCriteria == _previousSearchCriteria; }
    }

    public void Search()
    {
      // The pattern splits on a dot with no dot on either side. "Motor.Speed" gives
      // {"Motor","Speed"}, while "a..b" stays one piece.
      if (!string.IsNullOrEmpty(SearchCriteria))
        ParameterTree.FilterUsingCriteria(Regex.Split(SearchCriteria, @"(?<!\.)\.(?!\.)"));
      else
        ParameterTree.RemoveFilter();

      // Recording the searched text after filtering makes CanClearSearchCriteria true for that
      // text.
      _previousSearchCriteria = SearchCriteria;
      SignalPropertyChanged(() => CanClearSearchCriteria);
    }

    public void ClearSearchCriteria()
    {
      // Going through the setter also restarts the timer, so an empty-criteria search, which
      // removes the filter again, follows 1500 ms later.
      SearchCriteria = string.Empty;
      ParameterTree.RemoveFilter();
      _previousSearchCriteria = string.Empty;
    }

    public void CollapseAll()
    {
      ParameterTree.CollapseAll();
    }

    public void ExpandAll()
    {
      ParameterTree.ExpandAll();
    }

    /// <summary>
    /// Passes the lambda naming the property to Notify, and does nothing when no handler is
    /// subscribed.
    /// </summary>
    void SignalPropertyChanged(Expression<Func<object>> property)
    {
      if (PropertyChanged != null)
        PropertyChanged.Notify(property);
    }

    void ParameterTreeSelectedItemChanged()
    {
      SelectedItemChanged?.Invoke();
    }

    void InitializeSearchTimer()
    {
      _searchTimer = new Timer();
      _searchTimer.Interval = SearchTimeout;
      _searchTimer.Elapsed += SearchTimerElapsed;
      // AutoReset false makes the timer fire once per start, so each burst of edits yields a
      // single search.
      _searchTimer.AutoReset = false;
    }

    void SearchTimerElapsed(object sender, ElapsedEventArgs e)
    {
      // Elapsed runs on a thread-pool thread, so the search is marshalled to the application
      // dispatcher. The null check skips it once Dispose has cleared the tree.
      _searchTimer.Stop();
      Application.Current.Dispatcher.BeginInvoke(
        (Action)(() => { if (ParameterTree != null) Search(); }));
    }
  }
}
