/*
 * Turns control descriptors into views, pairing each with a newly built view model. BuildView
 * returns a Windows Forms Control: navigation and toggle buttons become native controls, while
 * enumeration, numeric and tool-properties-panel descriptors get a WPF user control inside an
 * ElementHost made by ComponentElementHostTypeFactory. BuildFrameworkElement returns the bare WPF
 * control for those same three descriptor kinds. On every WPF path, the view's DataContext is its
 * view model, its Tag is the descriptor and its Name is a fixed automation id.
 */
using System;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using Linq;
using Obtanix.ToolKit.Design;
using Obtanix.ToolKit.Tool.EnumerationView;
using Obtanix.ToolKit.Tool.NumericView;
using Obtanix.ToolKit.WpfUtility;
using Control = System.Windows.Forms.Control;
using UserControl = System.Windows.Controls.UserControl;

namespace Obtanix.ToolKit.Tool
{
    public class PresentationFactory
    {
        /// <summary>
        /// Supplies the ToolDocument that each tool-properties-panel view model is built against;
        /// it is read at build time, not at construction.
        /// </summary>
        private readonly IToolDocumentProvider _toolDocumentProvider;
        private readonly ComponentElementHostTypeFactory _componentElementHostTypeFactory = new ComponentElementHostTypeFactory();

        public PresentationFactory(IToolDocumentProvider toolDocumentProvider)
        {
            _toolDocumentProvider = toolDocumentProvider;
        }

        /// <summary>
        /// The type checks run in order and the first match wins. A descriptor of none of the five
        /// kinds builds itself through CreateControl, which receives this factory as an argument.
        /// </summary>
        public Control BuildView(IControlDescriptor controlDescriptor, IServiceProvider serviceProvider, bool isInDesignMode)
        {
            if (controlDescriptor is NavigationButtonDescriptor)
                return BuildNavigationButton((NavigationButtonDescriptor)controlDescriptor, serviceProvider, isInDesignMode);

            if (controlDescriptor is ToggleButtonDescriptor)
                return BuildToggleButton((ToggleButtonDescriptor)controlDescriptor, serviceProvider, isInDesignMode);

            if (controlDescriptor is EnumerationViewDescriptor)
                return BuildEnumerationElementHost((EnumerationViewDescriptor)controlDescriptor, serviceProvider, isInDesignMode);

            if (controlDescriptor is NumericViewDescriptor)
                return BuildNumericElementHost((NumericViewDescriptor)controlDescriptor, serviceProvider, isInDesignMode);

            if (controlDescriptor is ToolPropertiesPanelDescriptor)
                return BuildToolPropertiesPanelElementHost((ToolPropertiesPanelDescriptor)controlDescriptor);

            return controlDescriptor.CreateControl(isInDesignMode, serviceProvider, this);
        }

        /// <summary>
        /// Only enumeration, numeric and tool-properties-panel descriptors yield an element; any
        /// other descriptor, buttons included, returns null. Each call builds a new view model,
        /// separate from any built by BuildView for the same descriptor.
        /// </summary>
        public FrameworkElement BuildFrameworkElement(IControlDescriptor controlDescriptor, IServiceProvider serviceProvider, bool isInDesignMode)
        {
            if (controlDescriptor is EnumerationViewDescriptor)
                return BuildEnumerationView((EnumerationViewDescriptor)controlDescriptor, serviceProvider, isInDesignMode);

            if (controlDescriptor is NumericViewDescriptor)
                return BuildNumericView((NumericViewDescriptor)controlDescriptor, serviceProvider, isInDesignMode);

            if (controlDescriptor is ToolPropertiesPanelDescriptor)
                return BuildToolPropertiesPanel((ToolPropertiesPanelDescriptor)controlDescriptor);
            return null;
        }

        private Control BuildNavigationButton(NavigationButtonDescriptor navigationButtonDescriptor, IServiceProvider serviceProvider, bool isInDesignMode)
        {
            // The design-mode flag is handed to the view model, and the descriptor is stored in
            // the button's Tag.
            WinFormsNavigationButtonViewModel viewModel = new WinFormsNavigationButtonViewModel(navigationButtonDescriptor, serviceProvider, isInDesignMode);
            return new NavigationButton(viewModel) { Tag = navigationButtonDescriptor };
        }

        private Control BuildToggleButton(ToggleButtonDescriptor toggleButtonDescriptor, IServiceProvider serviceProvider, bool isInDesignMode)
        {
            WinFormsToggleButtonViewModel viewModel = new WinFormsToggleButtonViewModel(toggleButtonDescriptor, serviceProvider, isInDesignMode);
            return new ToggleButton(viewModel) { Tag = toggleButtonDescriptor };
        }

        private Control BuildEnumerationElementHost(EnumerationViewDescriptor enumerationViewDescriptor, IServiceProvider serviceProvider, bool isInDesignMode)
        {
            EnumerationViewViewModel viewModel = new EnumerationViewViewModel(enumerationViewDescriptor, serviceProvider, isInDesignMode);
            // Location and Size are listed for the host factory to initialize from the view model,
            // and true is passed as implementICompatibleParameterDescriptorsFactoryProvider.
            return CreateElementHost(enumerationViewDescriptor, viewModel, new EnumerationViewControl(), "EnumerationView",
                    new Expression<Func<object>>[] { () => viewModel.Location, () => viewModel.Size }, true);
        }

        private FrameworkElement BuildEnumerationView(EnumerationViewDescriptor enumerationViewDescriptor, IServiceProvider serviceProvider, bool isInDesignMode)
        {
            EnumerationViewViewModel viewModel = new EnumerationViewViewModel(enumerationViewDescriptor, serviceProvider, isInDesignMode);
            EnumerationViewControl componentView = new EnumerationViewControl();
            InitializeFrameworkElement(enumerationViewDescriptor, viewModel, componentView, "EnumerationView");
            return componentView;
        }

        private Control BuildNumericElementHost(NumericViewDescriptor numericViewDescriptor, IServiceProvider serviceProvider, bool isInDesignMode)
        {
            NumericViewViewModel viewModel = new NumericViewViewModel(numericViewDescriptor, serviceProvider, isInDesignMode);
            NumericViewControl componentView = new NumericViewControl();

            Control control = CreateElementHost(numericViewDescriptor, viewModel, componentView, "NumericView",
                    new Expression<Func<object>>[] { () => viewModel.Location, () => viewModel.Size }, true);
            // Wires the host's Windows Forms LostFocus event to the numeric view's handler. The
            // plain WPF path in BuildNumericView has no host and no such wiring.
            control.LostFocus += componentView.LostFocusToWinFormControl;
            return control;
        }

        private FrameworkElement BuildNumericView(NumericViewDescriptor numericViewDescriptor, IServiceProvider serviceProvider, bool isInDesignMode)
        {
            NumericViewViewModel viewModel = new NumericViewViewModel(numericViewDescriptor, serviceProvider, isInDesignMode);
            NumericViewControl componentView = new NumericViewControl();
            InitializeFrameworkElement(numericViewDescriptor, viewModel, componentView, "NumericView");
            return componentView;
        }

        private Control BuildToolPropertiesPanelElementHost(ToolPropertiesPanelDescriptor toolPropertiesPanelDescriptor)
        {
            // The panel view model is built from the provider's current ToolDocument; no service
            // provider or design-mode flag reaches it.
            ToolPropertiesPanelViewModel viewModel =
                new ToolPropertiesPanelViewModel(_toolDocumentProvider.ToolDocument, toolPropertiesPanelDescriptor);
            // Dock is initialized along with Location and Size, and the provider flag is false,
            // unlike the enumeration and numeric hosts.
            return CreateElementHost(toolPropertiesPanelDescriptor, viewModel, new ToolPropertiesPanelView(),
                    "ToolPropertiesPanel", new Expression<Func<object>>[] { () => viewModel.Location, () => viewModel.Size, () => viewModel.Dock }, false);
        }

        private FrameworkElement BuildToolPropertiesPanel(ToolPropertiesPanelDescriptor toolPropertiesPanelDescriptor)
        {
            ToolPropertiesPanelViewModel viewModel =
                new ToolPropertiesPanelViewModel(_toolDocumentProvider.ToolDocument, toolPropertiesPanelDescriptor);
            ToolPropertiesPanelView componentView = new ToolPropertiesPanelView();
            InitializeFrameworkElement(toolPropertiesPanelDescriptor, viewModel, componentView, "ToolPropertiesPanel");
            return componentView;
        }

        private Control CreateElementHost(IControlDescriptor controlDescriptor, object viewModel, UserControl componentView, 
            string automationId, Expression<Func<object>>[] propertiesToInitialize, bool implementICompatibleParameterDescriptorsFactoryProvider)
        {
            // DataContext is set before the host is created and the view attached, so the view is
            // already bound to its model when it becomes the host's child.
            componentView.DataContext = viewModel;

            // The host comes from the type factory with the view model and the listed property
            // expressions; the view, descriptor and automation id are then set on it.
            ElementHost elementHost = _componentElementHostTypeFactory.CreateComponentElementHost(viewModel, propertiesToInitialize, implementICompatibleParameterDescriptorsFactoryProvider);
            elementHost.Child = componentView;
            elementHost.Tag = controlDescriptor;
            // The automation id, for example NumericView, becomes the host's Name.
            elementHost.Name = automationId;

            return elementHost;
        }

        private Control InitializeViewModel(IControlDescriptor controlDescriptor, ElementHost viewModel, UserControl componentView)
        {
            componentView.DataContext = viewModel;
            viewModel.Child = componentView;
            viewModel.Tag = controlDescriptor;
            viewModel.Location = controlDescriptor.Location;
            return viewModel;
        }

        /// <summary>
        /// Same DataContext, Tag and Name setup as CreateElementHost, applied directly to the WPF
        /// element with no host and no property initialization.
        /// </summary>
        private void InitializeFrameworkElement(IControlDescriptor controlDescriptor, object viewModel, 
            FrameworkElement componentView, string automationId)
        {
            componentView.DataContext = viewModel;
            componentView.Tag = controlDescriptor;
            componentView.Name = automationId;
        }
    }
}
