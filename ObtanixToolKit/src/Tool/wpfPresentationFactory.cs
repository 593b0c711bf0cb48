/*
 * Turns control descriptors into WPF views, each paired with a view model and set up the same way.
 * BuildFrameworkElement picks a private builder by the descriptor's runtime type. Most builders
 * register a TypeDescriptorFactory provider on the descriptor, create a view model from the
 * registry, polling-group delegate and services it needs, create the view, and pass both to
 * InitializeFrameworkElement, which sets DataContext, Tag and Name. Descriptors with no matching
 * builder become placeholders. Buffered-editing view models are cached per descriptor and outlive
 * their views: DisposeDataContext skips them, and only DestroyComponentState disposes them and
 * empties the cache.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using Obtanix.DataAccess;
using Obtanix.ToolKit.Tool.EnumerationView;
using Obtanix.ToolKit.Tool.NumericView;
using Obtanix.ToolKit.Tool.OfflineEditorForm;
using Obtanix.ToolKit.Tool.ParameterGroup;
using Obtanix.ToolKit.Tool.SwitchablePanel;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// One instance keeps state across builds, namely the buffered-editing cache and the
    /// IsDesigning flag. Reusing the same instance is what lets a rebuilt buffered-editing view
    /// find its earlier view model.
    /// </summary>
    public class WpfPresentationFactory
    {
        /// <summary>
        /// Invoked at build time rather than in the constructor, by BuildPageView and by the
        /// navigation button, round gauge and Array1D builders, so each call yields whatever page
        /// view model the delegate returns at that moment.
        /// </summary>
        private Func<PageViewModel> _getPageViewModel;
        /// <summary>
        /// Read only by BuildToolPropertiesPanel, which takes ToolDocument at the moment the panel
        /// is built.
        /// </summary>
        private IToolDocumentProvider _toolDocumentProvider;
        /// <summary>
        /// Passed on only to the function button and momentary button view models.
        /// </summary>
        private readonly ISynchronizeInvoke _synchronizer;
        /// <summary>
        /// Keyed by descriptor, so lookups follow the descriptor type's equality; entries remain
        /// until DestroyComponentState disposes them and clears the map.
        /// </summary>
        private IDictionary<BufferedEditingViewDescriptor, BufferedEditingViewModel> _bufferedEditingViewModels =
            new Dictionary<BufferedEditingViewDescriptor, BufferedEditingViewModel>();

        /// <summary>
        /// Stores the arguments without checking them; a null delegate or provider shows up only
        /// when a builder first uses it.
        /// </summary>
        public WpfPresentationFactory(Func<PageViewModel> getPageViewModel, IToolDocumentProvider toolDocumentProvider, ISynchronizeInvoke synchronizer)
        {
            _getPageViewModel = getPageViewModel;
            _toolDocumentProvider = toolDocumentProvider;
            _synchronizer = synchronizer;
        }

        /// <summary>
        /// Disposes every cached buffered-editing view model and then empties the cache, so the
        /// next BuildBufferedEditingView for any descriptor creates a new view model.
        /// </summary>
        public void DestroyComponentState()
        {
            foreach (var viewModel in _bufferedEditingViewModels.Values)
            {
                viewModel.Dispose();
            }
            // Clearing happens after the loop because the loop enumerates Values, and removing
            // entries inside it would change the collection during enumeration.
            _bufferedEditingViewModels.Clear();
        }

        /// <summary>
        /// Read only when a switchable panel is built; panels built before a change keep the value
        /// that was passed to their view model.
        /// </summary>
        public bool IsDesigning { get; set; }

        /// <summary>
        /// Disposes the view model of a removed element, but not a buffered-editing view model.
        /// Those are shared through the cache, and disposing one here would leave a disposed object
        /// to be handed out on the next build of the same descriptor. Elements whose DataContext is
        /// null or not disposable, such as placeholders, are left alone.
        /// </summary>
        internal void DisposeDataContext(FrameworkElement removedElement)
        {
            if (removedElement.DataContext is IDisposable && !(removedElement.DataContext is BufferedEditingViewModel))
                ((IDisposable) removedElement.DataContext).Dispose();
        }

        /// <summary>
        /// Dispatches on the descriptor's runtime type through a chain of is-checks, and the first
        /// matching test wins, so if one descriptor type derived from another, the earlier branch
        /// would decide. Not every builder takes every argument: run, navigation, label, static
        /// image, tool properties and buffered-editing builders get no registry, and only some
        /// receive userInteraction.
        /// </summary>
        public FrameworkElement BuildFrameworkElement(IControlDescriptor controlDescriptor, ParameterDocumentUserRegistry registry, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, IServiceProvider serviceProvider, IUserInteraction userInteraction)
        {
            if (controlDescriptor is EnumerationViewDescriptor)
                return BuildEnumerationView((EnumerationViewDescriptor) controlDescriptor, registry, pollingGroupProvider, serviceProvider);
            if (controlDescriptor is NumericViewDescriptor)
                return BuildNumericView((NumericViewDescriptor)controlDescriptor, registry, pollingGroupProvider, serviceProvider);
            if (controlDescriptor is CheckBoxViewDescriptor)
                return BuildCheckBoxView((CheckBoxViewDescriptor)controlDescriptor, registry, pollingGroupProvider, serviceProvider);
            if (controlDescriptor is LedViewDescriptor)
                return BuildLedView((LedViewDescriptor)controlDescriptor, registry, pollingGroupProvider, serviceProvider);
            if (controlDescriptor is StringViewDescriptor)
                return BuildStringView((StringViewDescriptor)controlDescriptor, registry, pollingGroupProvider, serviceProvider);
            if (controlDescriptor is DateTimeViewDescriptor)
                return BuildDateTimeView((DateTimeViewDescriptor)controlDescriptor, registry, pollingGroupProvider, serviceProvider);
            // The tool properties panel gets only its descriptor; its data comes from the tool
            // document provider.
            if (controlDescriptor is ToolPropertiesPanelDescriptor)
                return BuildToolPropertiesPanel((ToolPropertiesPanelDescriptor)controlDescriptor);
            if (controlDescriptor is OfflineEditorButtonDescriptor)
                return BuildOfflineEditorButton((OfflineEditorButtonDescriptor)controlDescriptor, registry, pollingGroupProvider, serviceProvider);
            if (controlDescriptor is RunButtonDescriptor)
                return BuildRunButton((RunButtonDescriptor)controlDescriptor, serviceProvider, userInteraction);
            if (controlDescriptor is ToggleButtonDescriptor)
                return BuildToggleButton((ToggleButtonDescriptor)controlDescriptor, registry, pollingGroupProvider, serviceProvider);
            if (controlDescriptor is FunctionButtonDescriptor)
                return BuildFunctionButton((FunctionButtonDescriptor)controlDescriptor, registry, pollingGroupProvider, serviceProvider, userInteraction);
            if (controlDescriptor is MomentaryButtonDescriptor)
                return BuildMomentaryButton((MomentaryButtonDescriptor)controlDescriptor, registry, pollingGroupProvider, serviceProvider, userInteraction);
            if (controlDescriptor is NavigationButtonDescriptor)
                return BuildNavigationButton((NavigationButtonDescriptor)controlDescriptor, serviceProvider);
            if (controlDescriptor is RoundGaugePanelDescriptor)
                return BuildRoundGauge((RoundGaugePanelDescriptor)controlDescriptor, registry, pollingGroupProvider, serviceProvider);
            if (controlDescriptor is ParameterGroupDescriptor)
                return BuildParameterGroup((ParameterGroupDescriptor)controlDescriptor, registry, pollingGroupProvider, serviceProvider, userInteraction);
            if (controlDescriptor is SwitchablePanelViewDescriptor)
                return BuildSwitchablePanel((SwitchablePanelViewDescriptor)controlDescriptor, registry, pollingGroupProvider, serviceProvider, userInteraction);
            // Only this kind goes through the view model cache, and the registry argument is not
            // forwarded to it.
            if (controlDescriptor is BufferedEditingViewDescriptor)
                return BuildBufferedEditingView((BufferedEditingViewDescriptor)controlDescriptor, pollingGroupProvider, serviceProvider, userInteraction);
            if (controlDescriptor is ToolLabelDescriptor)
                return BuildToolLabel((ToolLabelDescriptor)controlDescriptor, serviceProvider);
            if (controlDescriptor is StaticImageDescriptor)
                return BuildStaticImage((StaticImageDescriptor)controlDescriptor, serviceProvider);
            if (controlDescriptor is SwitchableImageDescriptor)
                return BuildSwitchableImage((SwitchableImageDescriptor)controlDescriptor, registry, pollingGroupProvider, serviceProvider);
            // Array1D is the one builder that takes userInteraction before serviceProvider.
            if (controlDescriptor is Array1DDescriptor)
                return BuildArray1D((Array1DDescriptor)controlDescriptor, registry, pollingGroupProvider, userInteraction, serviceProvider);

            // Descriptor kinds without a builder fall through to a placeholder sized and
            // positioned by the descriptor's own Size and Location.
            return BuildPlaceholderView(controlDescriptor);
        }

        /// <summary>
        /// Creates a new PageView on each call and binds it to whatever _getPageViewModel returns
        /// now. The view receives this factory, so anything built through it shares this instance's
        /// cache and IsDesigning flag.
        /// </summary>
        public FrameworkElement BuildPageView(IServiceProvider serviceProvider, IUserInteraction userInteraction)
        {
            var content = new PageView(this, serviceProvider, userInteraction);
            var viewModel = _getPageViewModel();
            content.DataContext = viewModel;
            return content;
        }

        /// <summary>
        /// Unlike the other builders, this one registers no TypeDescriptor provider and takes no
        /// registry or polling group; the view model reads the tool document that is current at
        /// build time.
        /// </summary>
        private FrameworkElement BuildToolPropertiesPanel(ToolPropertiesPanelDescriptor toolPropertiesPanelDescriptor)
        {
            var toolPropertiesPanelViewModel = new ToolPropertiesPanelViewModel(_toolDocumentProvider.ToolDocument, toolPropertiesPanelDescriptor);
            var toolPropertiesPanelView = new ToolPropertiesPanelView();
            InitializeFrameworkElement(toolPropertiesPanelDescriptor, toolPropertiesPanelViewModel, toolPropertiesPanelView, "ToolPropertiesPanel");
            return toolPropertiesPanelView;
        }

        private FrameworkElement BuildEnumerationView(EnumerationViewDescriptor enumerationViewDescriptor, ParameterDocumentUserRegistry registry, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, IServiceProvider serviceProvider)
        {
            // TypeDescriptor.AddProvider attaches the provider to this descriptor instance only.
            // Building the same descriptor again adds another provider, and TypeDescriptor
            // consults the most recently added one first.
            TypeDescriptor.AddProvider(new TypeDescriptorFactory(), enumerationViewDescriptor);
            var viewModel = new EnumerationViewViewModel(enumerationViewDescriptor, registry, pollingGroupProvider, serviceProvider);
            var view = new EnumerationViewControl();
            InitializeFrameworkElement(enumerationViewDescriptor, viewModel, view, "EnumerationView");
            return view;
        }

        private FrameworkElement BuildNumericView(NumericViewDescriptor numericViewDescriptor, ParameterDocumentUserRegistry registry, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, IServiceProvider serviceProvider)
        {
            TypeDescriptor.AddProvider(new TypeDescriptorFactory(), numericViewDescriptor);
            var viewModel = new NumericViewViewModel(numericViewDescriptor, registry, pollingGroupProvider, serviceProvider);
            var view = new NumericViewControl();
            InitializeFrameworkElement(numericViewDescriptor, viewModel, view, "NumericView");
            return view;
        }

        private FrameworkElement BuildCheckBoxView(CheckBoxViewDescriptor checkBoxViewDescriptor, ParameterDocumentUserRegistry registry, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, IServiceProvider serviceProvider)
        {
            TypeDescriptor.AddProvider(new TypeDescriptorFactory(), checkBoxViewDescriptor);
            var viewModel = new CheckBoxViewModel(checkBoxViewDescriptor, registry, pollingGroupProvider, serviceProvider);
            var view = new CheckBoxView();
            InitializeFrameworkElement(checkBoxViewDescriptor, viewModel, view, "CheckBoxView");
            return view;
        }

        private FrameworkElement BuildLedView(LedViewDescriptor ledViewDescriptor, ParameterDocumentUserRegistry registry, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, IServiceProvider serviceProvider)
        {
            TypeDescriptor.AddProvider(new TypeDescriptorFactory(), ledViewDescriptor);
            var viewModel = new LedViewModel(ledViewDescriptor, registry, pollingGroupProvider, serviceProvider);
            var view = new LedView();
            InitializeFrameworkElement(ledViewDescriptor, viewModel, view, "LedView");
            return view;
        }

        private FrameworkElement BuildStringView(StringViewDescriptor stringViewDescriptor, ParameterDocumentUserRegistry registry, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, IServiceProvider serviceProvider)
        {
            TypeDescriptor.AddProvider(new TypeDescriptorFactory(), stringViewDescriptor);
            var viewModel = new StringViewModel(stringViewDescriptor, registry, pollingGroupProvider, serviceProvider);
            var view = new StringView();
            InitializeFrameworkElement(stringViewDescriptor, viewModel, view, "StringView");
            return view;
        }

        private FrameworkElement BuildDateTimeView(DateTimeViewDescriptor dateTimeViewDescriptor, ParameterDocumentUserRegistry registry, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, IServiceProvider serviceProvider)
        {
            TypeDescriptor.AddProvider(new TypeDescriptorFactory(), dateTimeViewDescriptor);
            var viewModel = new DateTimeViewModel(dateTimeViewDescriptor, registry, pollingGroupProvider, serviceProvider);
            var view = new DateTimeView();
            InitializeFrameworkElement(dateTimeViewDescriptor, viewModel, view, "DateTimeView");
            return view;
        }

        private FrameworkElement BuildOfflineEditorButton(OfflineEditorButtonDescriptor offlineEditorButtonDescriptor, ParameterDocumentUserRegistry registry, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, IServiceProvider serviceProvider)
        {
            TypeDescriptor.AddProvider(new TypeDescriptorFactory(), offlineEditorButtonDescriptor);

            var viewModel = new OfflineEditorButtonViewModel(offlineEditorButtonDescriptor, registry, pollingGroupProvider, serviceProvider);
            // Offline editor, run and navigation buttons all use ButtonView; within this factory
            // they differ only in the view model and the Name given to the view.
            var view = new ButtonView();
            InitializeFrameworkElement(offlineEditorButtonDescriptor, viewModel, view, "OfflineEditorButton");
            return view;
        }
        private FrameworkElement BuildRunButton(RunButtonDescriptor runButtonDescriptor, IServiceProvider serviceProvider, IUserInteraction userInteraction)
        {
            TypeDescriptor.AddProvider(new TypeDescriptorFactory(), runButtonDescriptor);

            // Receives only the descriptor, services and user interaction, with no parameter
            // registry or polling group.
            var viewModel = new RunButtonViewModel(runButtonDescriptor, serviceProvider, userInteraction);
            var view = new ButtonView();
            InitializeFrameworkElement(runButtonDescriptor, viewModel, view, "RunButton");
            return view;
        }

        private FrameworkElement BuildToggleButton(ToggleButtonDescriptor descriptor, ParameterDocumentUserRegistry registry, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, IServiceProvider serviceProvider)
        {
            TypeDescriptor.AddProvider(new TypeDescriptorFactory(), descriptor);
            var viewModel = new ToggleButtonViewModel(descriptor, registry, pollingGroupProvider, serviceProvider);
            var view = new ToggleButtonView();
            InitializeFrameworkElement(descriptor, viewModel, view, "ToggleButton");
            return view;
        }

        private FrameworkElement BuildFunctionButton(FunctionButtonDescriptor descriptor, ParameterDocumentUserRegistry registry, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, IServiceProvider serviceProvider, IUserInteraction userInteraction)
        {
            TypeDescriptor.AddProvider(new TypeDescriptorFactory(), descriptor);
            // Function and momentary buttons are the only view models that receive _synchronizer
            // in addition to user interaction.
            var viewModel = new FunctionButtonViewModel(descriptor, registry, pollingGroupProvider, serviceProvider, userInteraction, _synchronizer);
            var view = new FunctionButtonView();
            InitializeFrameworkElement(descriptor, viewModel, view, "FunctionButton");
            return view;
        }

        private FrameworkElement BuildMomentaryButton(MomentaryButtonDescriptor descriptor, ParameterDocumentUserRegistry registry, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, IServiceProvider serviceProvider, IUserInteraction userInteraction)
        {
            TypeDescriptor.AddProvider(new TypeDescriptorFactory(), descriptor);
            var viewModel = new MomentaryButtonViewModel(descriptor, registry, pollingGroupProvider, serviceProvider, userInteraction, _synchronizer);
            var view = new MomentaryButtonView();
            InitializeFrameworkElement(descriptor, viewModel, view, "MomentaryButton");
            return view;
        }

        private FrameworkElement BuildParameterGroup(ParameterGroupDescriptor descriptor, ParameterDocumentUserRegistry registry, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, IServiceProvider serviceProvider, IUserInteraction userInteraction)
        {
            TypeDescriptor.AddProvider(new TypeDescriptorFactory(), descriptor);
            var viewModel = new ParameterGroupViewModel(descriptor, registry, pollingGroupProvider, serviceProvider);
            // The view gets the view model, this factory and services through its constructor, and
            // InitializeFrameworkElement then sets that same view model as its DataContext.
            var view = new ParameterGroupView(viewModel, this, serviceProvider, userInteraction);
            InitializeFrameworkElement(descriptor, viewModel, view, "ParameterGroup");
            return view;
        }

        private FrameworkElement BuildSwitchablePanel(SwitchablePanelViewDescriptor descriptor, ParameterDocumentUserRegistry registry, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, IServiceProvider serviceProvider, IUserInteraction userInteraction)
        {
            TypeDescriptor.AddProvider(new TypeDescriptorFactory(), descriptor);
            // IsDesigning is read once here, at construction, so a later change to the flag does
            // not reach this view model.
            SwitchablePanelViewModel viewModel = new SwitchablePanelViewModel(descriptor, registry, pollingGroupProvider, serviceProvider, IsDesigning);
            var view = new SwitchablePanelView(this, serviceProvider, userInteraction);
            InitializeFrameworkElement(descriptor, viewModel, view, "SwitchablePanel");
            return view;
        }

        private FrameworkElement BuildBufferedEditingView(BufferedEditingViewDescriptor descriptor, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, IServiceProvider serviceProvider, IUserInteraction userInteraction)
        {
            TypeDescriptor.AddProvider(new TypeDescriptorFactory(), descriptor);

            BufferedEditingViewModel viewModel;
            // The first build for a descriptor D creates and caches a view model. A second build
            // for D reuses that same instance, and the polling-group provider, services and user
            // interaction passed the second time are ignored.
            if (!_bufferedEditingViewModels.TryGetValue(descriptor, out viewModel))
            {
                viewModel = new BufferedEditingViewModel(descriptor, pollingGroupProvider, serviceProvider, userInteraction);
                _bufferedEditingViewModels.Add(descriptor, viewModel);
            }
            // A new view is made on every call even when the view model is reused, so two views
            // built for one descriptor share one view model.
            var view = new BufferedEditingView(this, serviceProvider, userInteraction);
            InitializeFrameworkElement(descriptor, viewModel, view, "BufferedEditingPanel");
            return view;
        }

        private FrameworkElement BuildNavigationButton(NavigationButtonDescriptor navigationButtonDescriptor, IServiceProvider serviceProvider)
        {
            // The provider factory is given the page's PagesViewModel, so _getPageViewModel must
            // already return a usable object when a navigation button is built; the same holds for
            // round gauges and Array1D.
            TypeDescriptor.AddProvider(new TypeDescriptorFactory(_getPageViewModel().PagesViewModel), navigationButtonDescriptor);

            var viewModel = new NavigationButtonViewModel(navigationButtonDescriptor, serviceProvider);
            var view = new ButtonView();
            InitializeFrameworkElement(navigationButtonDescriptor, viewModel, view, "NavigationButton");
            return view;
        }

        private FrameworkElement BuildToolLabel(ToolLabelDescriptor toolLabelDescriptor, IServiceProvider serviceProvider)
        {
            TypeDescriptor.AddProvider(new TypeDescriptorFactory(), toolLabelDescriptor);

            var viewModel = new ToolLabelViewModel(toolLabelDescriptor, serviceProvider);
            var view = new ToolLabelView();
            InitializeFrameworkElement(toolLabelDescriptor, viewModel, view, "ToolLabel");
            return view;
        }

        private FrameworkElement BuildStaticImage(StaticImageDescriptor staticImageDescriptor, IServiceProvider serviceProvider)
        {
            TypeDescriptor.AddProvider(new TypeDescriptorFactory(), staticImageDescriptor);

            var viewModel = new StaticImageViewModel(staticImageDescriptor, serviceProvider);
            var view = new StaticImageView();
            InitializeFrameworkElement(staticImageDescriptor, viewModel, view, "StaticImage");
            return view;
        }

        private FrameworkElement BuildSwitchableImage(SwitchableImageDescriptor toolKitImagePanelDescriptor, ParameterDocumentUserRegistry registry, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, IServiceProvider serviceProvider)
        {
            TypeDescriptor.AddProvider(new TypeDescriptorFactory(), toolKitImagePanelDescriptor);

            var viewModel = new SwitchableImageViewModel(toolKitImagePanelDescriptor, registry, pollingGroupProvider, serviceProvider);
            var view = new SwitchableImageView();
            InitializeFrameworkElement(toolKitImagePanelDescriptor, viewModel, view, "SwitchableImage");
            return view;
        }

        private FrameworkElement BuildRoundGauge(RoundGaugePanelDescriptor roundGaugePanelDescriptor, ParameterDocumentUserRegistry registry, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, IServiceProvider serviceProvider)
        {
            TypeDescriptor.AddProvider(new TypeDescriptorFactory(_getPageViewModel().PagesViewModel), roundGaugePanelDescriptor);

            // Creating the view before the view model has no effect on the result, because the two
            // are linked only in InitializeFrameworkElement.
            var view = new RoundGaugeView();
            var viewModel = new RoundGaugeViewModel(roundGaugePanelDescriptor, registry, pollingGroupProvider, serviceProvider);
            InitializeFrameworkElement(roundGaugePanelDescriptor, viewModel, view, "RoundGaugePanel");
            return view;
        }

        private FrameworkElement BuildArray1D(Array1DDescriptor array1DDescriptor, ParameterDocumentUserRegistry registry, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, IUserInteraction userInteraction, IServiceProvider serviceProvider)
        {
            TypeDescriptor.AddProvider(new TypeDescriptorFactory(_getPageViewModel().PagesViewModel), array1DDescriptor);

            var view = new Array1DView();
            // Each Array1D view model gets its own new WpfClipboard instance.
            var viewModel = new Array1DViewModel(array1DDescriptor, new WpfClipboard(), registry, pollingGroupProvider, userInteraction, serviceProvider);
            InitializeFrameworkElement(array1DDescriptor, viewModel, view, "Array1D");
            return view;
        }


        /// <summary>
        /// Static because it reads no factory state; it gets no view model and no TypeDescriptor
        /// provider.
        /// </summary>
        private static FrameworkElement BuildPlaceholderView(IControlDescriptor controlDescriptor)
        {
            // Setting DataContext to null locally stops the placeholder from inheriting its
            // parent's DataContext, so its bindings resolve against nothing. Tag still holds the
            // descriptor so callers can map the element back to it.
            var placeholderView = new PlaceholderView(controlDescriptor.Size, controlDescriptor.Location)
            {
                Tag = controlDescriptor,
                DataContext = null
            };
            return placeholderView;
        }

        /// <summary>
        /// Applies the three settings every built view shares: DataContext for bindings, Tag
        /// holding the descriptor so the element can be mapped back to it, and Name taken from the
        /// automationId string. Every element of one kind gets the same Name; for example, each
        /// numeric view is named NumericView.
        /// </summary>
        private void InitializeFrameworkElement(IControlDescriptor controlDescriptor, object viewModel, FrameworkElement componentView, string automationId)
        {
            componentView.DataContext = viewModel;
            componentView.Tag = controlDescriptor;
            componentView.Name = automationId;
        }
    }
}
