/*
 * Abstract WinForms control that shows one Page. LoadPage builds a control for each of the page's
 * control descriptors through the PresentationFactory and stores the descriptor in the control's
 * Tag. Handlers on the page's descriptor events and on this control's own add, remove and layout
 * events then keep the page model and the controls in step. GoToPage and ReloadPage both run Save,
 * Clear and LoadPage in that order, so the scroll position is kept and handlers are detached
 * before the next page is built. When an IDesignerHost service exists, controls are also sited in
 * the host, descriptor paths drive selection, and scrolling suppresses tool document change
 * notifications.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using Obtanix.DataAccess;
using System.Linq;
using System.Windows.Forms;
using System.Collections.Generic;
using Obtanix.ToolKit.Design;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKit.WpfUtility;
using Obtanix.Localize;

namespace Obtanix.ToolKit
{
    /// <summary>
    /// A view of a Page
    /// </summary>
    [Designer(typeof(PageViewDesigner), typeof(IRootDesigner))]
    [TypeConverter(typeof(PageViewConverter))]
    public abstract class PageView : UserControl, IPageViewModel, IControlCollectionService, IServiceProvider
    {
     
        #region Members

        /// <summary>
        /// Win32 scroll message ids that WndProc watches for.
        /// </summary>
        private const int WM_HSCROLL = 0x0114;
        private const int WM_VSCROLL = 0x0115;

        private Container _components = null;
        /// <summary>
        /// True only while Clear runs; it makes OnControlAdded ignore additions and
        /// OnControlRemoved skip updating the page model.
        /// </summary>
        private bool _isClearing;
        /// <summary>
        /// Set only for the duration of OnControlRemoved, so DescriptorRemovedFromPage can tell a
        /// removal caused by this view from one made elsewhere in the model.
        /// </summary>
        private Control _controlBeingRemoved;
        private ParameterDocumentUserRegistry _parameterDocumentUserRegistry;

        #endregion

        #region Properties
        /// <summary>
        /// Gets an object that can used to register
        /// a parameter to receive notifications when the parameter has changed.
        /// </summary>
        protected ParameterDocumentUserRegistry ParameterDocumentUserRegistry
        {
            get
            {
                return _parameterDocumentUserRegistry;
            }
            set
            {
                // The view owns the registry it holds: assigning a new one disposes the previous
                // one, and Dispose releases the last.
                if (_parameterDocumentUserRegistry != null)
                {
                    _parameterDocumentUserRegistry.Dispose();
                }

                _parameterDocumentUserRegistry = value;
            }
        }

        /// <summary>
        /// Gets the current page that is being viewed.
        /// </summary>
        public Page CurrentPage
        {
            get
            {
                return _currentPage;
            }
        }

        /// <summary>
        /// Null before the first LoadPage and again after each Clear.
        /// </summary>
        private Page _currentPage;
        private PagesViewModel _pagesViewModel;
        private PresentationFactory _presentationFactory;


        /// <summary>
        ///  Gets an ID for the parameter scan rate.
        /// </summary>
        protected abstract ParameterDocumentUserRegistry.PollingGroupProviderDelegate PollingGroupDelegate
        {
            get;
        }

        /// <summary>
        /// Gets or sets the page name.
        /// </summary>
        [Category("Appearance")]
        [DisplayName("Name")]
        public LocalizedString PageName
        {
            get
            {
                // With no page loaded there is no name to report.
                return _currentPage == null ? null : CurrentPage.Name;
            }
            set
            {

                // Null or empty names are rejected even when no page is loaded, in which case a
                // valid name is simply not stored.
                if (value == null || string.IsNullOrEmpty(value.DefaultText))
                {
                    throw new ArgumentNullException("The page must have a name.");
                }

                if (_currentPage != null)
                {
                    _currentPage.Name = value;
                }

            }
        }

        /// <summary>
        /// Gets or sets the page visibility.
        /// </summary>
        [Description("Parameter value page visibility configuration.")]
        [Category("Appearance")]
        [DisplayName("Visibility Configuration")]
        [Editor(typeof(PageVisibilityConfigurationEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public PagesVisibilityConfiguration VisibilityConfiguration
        {
            get
            {
                // Null before Initialize has supplied a PagesViewModel; the setter has no such
                // guard.
                if (this.PagesViewModel != null)
                {
                    return PagesViewModel.CurrentView.GetPagesVisibilityConfiguration(CurrentPage);
                }
                return null; ;
            }
            set
            {
                // The value comes from PageVisibilityConfigurationEditor and is null when the
                // dialog was approved with no parameter selected.
                this.PagesViewModel.CurrentView.UpdatePagesVisibilityConfiguration(CurrentPage, value);
            }
        }

        #endregion

        #region Constructors
        /// <summary>
        /// A control for displaying a page.
        /// </summary>
        protected PageView()
        {
            InitializeComponent();
            Dock = DockStyle.Fill;
            BackColor = SystemColors.Control;
        }

        /// <summary>
        /// A control for displaying a page.
        /// </summary>
        /// <param name="pagesViewModel">
        /// </param>
        /// <param name="serviceProvider">
        /// Services for other components of the application.
        /// </param>
        protected PageView(PagesViewModel pagesViewModel, IServiceProvider serviceProvider, PresentationFactory presentationFactory)
            : this()
        {
            // Runs after the parameterless constructor has set docking and colours.
            Initialize(pagesViewModel, serviceProvider, presentationFactory);
        }

        #endregion

        #region Methods
        /// <summary>
        ///  Releases resources used by the view.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Guarded so a second Dispose does nothing here.
            if (!IsDisposed && disposing)
            {
                // Clear runs first: disposing the children triggers OnControlRemoved, which
                // unregisters them from the registry, so the registry must still be alive at that
                // point.
                Clear();

                if (_components != null)
                {
                    _components.Dispose();
                }
                if (_parameterDocumentUserRegistry != null)
                {
                    _parameterDocumentUserRegistry.Dispose();
                    _parameterDocumentUserRegistry = null;
                }

                if (_pagesViewModel != null)
                {
                    // Detaches the handler so the pages view model stops navigating a disposed
                    // view.
                    _pagesViewModel.CurrentPageChanged -= GoToPage;
                    _pagesViewModel = null;
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Event that gets fired when the current page has been changed.
        /// </summary>
        public event Action<Page> CurrentPageChanged;

        /// <summary>
        /// The pagesViewModel for this view.
        /// </summary>
        public PagesViewModel PagesViewModel
        {
            get { return _pagesViewModel; }
            private set
            {
                _pagesViewModel = value;
                // Subscribing through the setter means a null value throws here.
                _pagesViewModel.CurrentPageChanged += GoToPage;
            }
        }

        /// <summary>
        /// Initialize the pageView
        /// </summary>
        /// <param name="pagesViewModel"></param>
        /// <param name="serviceProvider"></param>
        /// <param name="presentationFactory"></param>
        public void Initialize(PagesViewModel pagesViewModel, IServiceProvider serviceProvider, PresentationFactory presentationFactory)
        {
            // No page is loaded here; the first page appears when the pages view model raises
            // CurrentPageChanged and GoToPage runs.
            PagesViewModel = pagesViewModel;
            ServiceProvider = serviceProvider;
            _presentationFactory = presentationFactory;

            IToolDocumentProvider toolKitDocumentProvider = (IToolDocumentProvider)serviceProvider.GetService(typeof(IToolDocumentProvider));
            Font = new Font("Microsoft Sans Serif", 8.25f);
        }

        private void InitializeComponent()
        {
            AutoScroll = true;
            AutoScrollMargin = new Size(10, 10);
            Name = "PageView";
            AccessibleName = "PageView";
        }

        /// <summary>
        /// Clears the view.
        /// </summary>
        public virtual void Clear()
        {
            // Model changes made while the view is torn down are ignored, and the page's events
            // are unhooked first so they cannot start a ReloadPage mid-clear.
            _isClearing = true;
            if (_currentPage != null)
            {
                _currentPage.DescriptorAdded -= DescriptorAddedToPage;
                _currentPage.DescriptorRemoved -= DescriptorRemovedFromPage;
            }
            // The selection is emptied before designers are removed so no removed component stays
            // selected.
            ClearSelection();
            DestroyDesigners();
            SuspendLayout();
            // Disposing a child removes it from Controls, so index 0 is always the next remaining
            // control; each removal passes through OnControlRemoved.
            while (Controls.Count > 0)
            {
                Controls[0].Dispose();
            }
            Controls.Clear();
            Tag = null;
            ResumeLayout(false);
            // Other methods treat a null page as no page loaded, so it is reset only after the
            // controls are gone.
            _currentPage = null;
            _isClearing = false;
        }

        /// <summary>
        /// Navigates to a different page.
        /// </summary>
        /// <param name="page">The page to navigate to.</param>
        public void GoToPage(Page page)
        {
            // Nothing happens for a null page, the page already shown, or when a child fails
            // validation, which keeps the user on the current page.
            if ((page == null) || (_currentPage == page) || !ValidateChildren())
            {
                return;
            }

            Save();
            Clear();
            LoadPage(page);
        }

        /// <summary>
        /// Saves the current layout.
        /// </summary>
        public void Save()
        {
            if (_currentPage == null)
            {
                return;
            }
            // The AutoScrollPosition getter returns negative offsets while the setter takes
            // positive ones, so the value is negated: scrolled down 120 pixels reads as (0, -120)
            // and is stored as (0, 120).
            Point autoScrollPosition = new Point(-AutoScrollPosition.X, -AutoScrollPosition.Y);

            NotifyScrollingStateChanged(true);
            // The reset happens with design-time change notifications suppressed so it is not
            // recorded as an edit.
            AutoScrollPosition = Point.Empty;
            NotifyScrollingStateChanged(false);

            // The page model is written only when the position actually changed.
            if (autoScrollPosition != _currentPage.ScrollPosition)
            {
                _currentPage.ScrollPosition = autoScrollPosition;
            }
        }

        /// <summary>
        /// Loads a new page.
        /// </summary>
        /// <param name="page">The new page to load, it can be null</param>
        public void LoadPage(Page page)
        {
            // A null page reuses the page already loaded, so that case needs _currentPage to be
            // set.
            if (page != null)
            {
                _currentPage = page;
            }
            // A non-null host means design mode; it tells BuildView to build for the designer and
            // AddControl to site each control.
            IDesignerHost host = (IDesignerHost)GetService(typeof(IDesignerHost));

            AutoScrollPosition = Point.Empty;
            SuspendLayout();

            foreach (IControlDescriptor controlDescriptor in _currentPage.Children)
            {
                // Each added control passes through OnControlAdded, which registers it and calls
                // AddChild for its descriptor.
                AddControl(host, _presentationFactory.BuildView(controlDescriptor, this, host != null));
            }

            // Subscribed only after the controls exist, so any DescriptorAdded raised by the
            // AddChild calls during the build cannot reach DescriptorAddedToPage and start a
            // reload.
            _currentPage.DescriptorAdded += DescriptorAddedToPage;
            _currentPage.DescriptorRemoved += DescriptorRemovedFromPage;

            Tag = page;
            // Layout is performed now so the saved scroll position is applied to fully placed
            // controls.
            ResumeLayout(true);
            NotifyScrollingStateChanged(true);
            AutoScrollPosition = _currentPage.ScrollPosition;
            NotifyScrollingStateChanged(false);

            // Listeners learn of the new page only after it is fully built and scrolled.
            NotifyCurrentPageChanged();

        }

        /// <summary>
        /// Reloads the current page from the model.
        /// </summary>
        public void ReloadPage()
        {
            if (_currentPage == null)
            {
                return;
            }
            // Kept because Clear nulls _currentPage; Save runs first so the scroll position
            // survives the reload.
            var page = _currentPage;
            Save();
            Clear();
            LoadPage(page);
        }

        #region ICommands
        /// <summary>
        /// Selects the control that is the end of the selection stack.
        /// </summary>
        /// <param name="selectionStack">The selection stack.</param>
        /// <param name="parent"></param>
        /// <param name="selectionService">The current selection service.</param>
        public void SelectControl(Stack<Node> selectionStack, Node parent, ToolKitSelectionService selectionService)
        {
            // The stack holds the descriptor path from the outermost control at the top; an empty
            // path means the page itself.
            if (selectionStack.Count == 0)
            {
                // selecting the page
                SetSelectedControl(this);
                return;
            }

            SelectControl(selectionStack, Controls, parent, selectionService);
        }

        private void SetSelectedControl(Control control)
        {           
            ISelectionService selectionService = (ISelectionService)(GetService(typeof(ISelectionService)));
            selectionService.SetSelectedComponents(new Control[] { control }, SelectionTypes.Remove); //First deselect the control in case it was previously selected
            selectionService.SetSelectedComponents(new Control[] { control });
        }

        private void SelectControl(Stack<Node> selectionStack, Control.ControlCollection controls, Node parent, ToolKitSelectionService selectionService)
        {
            // When the selection service's CheckForOfflineEditor returns true, nothing is selected
            // here.
            if (selectionService.CheckForOfflineEditor(selectionStack, false) == true)
            {
                return;
            }
            // One descriptor is popped per level and matched against controls by Tag; if none
            // matches, nothing is selected.
            Node descriptor = selectionStack.Pop();
            foreach (Control control in controls)
            {
                if (control.Tag == descriptor)
                {
                    if (descriptor is Tool.SwitchablePanel.SwitchablePanelViewDescriptor)
                    {
                        SelectSwitchablePanel(selectionStack, (Tool.SwitchablePanel.SwitchablePanelView)control, parent, selectionService);
                        return;
                    }
                    // These descriptor types are treated as leaves: they are selected only when
                    // they end the path, and deeper path entries are not searched.
                    if ((descriptor is Tool.BarChart.BarChartDescriptor) || (descriptor is RoundGaugePanelDescriptor) || (descriptor is Tool.Trending.ITrendChartDescriptor) || (descriptor is Tool.XYChart.XYChartViewDescriptor) || (descriptor is Tool.EventStatusControl.EventStatusControlDescriptor))
                    {
                        if (selectionStack.Count == 0)
                        {
                            SetSelectedControl(control);
                        }
                        return;
                    }
                    // A container with more path left is searched one level down. For a stack of
                    // panel then label, the panel is popped, one entry remains, and the recursion
                    // pops the label and selects it.
                    if ((descriptor is IContainerControlDescriptor) && (selectionStack.Count > 0))
                    {
                        SelectControl(selectionStack, control.Controls, parent, selectionService);
                        return;
                    }
                    SetSelectedControl(control);
                    return;
                }
            }
        }

        private void SelectSwitchablePanel(Stack<Node> selectionStack, Tool.SwitchablePanel.SwitchablePanelView switchablePanelView, Node parent, ToolKitSelectionService selectionService)
        {
            if (selectionStack.Count == 0)
            {
                SetSelectedControl(switchablePanelView);
                return;
            }

            // With Navigate set, the next entry names the SwitchablePanel to show; if the path
            // ends there, the panel is shown but nothing is selected. Without Navigate, that entry
            // is matched against the view's child controls instead.
            if (selectionStack.Count > 0 && selectionService.Navigate)
            {
                var switchablePanel = (Tool.SwitchablePanel.SwitchablePanel)selectionStack.Pop();
                switchablePanelView.ActivePanel = switchablePanel;

                if (selectionStack.Count == 0)
                {
                    return;
                }
            }
            SelectControl(selectionStack, switchablePanelView.Controls, parent, selectionService);
        }

        /// <summary>
        /// Same as the Select but will deselect all the controls along the way including the last one,
        /// the Control collection of the just deselected control will not be enumerated.
        /// </summary>
        /// <param name="selectionStack"> stack defining the path to the control to be deselected</param>
        /// <param name="selectionService"></param>
        public void DeselectControl(Stack<Node> selectionStack, ToolKitSelectionService selectionService)
        {
            // Mirrors SelectControl, but it removes controls from the selection instead of adding
            // them.
            if (selectionStack.Count == 0)
            {
                // deselecting the page
                DeselectControl(this);
                return;
            }

            DeselectControl(selectionStack, this.Controls, selectionService);
        }

        private void DeselectControl(Control control)
        {
            ISelectionService selectionService = (ISelectionService)(GetService(typeof(ISelectionService)));
            selectionService.SetSelectedComponents(new Control[] { control }, SelectionTypes.Remove); //First deselect the control in case it was previously selected
        }

        private void DeselectControl(Stack<Node> selectionStack, Control.ControlCollection controls, ToolKitSelectionService selectionService)
        {
            if (selectionService.CheckForOfflineEditor(selectionStack, deselecting: true) == true)
            {
                return;
            }
            // Unlike the selection walk, a matched plain control does not end the loop.
            Node descriptor = selectionStack.Pop();
            foreach (Control control in controls)
            {
                if (control.Tag == descriptor)
                {
                    if (descriptor is Tool.SwitchablePanel.SwitchablePanelViewDescriptor)
                    {
                        DeselectSwitchablePanel(selectionStack, (Tool.SwitchablePanel.SwitchablePanelView)control, selectionService);
                        return;
                    }
                    if ((descriptor is Tool.BarChart.BarChartDescriptor) || (descriptor is RoundGaugePanelDescriptor) || (descriptor is Tool.Trending.ITrendChartDescriptor) || (descriptor is Tool.XYChart.XYChartViewDescriptor) || (descriptor is Tool.EventStatusControl.EventStatusControlDescriptor))
                    {
                        if (selectionStack.Count == 0)
                        {
                            DeselectControl(control);
                        }
                        return;
                    }
                    if ((descriptor is IContainerControlDescriptor) && (selectionStack.Count > 0))
                    {
                        DeselectControl(selectionStack, control.Controls, selectionService);
                        return;
                    }

                    DeselectControl(control);
                }
            }
        }

        private void DeselectSwitchablePanel(Stack<Node> selectionStack, Tool.SwitchablePanel.SwitchablePanelView switchablePanelView, ToolKitSelectionService selectionService)
        {
            // The panel entry is popped whether or not Navigate is set, and ActivePanel is left
            // unchanged.
            if (selectionStack.Count > 0)
            {
                var switchablePanel = (Tool.SwitchablePanel.SwitchablePanel)selectionStack.Pop();
            }

            if (selectionStack.Count == 0)
            {
                DeselectControl(switchablePanelView);
                return;
            }
            DeselectControl(selectionStack, switchablePanelView.Controls, selectionService);
        }

        #endregion

        /// <summary>
        /// Adds a control to the Controls.
        /// has extra logic to pass the page view as the serviceProvider to the added control if 
        /// the host is not null
        /// </summary>
        /// <param name="host"></param>
        /// <param name="control"></param>
        private void AddControl(IDesignerHost host, Control control)
        {
            if (host != null)
            {
                // Adding the control to the host container sites it, so the designer can select
                // and track it.
                host.Container.Add(control);
            }
            Controls.Add(control);
            control.Show();
        }

        private void DestroyDesigners()
        {
            IDesignerHost host = (IDesignerHost)(GetService(typeof(IDesignerHost)));
            // Outside design mode no controls were sited, so there is nothing to remove.
            if (host == null)
            {
                return;
            }

            DestroyDesigners(host, Controls);
        }

        /// <summary>
        /// Depth-first: each control's descendants leave the host container before the control
        /// itself does; the controls stay in Controls, and Clear disposes them afterwards.
        /// </summary>
        private void DestroyDesigners(IDesignerHost host, Control.ControlCollection controls)
        {
            ClearSelection();
            for (int i = 0; i < controls.Count; i++)
            {
                Control child = controls[i];
                if (child.Controls.Count > 0)
                {
                    DestroyDesigners(host, child.Controls);
                }
                host.Container.Remove(child);
            }
        }

        private void ClearSelection()
        {
            ISelectionService selectionService = (ISelectionService)(GetService(typeof(ISelectionService)));
            if (selectionService != null)
            {
                // A null component collection empties the selection; without a selection service
                // this step is skipped.
                selectionService.SetSelectedComponents(null);
            }
        }

        private void NotifyCurrentPageChanged()
        {
            if (CurrentPageChanged != null)
            {
                CurrentPageChanged(CurrentPage);
            }
        }

        private void DescriptorRemovedFromPage(IControlDescriptor controlDescriptor)
        {
            // A removal that OnControlRemoved is making for this view's own control is ignored;
            // any other removal from the model reloads the page to match it.
            if (_controlBeingRemoved == null || _controlBeingRemoved.Tag != controlDescriptor)
            {
                //
                // Reload the page to reflect changes made by 'internal' changes to the model.
                //
                ReloadPage();
            }
        }

        private void DescriptorAddedToPage(IControlDescriptor controlDescriptor)
        {
            // If a top-level control already shows the descriptor, the addition came from
            // OnControlAdded and needs no reload.
            foreach (object control in this.Controls)
            {
                if (((Control)control).Tag == controlDescriptor)
                {
                    return;
                }
            }
            //
            // Reload the page to reflect changes made by 'internal' changes to the model.
            //
            ReloadPage();
        }

        /// <summary>
        ///  Raises the System.Windows.Forms.Control.Layout event.
        /// </summary>
        protected override void OnLayout(LayoutEventArgs e)
        {
            // A ChildIndex layout follows a z-order change such as BringToFront or SendToBack; the
            // control's new index is written to the page so the child order persists.
            if (e.AffectedProperty == "ChildIndex")
            {
                _currentPage.MoveChild(e.AffectedControl.Tag as Node, Controls.GetChildIndex(e.AffectedControl));
            }
            base.OnLayout(e);
        }

        /// <summary>
        /// Raises the System.Windows.Forms.Control.ControlAdded event.
        /// </summary>
        protected override void OnControlAdded(ControlEventArgs e)
        {
            // While clearing, the whole override is skipped, base event included, so rebuilding
            // and teardown do not register controls or change the model.
            if (_isClearing)
            {
                return;
            }
            base.OnControlAdded(e);

            InitializeControl(e.Control);

            // Assumes a page is loaded; the control's Tag carries its descriptor.
            _currentPage.AddChild(e.Control.Tag as Node);
        }

        /// <summary>
        /// Raises the ControlRemoved event.
        /// </summary>
        protected override void OnControlRemoved(ControlEventArgs e)
        {
            base.OnControlRemoved(e);
            // Recorded before the model is touched so DescriptorRemovedFromPage can recognise the
            // resulting event.
            _controlBeingRemoved = e.Control;

            IParameterDocumentUserRegistryUser registryUser = GetRegistryUser(_controlBeingRemoved);
            // Controls are unregistered even while clearing, so the registry stops serving a
            // removed control.
            if (registryUser != null)
            {
                registryUser.Unregister(_parameterDocumentUserRegistry);
            }

            // Just forget the page if the page view is destroying itself
            // Since the model is already gone, we don't want to bother updating it.
            if (!_isClearing)
            {
                _currentPage.RemoveChild(e.Control.Tag as Node);
            }

            // Reset so later model removals are treated as external again.
            _controlBeingRemoved = null;
        }

        private IParameterDocumentUserRegistryUser GetRegistryUser(Control control)
        {
            IParameterDocumentUserRegistryUser registryUser = null;
            // The registry user is the control itself or, for the toolkit's ElementHost, the
            // DataContext of its hosted WPF element; the casts assume that Child is a
            // FrameworkElement and that the DataContext is an IComponent or null.
            if (control is IParameterDocumentUserRegistryUser)
            {
                registryUser = (IParameterDocumentUserRegistryUser)control;
            }
            else
            {
                if (control is Obtanix.ToolKit.WpfUtility.ElementHost)
                {
                    IComponent registryUserChild = (IComponent)((System.Windows.FrameworkElement)((Obtanix.ToolKit.WpfUtility.ElementHost)control).Child).DataContext;
                    if (registryUserChild is IParameterDocumentUserRegistryUser)
                    {
                        registryUser = (IParameterDocumentUserRegistryUser)registryUserChild;
                    }
                }
            }

            return registryUser;
        }

        /// <summary>
        /// Initializes a control. 
        /// Attempts to register a control with 
        /// a register. Controls which support 
        /// regsitration are expected to inherit from
        /// IParameterDocumentUserRegistryUser.
        /// </summary>
        /// <param name="control">
        /// A new control.
        /// </param>
        public void InitializeControl(Control control)
        {
            var registryUser = GetRegistryUser(control);
            if (registryUser != null)
            {
                // Registration uses the subclass's polling group and whatever registry is set at
                // that moment.
                registryUser.Register(_parameterDocumentUserRegistry,PollingGroupDelegate);
            }
            
        }

        /// <summary>
        /// Gets or sets the System.ComponentModel.ISite of the System.ComponentModel.Component.
        /// </summary>
        public override ISite Site
        {
            get
            {
                return base.Site;
            }
            set
            {
                base.Site = value;
            }
        }

        /// <summary>
        /// processes scrolling notifications and calls the base implementation for other types of messages.
        /// </summary>
        /// <param name="m">
        /// </param>
        protected override void WndProc(ref Message m)
        {
            // Scroll messages are processed with design-time change notifications suppressed, so
            // scrolling is not recorded as a document edit.
            if (m.Msg == WM_VSCROLL || m.Msg == WM_HSCROLL)
            {
                NotifyScrollingStateChanged(true);
                base.WndProc(ref m);
                NotifyScrollingStateChanged(false);
            }
            else
            {
                base.WndProc(ref m);
            }
        }

        private bool IsInDesignMode
        {
            get
            {
                // Design mode is detected only by whether an IDesignerHost service can be found.
                return ((IDesignerHost)(GetService(typeof(IDesignerHost)))) != null;
            }
        }

        private void NotifyScrollingStateChanged(bool scrolling)
        {
            // Outside design mode there is nothing to suppress; in design mode the
            // IToolDocumentProvider service must exist.
            if (!IsInDesignMode)
            {
                return;
            }
            IToolDocumentProvider toolKitDocumentProvider = (IToolDocumentProvider)GetService(typeof(IToolDocumentProvider));
            toolKitDocumentProvider.ToolDocument.IgnoreChangeNotification = scrolling;
        }

        /// <summary>
        /// Gets a pagesViewModel service
        /// </summary>
        /// <param name="serviceType"></param>
        /// <returns></returns>
        public object GetService(Type serviceType)
        {
            // PagesViewModel is answered directly, which is how the visibility editor view model
            // obtains it from this view; other services are tried first on ServiceProvider and
            // then on the base component.
            if (serviceType == typeof(PagesViewModel))
            {
                return this.PagesViewModel;
            }
            IServiceProvider serviceProvider = ServiceProvider;
            object service = serviceProvider != null ? serviceProvider.GetService(serviceType) : null;
            if (service == null)
            {
                service = base.GetService(serviceType);
            }

            return service;
        }

        /// <summary>
        /// Services for components within this view.
        /// </summary>
        public virtual IServiceProvider ServiceProvider { get; protected set; }

        public void BringToFront(Control selection)
        {
            // Changes the z-order, which OnLayout mirrors into the page model.
            selection.BringToFront();
        }

        public void SendToBack(Control selection)
        {
            // Same as BringToFront: the new index reaches the page through OnLayout.
            selection.SendToBack();
        }

        #endregion

    }
}
