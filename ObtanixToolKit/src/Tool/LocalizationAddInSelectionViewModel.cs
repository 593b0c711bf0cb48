/*
 * Builds one selectable entry per available add-in name and marks the entry whose name equals the
 * current selection. The selection is never stored: SelectedAddIn scans the list for the first
 * entry with IsSelected set. Each entry holds a delegate back to this object's
 * CanCommitSelectedAddIn, so item-level bindings can ask whether the dialog may commit.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using Obtanix.ToolKit.WpfUtility;

namespace Obtanix.ToolKit.Tool
{
    public class LocalizationAddInSelectionViewModel : DialogViewModel, System.ComponentModel.INotifyPropertyChanged
    {
        public ObservableCollection<LocalizationAddInViewModel> AvailableAddInsList { get; set; }

        public LocalizationAddInSelectionViewModel(Window view, Window owner, string selectedAddIn, string[] availableAddIns)
            : base(view, owner)
        {
            AvailableAddInsList = new ObservableCollection<LocalizationAddInViewModel>();


            foreach (var addInName in availableAddIns)
            {
                // Uses plain string equality, so if the name appears twice, both entries start
                // selected. If no name matches, nothing is selected.
                AvailableAddInsList.Add(new LocalizationAddInViewModel(addInName, addInName == selectedAddIn, CanCommitSelectedAddIn));
            }
        }

        public LocalizationAddInViewModel SelectedAddIn
        {
            get
            {
                // Recomputed on every read; returns null when no entry is selected, and only the
                // first one if several are.
                return AvailableAddInsList.FirstOrDefault(item => item.IsSelected);
            }
        }

        /// <summary>
        /// False until at least one entry has IsSelected set, for example when selectedAddIn
        /// matched none of the available names.
        /// </summary>
        public bool CanCommitSelectedAddIn()
        {
            return SelectedAddIn != null;
        }

        #region Notifications

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public void SignalPropertyChanged(Expression<Func<object>> property)
        {
            PropertyChanged.Notify(property);
        }
               
        #endregion

        /// <summary>
        /// This class represents a single add-in name with a boolean value that represents whether or not it is selected.
        /// </summary>
        public class LocalizationAddInViewModel
        {
            private Func<bool> _canCommitSelectedAddIn;

            public LocalizationAddInViewModel(string addInName, bool isCurrentlySelected, Func<bool> CanCommitSelectedAddIn)
            {
                IsSelected = isCurrentlySelected;
                Name = addInName;
                _canCommitSelectedAddIn = CanCommitSelectedAddIn;
            }

            /// <summary>
            /// Returns the name of the add-in.
            /// </summary>
            public string Name { get; private set; }
            /// <summary>
            /// Indicates whether or not this particular add-in is selected.
            /// </summary>
            public bool IsSelected { get; set; }

            /// <summary>
            /// The delegate is the parent's method, so the result reflects the parent list's state
            /// at the moment of the call, not at construction.
            /// </summary>
            public bool CanCommitSelectedAddIn()
            {
                return _canCommitSelectedAddIn.Invoke();
            }
        }

    }
}
