/*
 * A WPF container that lays out a parameter group's controls as stacked rows in a grid, adding one
 * auto-height grid row definition per element. Elements arrive two ways: through the Rows
 * dependency property, whose collection changes are mirrored into the grid, and through the view
 * model's ChildAdded and ChildRemoved events, which build elements with the presentation factory
 * and place them at the index the group descriptor reports. The _localAddRemove flag makes those
 * event handlers return early while the view itself is inserting or removing grid children.
 * Dispose detaches the view-model handlers and disposes disposable children; a removed row has its
 * data context and element disposed before it leaves the grid.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Media;

using Obtanix.ToolDesigner.Designers;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool.ParameterGroup
{
    /// <summary>
    /// Interaction logic for ParameterGroupView.xaml
    /// </summary>

    public partial class ParameterGroupView : IDisposable, IContainerView
    {
        private readonly ParameterGroupViewModel                        _parameterGroupViewModel;
        private readonly WpfPresentationFactory                         _presentationFactory;
        private readonly IServiceProvider                               _serviceProvider;
        private readonly IUserInteraction                               _userInteraction;
        /// <summary>
        /// True only around the view's own grid insertions and removals, including the events
        /// raised then, so re-entrant calls to AddVisualChild or RemoveVisualChild do nothing.
        /// </summary>
        private          bool                                           _localAddRemove;

        /// <summary>
        /// Lets the first render check that the group is tall enough for its rows; once set, later
        /// renders skip the check.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1805:DoNotInitializeUnnecessarily")]
        private          bool _initialResizePerformed = false;

        public event Action<FrameworkElement> VisualChildAdded;
        public event Action<FrameworkElement> VisualChildRemoved;
        public ParameterGroupView()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Chains to the default constructor so the XAML parts exist before the view-model handlers
        /// are attached; they stay attached until Dispose.
        /// </summary>
        public ParameterGroupView(ParameterGroupViewModel       parameterGroupViewModel,
                                  WpfPresentationFactory        presentationFactory,
                                  IServiceProvider              serviceProvider,
                                  IUserInteraction              userInteraction)
            : this()
        {
            _parameterGroupViewModel = parameterGroupViewModel;
            _presentationFactory = presentationFactory;
            _serviceProvider = serviceProvider;
            _userInteraction = userInteraction;

            AllowDrop = true;
            _parameterGroupViewModel.ChildAdded             += AddVisualChild;
            _parameterGroupViewModel.ChildRemoved           += RemoveVisualChild;
        }
        public void Dispose()
        {
            _parameterGroupViewModel.ChildAdded             -= AddVisualChild;
            _parameterGroupViewModel.ChildRemoved           -= RemoveVisualChild;

            foreach (FrameworkElement child in Children)
                if (child is IDisposable)
                    ((IDisposable)child).Dispose();
        }

        public  IEnumerable<FrameworkElement> ChildElements
        {
            get { return _rowsGrid.Children.Cast<FrameworkElement>(); }
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new ParameterGroupViewAutomationPeer(this);
        }

        public  ObservableCollection<FrameworkElement> Rows
        {
            get { return (ObservableCollection<FrameworkElement>)GetValue(RowsProperty); }
            set { SetValue(RowsProperty, value); }
        }

        public static readonly DependencyProperty RowsProperty =
            DependencyProperty.Register
            (
                "Rows",
                typeof(ObservableCollection<FrameworkElement>),
                typeof(ParameterGroupView),
                new PropertyMetadata
                (
                    OnRowsChanged
                )
            );

        /// <summary>
        /// Swapping the collection moves the change handler from the old collection to the new one,
        /// empties the grid, then appends each new row in collection order.
        /// </summary>
        private static void OnRowsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var instance = d as ParameterGroupView;

            if (e.OldValue != null)
            {
                ((ObservableCollection<FrameworkElement>)e.OldValue).CollectionChanged -= instance.RowsChanged;
                instance.ClearRows();
            }

            if (e.NewValue != null)
            {
                ((ObservableCollection<FrameworkElement>)e.NewValue).CollectionChanged += instance.RowsChanged;
                foreach (FrameworkElement row in instance.Rows)
                    instance.AddChild(row);
            }
        }

        internal void RowsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A moved row stays in the grid; only the grid rows follow the new order.
            if (e.Action == NotifyCollectionChangedAction.Move)
            {
                foreach (FrameworkElement row in Rows)
                    SetRow(row, Rows.IndexOf(row));
                InvalidateMeasure();
                return;
            }

            // A Replace carries both lists, so the old element is removed first and the new one is
            // appended at the end, not at the replaced position.
            if (e.OldItems != null)
            {
                foreach (FrameworkElement webItem in e.OldItems)
                    RemoveChild(webItem);
            }

            if (e.NewItems != null)
            {
                foreach (FrameworkElement webItem in e.NewItems)
                    AddChild(webItem);
            }

            // A Reset carries no item lists, so the whole grid is emptied instead.
            if (e.Action == NotifyCollectionChangedAction.Reset)
                ClearRows();
        }

        /// <summary>
        /// Always removes the current first child, since each RemoveChild call shortens the
        /// collection; the loop ends when it is empty.
        /// </summary>
        internal void ClearRows()
        {
            while (_rowsGrid.Children.Count > 0)
                RemoveChild((FrameworkElement)_rowsGrid.Children[0]);
        }
        /// <summary>
        /// Appends after the existing rows: with two children already present, the new one becomes
        /// the third and is put in grid row 2.
        /// </summary>
        internal void AddChild(FrameworkElement childComponent)
        {
            CreateRowDefinition(childComponent);

            _rowsGrid.Children.Add(childComponent);
            if (VisualChildAdded != null)
                VisualChildAdded(childComponent);

            SetRow(childComponent, ChildElements.Count() - 1);
            InvalidateMeasure();
        }

        /// <summary>
        /// Every row gets the same margin and a fixed 26-pixel height after its size and location
        /// bindings are cleared; each call also adds one auto-height row definition to the grid.
        /// </summary>
        private void CreateRowDefinition(FrameworkElement childComponent)
        {
            var parameterGroupRowView = childComponent as IParameterGroupRowView;
            if (parameterGroupRowView != null)
                parameterGroupRowView.ClearSizeLocationBindings();
            childComponent.Margin = new Thickness(1, 2, 1, 2);

            childComponent.Height = 26;

            var rowDefinition = new RowDefinition(); 
            rowDefinition.Height = GridLength.Auto; 
            _rowsGrid.RowDefinitions.Add(rowDefinition);
        }

        /// <summary>
        /// Returns early for elements not in the grid, which covers the case where
        /// RemoveVisualChild found no row whose Tag matched.
        /// </summary>
        private void RemoveChild(FrameworkElement removedElement)
        {
            if (!_rowsGrid.Children.Contains(removedElement))
                return;

            var disposableDataContext = removedElement.DataContext as IDisposable;
            if (disposableDataContext != null)
                disposableDataContext.Dispose();

            var disposableElement = removedElement as IDisposable;
            if (disposableElement != null)
                disposableElement.Dispose();

            _localAddRemove = true;
            _rowsGrid.Children.Remove(removedElement);
            if (VisualChildRemoved != null)
                VisualChildRemoved(removedElement);
            _localAddRemove = false;
        }

        /// <summary>
        /// Relies on the built element's Tag being the descriptor node, because GetRowIndex and
        /// SetGridRowIndex cast Tag to Node and look it up in the group descriptor.
        /// </summary>
        public void AddVisualChild(IControlDescriptor controlDescriptor)
        {
            if (_localAddRemove)
                return;

            // Force UI creation
            FrameworkElement presentationElement = _presentationFactory.BuildFrameworkElement
            (
                controlDescriptor,
                _parameterGroupViewModel.ParameterDocumentUserRegistry,
                _parameterGroupViewModel.PollingGroupProvider,
                _serviceProvider,
                _userInteraction
            );
            CreateRowDefinition(presentationElement);

            _localAddRemove = true;
            // With descriptor order A, B, C and a new B, index 1 places B between A and C; the
            // loop below then gives A, B and C grid rows 0, 1 and 2.
            _rowsGrid.Children.Insert(GetRowIndex(presentationElement), presentationElement);
            if (VisualChildAdded != null)
                VisualChildAdded(presentationElement);
            _localAddRemove = false;

            foreach (FrameworkElement row in ChildElements)
                SetGridRowIndex(row);

            InvalidateMeasure();
        }
        public void RemoveVisualChild(IControlDescriptor controlDescriptor)
        {
            if (_localAddRemove)
                return;

            // Rows are matched by reference between their Tag and the descriptor; the first match
            // wins.
            FrameworkElement removedElement = null;
            foreach (FrameworkElement row in _rowsGrid.Children)
            {
                if (row.Tag == controlDescriptor)
                {
                    removedElement = row;
                    break;
                }
            }

            RemoveChild(removedElement);
        }

        /// <summary>
        /// Allows 30 pixels per row plus the grid's top and bottom margins; e.g. 4 rows with
        /// margins of 5 and 5 need 130, so a grid 100 high makes the group descriptor's height 130
        /// plus the title height, with its width kept.
        /// </summary>
        public void EnsureMinimumHeight(int rowCount)
        {
            // With no Tag there is no group descriptor to resize, so nothing happens.
            if (Tag != null)
            {
                if (rowCount * 30 + _rowsGrid.Margin.Top + _rowsGrid.Margin.Bottom > _rowsGrid.ActualHeight)
                    ((ParameterGroupDescriptor)Tag).Size = new System.Drawing.Size
                    (
                        ((ParameterGroupDescriptor)Tag).Size.Width,
                        (int)(rowCount * 30 + _rowsGrid.Margin.Top + _rowsGrid.Margin.Bottom + _title.ActualHeight)
                    );
            }
        }

        /// <summary>
        /// Runs the height check once, on the first render, when the grid and title ActualHeight
        /// values come from a completed layout.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            if (!_initialResizePerformed)
            {
                EnsureMinimumHeight(_rowsGrid.Children.Count);
                _initialResizePerformed = true;
            }
        }

        /// <summary>
        /// A Node missing from the descriptor gets the index IndexOf returns for it.
        /// </summary>
        private void SetGridRowIndex(FrameworkElement row)
        {
            var affectedRow = (Node)row.Tag;
            SetRow(row, _parameterGroupViewModel.Descriptor.IndexOf(affectedRow));
        }
        private int GetRowIndex(FrameworkElement row)
        {
            var affectedRow = (Node)row.Tag;
            return _parameterGroupViewModel.Descriptor.IndexOf(affectedRow);
        }
    }
}
