/*
 * Hosts a Windows Forms PropertyGrid inside WPF so that XAML can bind its settings. Each
 * dependency property is mirrored onto the grid by a static changed callback. The host also
 * subscribes to PropertyChanged on the selected objects and refreshes the grid when they change.
 * When the user edits a value in the grid, the host re-assigns SelectedObject so that bindings see
 * the selection again. The grid's own help pane and toolbar start hidden and appear only when the
 * bool properties are set.
 */
using System;
using System.Windows.Forms.Integration;
using System.Windows.Forms;
using System.Windows;
using System.ComponentModel;
using System.Linq;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.WpfUtility.PropertyGridWinFormsHost
{
    public class PropertyGridWinFormsHost : WindowsFormsHost
    {
        /// <summary>
        /// A changed callback runs only when a value really changes. Until a property is set, the
        /// grid keeps whatever it already has, including the help pane and toolbar that the
        /// constructor hides.
        /// </summary>
        public static readonly DependencyProperty SelectedObjectProperty = DependencyProperty.Register("SelectedObject", typeof(object), typeof(PropertyGridWinFormsHost), new PropertyMetadata(SelectedObjectPropertyChanged));
        public static readonly DependencyProperty SelectedObjectsProperty = DependencyProperty.Register("SelectedObjects", typeof(object[]), typeof(PropertyGridWinFormsHost), new PropertyMetadata(SelectedObjectsPropertyChanged));
        public static readonly DependencyProperty IsHelpVisibleProperty = DependencyProperty.Register("IsHelpVisible", typeof(bool), typeof(PropertyGridWinFormsHost), new PropertyMetadata(IsHelpVisiblePropertyChanged));
        public static readonly DependencyProperty IsToolbarVisibleProperty = DependencyProperty.Register("IsToolbarVisible", typeof(bool), typeof(PropertyGridWinFormsHost), new PropertyMetadata(IsToolbarVisiblePropertyChanged));
        public static readonly DependencyProperty SiteProperty = DependencyProperty.Register("Site", typeof(ISite), typeof(PropertyGridWinFormsHost), new PropertyMetadata(SitePropertyChanged));
        public static readonly DependencyProperty PropertySortProperty = DependencyProperty.Register("PropertySort", typeof(PropertySort), typeof(PropertyGridWinFormsHost), new PropertyMetadata(PropertySortPropertyChanged));
        public static readonly DependencyProperty BrowsableAttributesProperty = DependencyProperty.Register("BrowsableAttributes", typeof(AttributeCollection), typeof(PropertyGridWinFormsHost), new PropertyMetadata(BrowsableAttributesPropertyChanged));
        /// <summary>
        /// The same instance as Child; the callbacks reach it through the PropertyGrid property,
        /// which casts Child back.
        /// </summary>
        private PropertyGrid _childPropertyGrid;

        public PropertyGridWinFormsHost()
        {
            _childPropertyGrid = new PropertyGrid();
            // The grid must be the Child before any callback runs, since callbacks read it through
            // Child rather than the field.
            Child = _childPropertyGrid;

            //we will implement these features manually
            _childPropertyGrid.HelpVisible = false;
            // These match the false defaults of IsHelpVisible and IsToolbarVisible, so the grid
            // and the bound values agree from the start.
            _childPropertyGrid.ToolbarVisible = false;
            // Ties user edits in the grid back to the SelectedObject dependency property.
            _childPropertyGrid.PropertyValueChanged += PropertyGridWinFormsHost_PropertyValueChanged;
            // Keeps WPF keyboard focus off the host element itself.
            Focusable = false;
        }


        //this executes when a USER edits a value of a ControlModel in the PG
        private void PropertyGridWinFormsHost_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            //we need to "reselect" the object so the EditorsViewModel can rebuilt the list of ControlModel's
            var selected = _childPropertyGrid.SelectedObject;
            // Setting a dependency property to its current value raises no change. Clearing it
            // first makes SelectedObjectPropertyChanged run twice: it unhooks the object and
            // clears the grid, then re-assigns and re-hooks the same object.
            if (_childPropertyGrid.SelectedObjects.Length == 1)
                SelectedObject = null;
            SelectedObject = selected;
        }

        private void SelectionPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A Node that is previewing a property change refreshes the grid only for "Size"; a
            // change to any other property on it is ignored. Senders that are not a Node always
            // refresh.
            if (sender is Node && ((Node)sender).PreviewingPropertyChange)
            {
                if (e.PropertyName.Equals("Size"))
                {
                   // Do not return, wee need to update for size changes.
                }
                else
                {
                    return;
                }
            }

            // Redraws the grid so it shows the object's current property values.
            _childPropertyGrid.Refresh();
        }

        public object SelectedObject
        {
            get { return GetValue(SelectedObjectProperty); }
            set { SetValue(SelectedObjectProperty, value); }
        }

        /// <summary>
        /// Keeps exactly one PropertyChanged subscription, on whatever single object the grid
        /// shows.
        /// </summary>
        private static void SelectedObjectPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var pgFormsHost = sender as PropertyGridWinFormsHost;

            if (pgFormsHost == null)
                return;

            // Unhooks the object the grid currently holds rather than e.OldValue. This also
            // catches an object that was selected through SelectedObjects.
            if (pgFormsHost.PropertyGrid.SelectedObject is INotifyPropertyChanged)
                ((INotifyPropertyChanged)pgFormsHost.PropertyGrid.SelectedObject).PropertyChanged -= pgFormsHost.SelectionPropertyChanged;

            // The grid now owns the selection; the subscription below follows this new value.
            pgFormsHost.PropertyGrid.SelectedObject = e.NewValue;

            if (e.NewValue is INotifyPropertyChanged)
                ((INotifyPropertyChanged)e.NewValue).PropertyChanged += pgFormsHost.SelectionPropertyChanged;
        }

        public object[] SelectedObjects
        {
            get { return (object[])GetValue(SelectedObjectsProperty); }
            set { SetValue(SelectedObjectsProperty, value); }
        }

        private static void SelectedObjectsPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var pgFormsHost = sender as PropertyGridWinFormsHost;

            if (pgFormsHost == null)
                return;

            // Unhooks every object the grid holds before replacing the set, so no old object keeps
            // refreshing the grid.
            foreach (var _object in pgFormsHost.PropertyGrid.SelectedObjects.Where(_object => _object is INotifyPropertyChanged))
            {
                ((INotifyPropertyChanged)_object).PropertyChanged -= pgFormsHost.SelectionPropertyChanged;
            }

            pgFormsHost.PropertyGrid.SelectedObjects = (object[])e.NewValue;

            // Reads the grid's array back after assigning it, so the hooks follow what the grid
            // actually shows.
            foreach (var _object in pgFormsHost.PropertyGrid.SelectedObjects.Where(_object => _object is INotifyPropertyChanged))
            {
                ((INotifyPropertyChanged)_object).PropertyChanged += pgFormsHost.SelectionPropertyChanged;
            }
        }

        public bool IsHelpVisible
        {
            get { return (bool)GetValue(IsHelpVisibleProperty); }
            set { SetValue(IsHelpVisibleProperty, value); }
        }

        /// <summary>
        /// A bool property always holds a value, so the unboxing cast cannot meet null.
        /// </summary>
        private static void IsHelpVisiblePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var pgFormsHost = sender as PropertyGridWinFormsHost;

            if (pgFormsHost == null)
                return;

            pgFormsHost.PropertyGrid.HelpVisible = (bool)e.NewValue;
        }

        public bool IsToolbarVisible
        {
            get { return (bool)GetValue(IsToolbarVisibleProperty); }
            set { SetValue(IsToolbarVisibleProperty, value); }
        }

        private static void IsToolbarVisiblePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var pgFormsHost = sender as PropertyGridWinFormsHost;

            if (pgFormsHost == null)
                return;

            pgFormsHost.PropertyGrid.ToolbarVisible = (bool)e.NewValue;
        }

        public ISite Site
        {
            get { return (ISite)GetValue(SiteProperty); }
            set { SetValue(SiteProperty, value); }
        }

        private static void SitePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var pgFormsHost = sender as PropertyGridWinFormsHost;

            if (pgFormsHost == null)
                return;

            // Passes the site to the grid, for example so editors can reach services through it.
            pgFormsHost.PropertyGrid.Site = (ISite)e.NewValue;
        }

        public PropertySort PropertySort
        {
            get { return (PropertySort)GetValue(PropertySortProperty); }
            set { SetValue(PropertySortProperty, value); }
        }

        private static void PropertySortPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var pgFormsHost = sender as PropertyGridWinFormsHost;

            if (pgFormsHost == null)
                return;

            // For example, PropertySort.Alphabetical drops the category headings, and Categorized
            // groups the properties under them.
            pgFormsHost.PropertyGrid.PropertySort = (PropertySort)e.NewValue;
        }

        public AttributeCollection BrowsableAttributes
        {
            get { return (AttributeCollection)GetValue(BrowsableAttributesProperty); }
            set { SetValue(BrowsableAttributesProperty, value); }
        }

        private static void BrowsableAttributesPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var pgFormsHost = sender as PropertyGridWinFormsHost;

            if (pgFormsHost == null)
                return;

            pgFormsHost.PropertyGrid.BrowsableAttributes = (AttributeCollection)e.NewValue;
        }

        /// <summary>
        /// Reads the grid from Child with an "as" cast; it yields null if Child holds any other
        /// control.
        /// </summary>
        private PropertyGrid PropertyGrid { get { return Child as PropertyGrid; } }
    }
}
