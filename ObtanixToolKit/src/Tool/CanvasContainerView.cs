using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Obtanix.ToolDesigner.Designers;
using Obtanix.ToolKit.Tool.ParameterGroup;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Canvas that mirrors the children of an IContainerViewModel set as DataContext, and reports
    /// visual children added or removed by other means through VisualChildAdded and
    /// VisualChildRemoved.
    /// </summary>
    public class CanvasContainerView : Canvas, IContainerView, IDisposable
    {
        private readonly WpfPresentationFactory _presentationFactory;
        private readonly IServiceProvider _serviceProvider;
        private readonly IUserInteraction _userInteraction;
        public event Action<FrameworkElement> VisualChildAdded;
        public event Action<FrameworkElement> VisualChildRemoved;
        /// <summary>
        /// True while OnVisualChildrenChanged raises its events, so view model callbacks caused by
        /// those events do not add or remove the same child a second time.
        /// </summary>
        private bool _localAddRemove;
        private IContainerViewModel _containerViewModel;

        public CanvasContainerView(WpfPresentationFactory presentationFactory, IServiceProvider serviceProvider, IUserInteraction userInteraction)
        {
            _presentationFactory = presentationFactory;
            _serviceProvider = serviceProvider;
            _userInteraction = userInteraction;

            AllowDrop = true;

            DataContextChanged += OnDataContextChanged;
        }

        /// <summary>
        /// Detaches from the view model and disposes disposable children; the children themselves
        /// are left in Children.
        /// </summary>
        public void Dispose()
        {
            if (_containerViewModel != null)
            {
                _containerViewModel.ChildAdded -= AddVisualChild;
                _containerViewModel.ChildRemoved -= RemoveVisualChild;
            }
            foreach(FrameworkElement child in Children)
            {
                if (child is IDisposable)
                    ((IDisposable)child).Dispose();
            }
        }

        public virtual IEnumerable<FrameworkElement> ChildElements => Children.Cast<FrameworkElement>();

        /// <summary>
        /// Subscribes to the new view model and removes the handlers from a previous view model.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is IContainerViewModel oldViewModel)
            {
                oldViewModel.ChildAdded -= AddVisualChild;
                oldViewModel.ChildRemoved -= RemoveVisualChild;
            }
            _containerViewModel = DataContext as IContainerViewModel;
            if (_containerViewModel != null)
            {
                _containerViewModel.ChildAdded += AddVisualChild;
                _containerViewModel.ChildRemoved += RemoveVisualChild;
            }
        }

        /// <summary>
        /// Ignored while a local add or remove is being signalled, because the child is already
        /// being removed from the canvas.
        /// </summary>
        public void RemoveVisualChild(IControlDescriptor controlDescriptor)
        {
            if (_localAddRemove)
                return;

            controlDescriptor.PropertyChanged -= ChildPropertyChanged;

            FrameworkElement removeControl = null;
            // find FrameworkElement that corresponds to removed control 
            foreach(FrameworkElement childFe in Children)
            {
                // Children are matched to descriptors by reference through Tag.
                if (childFe.Tag == controlDescriptor)
                {
                    removeControl = childFe;
                    break;
                }
            }

            // FE no longer part of view must either be descriptor didn't match any FE or removal from children already underway
            if (!Children.Contains(removeControl))
                return;

            // Data context is released before the element is disposed and removed from the canvas.
            _presentationFactory.DisposeDataContext(removeControl);

            if (removeControl is IDisposable)
                ((IDisposable)removeControl).Dispose();

            Children.Remove(removeControl);
        }

        /// <summary>
        /// Ignored during a local add or remove, because the canvas already holds the element.
        /// </summary>
        public void AddVisualChild(IControlDescriptor controlDescriptor)
        {
            if (_localAddRemove)
                return;

            controlDescriptor.PropertyChanged += ChildPropertyChanged;

            // Requires a view model to be set, since its registry and polling provider are read
            // here.
            var child = _presentationFactory.BuildFrameworkElement(controlDescriptor,
                _containerViewModel.ParameterDocumentUserRegistry,
                _containerViewModel.PollingGroupProvider,
                _serviceProvider,
                _userInteraction);

            // Force the z-order of tabbing. Otherwise Canvas uses the Z-order based on the order that child controls are added to the canvas which is device handler order.
            Children.Insert(0, child);

            // Canvas size follows its children, so adding one needs a new measure.
            InvalidateMeasure(); // For Resize
        }

        /// <summary>
        /// Raises the public events only when the canvas is loaded; children added before loading
        /// are not reported.
        /// </summary>
        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);

            // While not loaded, changes to Children are taken as local only and nothing is
            // signalled.
            if (!IsLoaded)
                return; // Add locally as this view is not on screen so no event is needed to notify the ContainerViewPresentationFactory of new view.

            // tell container view pres factory to add / remove visual to the containerviewmodel
            _localAddRemove = true;
            if (visualAdded != null)
                SignalVisualChildAdded((FrameworkElement)visualAdded);
            if (visualRemoved != null)
                SignalVisualChildRemoved((FrameworkElement)visualRemoved);
            _localAddRemove = false;
        }

        private void SignalVisualChildAdded(FrameworkElement addedChild)
        {
            VisualChildAdded?.Invoke(addedChild);
        }

        private void SignalVisualChildRemoved(FrameworkElement removedChild)
        {
            VisualChildRemoved?.Invoke(removedChild);
        }

        /// <summary>
        /// A child moved by its descriptor's Location changes the extent of the canvas, so the
        /// canvas is measured again.
        /// </summary>
        private void ChildPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IControlDescriptor.Location))
                InvalidateMeasure();
        }
    }
}
