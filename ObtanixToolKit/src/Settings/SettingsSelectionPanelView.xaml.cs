/*
 * Lists a document's settings groups as selectable items and reports whether the current choice is
 * valid. Each group item raises a change notification when IsSelected is set. The panel view model
 * uses that notification to keep at most one group selected when the document disallows group
 * combinations, and then signals the new validity. Subscribers to SelectionChanged get the
 * validity as soon as they subscribe and after every change, and WPF is asked to requery command
 * states.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Input;
using Obtanix.Sid;

namespace Obtanix.ToolKit.Settings
{
  public partial class SettingsSelectionPanelView : UserControl
  {
    public SettingsSelectionPanelView()
    {
      InitializeComponent();
    }
  }

  public class SettingsSelectionPanelViewModel
  {
    public class GroupViewModel : INotifyPropertyChanged
    {
      public GroupViewModel(Sid.Descriptors.GroupDescriptor groupDescriptor)
      {
        GroupDescriptor = groupDescriptor;
      }

      public string Name { get { return GroupDescriptor.Name; } }

      private bool _isSelected;
      public bool IsSelected
      {
        get { return _isSelected; }
        // The notification is raised on every set, even when the value does not change.
        set
        {
          _isSelected = value;
          if (PropertyChanged != null)
          {
            PropertyChanged(this, new PropertyChangedEventArgs("IsSelected"));
          }
        }
      }

      public Sid.Descriptors.GroupDescriptor GroupDescriptor { get; private set; }

      public event PropertyChangedEventHandler PropertyChanged;
    }

    ISidDocument _sidDocument;
    bool _allSettingsSelected;

    public SettingsSelectionPanelViewModel(Obtanix.Sid.ISidDocument sidDocument)
    {
      var groupViewModels = new List<GroupViewModel>();

      foreach (Sid.Descriptors.GroupDescriptor groupDesc in sidDocument.GroupDescriptors.Values)
      {
        var groupVM = new GroupViewModel(groupDesc);
        groupViewModels.Add(groupVM);
        groupVM.PropertyChanged += new PropertyChangedEventHandler(ListViewItemSelectionChanged);
      }

      Groups = groupViewModels;
      _sidDocument = sidDocument;
      // This must come after _sidDocument is assigned, because AllowMultiGroupSelection reads it;
      // all settings start selected only when combinations are allowed.
      AllSettingsSelected = AllowMultiGroupSelection;
    }

    public bool AllSettingsSelected
    {
      get { return _allSettingsSelected; }
      set
      {
        _allSettingsSelected = value;
        SignalSelectionChanged();
      }
    }

    public IEnumerable<GroupViewModel> Groups { get; private set; }

    /// <summary>
    /// While AllSettingsSelected is true this returns an empty array, whichever groups are ticked;
    /// otherwise it returns the ticked groups in Groups order.
    /// </summary>
    public ICollection<Sid.Descriptors.GroupDescriptor> SelectedGroups { get
    {
      return AllSettingsSelected ? new Sid.Descriptors.GroupDescriptor[0]
        : Groups.Where(group => group.IsSelected).Select(group => group.GroupDescriptor).ToArray();
    } }

    public bool AllowMultiGroupSelection { get { return _sidDocument.AllowSettingsGroupCombinations; } }

    protected bool IsValidSelection
    {
      // For example, when combinations are disallowed and AllSettingsSelected is true,
      // SelectedGroups is empty, so the selection is invalid.
      get { return (AllowMultiGroupSelection && AllSettingsSelected) || SelectedGroups.Count > 0; }
    }

    Action<bool> _selectionChanged;
    public event Action<bool> SelectionChanged
    {
      // The whole delegate is invoked after adding, so the new handler gets the current validity
      // at once and earlier handlers are called again.
      add
      {
        _selectionChanged += value;
        _selectionChanged(IsValidSelection);
      }
      remove { _selectionChanged -= value; }
    }

    void ListViewItemSelectionChanged(object sender, PropertyChangedEventArgs e)
    {
      // Ticking one group clears the others when combinations are disallowed. Each cleared group
      // re-enters this handler with IsSelected false, which skips this loop but still signals a
      // change.
      if (!AllowMultiGroupSelection &&
        e.PropertyName.Equals("IsSelected") &&
        ((GroupViewModel)sender).IsSelected)
      {
        foreach (GroupViewModel group in Groups)
        {
          if (group != sender)
          {
            group.IsSelected = false;
          }
        }
      }

      SignalSelectionChanged();
    }

    void SignalSelectionChanged()
    {
      // Before anyone subscribes, the delegate is null and nothing is invoked.
      _selectionChanged?.Invoke(IsValidSelection);

      // This asks WPF to re-evaluate command CanExecute states.
      CommandManager.InvalidateRequerySuggested();
    }
  }
}
