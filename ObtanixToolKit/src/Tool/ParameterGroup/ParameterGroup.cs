/*
 * Lays out parameter rows as a single top-down column with a painted title band and an optional
 * right-hand separator. It sizes each row to the group's width and grows the group's height to fit
 * its rows. It lines up every IParameterGroupRow's value column on one shared left edge. When a
 * row is added, OnControlAdded hooks the row's alignment event, registers the row with the
 * parameter-document registry and queues it in _notLayedOutControls; OnLayout or AddControl then
 * sizes the row and realigns all rows. Registry registration and parameter notifications are
 * passed down to the children, including WPF content whose DataContext sits inside an ElementHost.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool.ParameterGroup
{
    /// <summary>
    /// The designer attribute ties the group to ParameterGroupDesigner, so design-time rows are
    /// also added to the designer host's container in AddControl.
    /// </summary>
    [Serializable()]
    [Designer(typeof(ParameterGroupDesigner))]
    public class ParameterGroup : FlowLayoutPanel, IServiceProvider, IParameterDocumentUserRegistryUser, IParameterDocumentUser
    {
        /// <summary>
        /// Handlers receive the affected row and the group that raised the event.
        /// </summary>
        public delegate void RowAddedRemovedDelegate(Control row, ParameterGroup parameterGroup);
        /// <summary>
        /// Raised at the start of Dispose, before the components, the descriptor subscription and
        /// the registry are released, with this group as the argument.
        /// </summary>
        public event Action<object> DisposeStarted;
        public event RowAddedRemovedDelegate RowAdded;
        public event RowAddedRemovedDelegate RowRemoved;

        public const string DefaultTitle = "Add Title Here";
        private ParameterGroupDescriptor _descriptor;
        private bool _showRightSeparator;
        /// <summary>
        /// Set once any child has been registered; Register then skips walking the children again
        /// until Unregister resets it.
        /// </summary>
        private bool _componentsRegistered;
        private LocalizedString _title;
        private ParameterDocumentUserRegistry _parameterDocumentRegistrationService;
        /// <summary>
        /// Kept with the registry so that rows added later can be registered with the same
        /// polling-group provider.
        /// </summary>
        private ParameterDocumentUserRegistry.PollingGroupProviderDelegate _pollingGroupProviderDelegate;
        private Container _components;
        /// <summary>
        /// Records that alignment was requested before the control was created; OnCreateControl
        /// consumes it and runs the alignment once.
        /// </summary>
        private bool _setLeftEdgeOnCreation;
        /// <summary>
        /// While true, RowAdded and RowRemoved are not raised, though the rows are still sized and
        /// registered.
        /// </summary>
        private bool _initializing;
        /// <summary>
        /// True only during Clear; it makes OnControlAdded return at once and suppresses
        /// RowRemoved.
        /// </summary>
        private bool _isClearing;
        private readonly Brush _textBrush = SystemBrushes.ControlText;
        private readonly Font _textFont = new Font("Microsoft Sans Serif", 8.25f);
        private readonly StringFormat _titleStringFormat = new StringFormat(StringFormatFlags.NoWrap);
        private readonly PointF _titleLocation = new PointF(0, 0);
        /// <summary>
        /// Rows that were added but not yet sized by OnLayout; AddControl removes its row directly
        /// because it sizes that row itself.
        /// </summary>
        private readonly List<Control> _notLayedOutControls = new List<Control>();

        public ParameterGroup()
        {
            InitializeComponent();
            // Padding.Top of 15 reserves the band where OnPaint draws the title.
            InitializeProperties();
            AccessibleName = this.GetType().ToString();
        }

        public ParameterGroup(ParameterGroupDescriptor descriptor)
          : this()
        {
            _descriptor = descriptor;
            // Removing a descriptor child node removes the row whose Tag is that node; Dispose
            // undoes this subscription.
            _descriptor.ChildRemoved += new Action<Node>(ChildGraphNodeRemoved);
        }



        protected override void Dispose(bool disposing)
        {
            // The IsDisposed check stops DisposeStarted and the unsubscription from running a
            // second time.
            if (!IsDisposed && disposing)
            {
                if (DisposeStarted != null)
                    DisposeStarted(this);
                if (_components != null)
                    _components.Dispose();
                if (_descriptor != null)
                {
                    // A new delegate instance still unsubscribes, because delegate equality
                    // compares the target and the method.
                    _descriptor.ChildRemoved -= new Action<Node>(ChildGraphNodeRemoved);
                    _descriptor = null;
                }
                if (_parameterDocumentRegistrationService != null)
                {
                    // This walks the children and clears the stored registry, so later removals no
                    // longer unregister.
                    Unregister(_parameterDocumentRegistrationService);
                }
            }

            base.Dispose(disposing);
        }

        #region Component Designer generated code


        private void InitializeComponent()
        {
            this.Width = 300;
            this.Height = 50;
        }

        private void InitializeProperties()
        {
            // Both separators depend on the client size, so the whole control is repainted on
            // every resize.
            ResizeRedraw = true;
            // DrawTitle measures the title within Padding.Top, so 15 is the title band height and
            // the first row starts below it.
            Padding = new Padding(5, 15, 5, 5);
            FlowDirection = FlowDirection.TopDown;
            // Without wrapping, rows stay in one column however tall the group grows.
            WrapContents = false;
        }

        #endregion

        #region User Properties

        public event EventHandler TitleChanged;
        public event EventHandler ShowRightSeparatorChanged;

        [Category("Appearance")]
        [Description("The text that describes the group.")]
        public LocalizedString Title
        {
            get
            {
                return _title;
            }
            set
            {
                _title = value;
                if (TitleChanged != null)
                {
                    TitleChanged(this, new EventArgs());
                }
                Invalidate();
            }
        }

        [Category("Appearance")]
        [Description("Show a separator line on right side of the group.")]
        [DefaultValue(false)]
        public bool ShowRightSeparator
        {
            get
            {
                return _showRightSeparator;
            }
            set
            {
                _showRightSeparator = value;
                Invalidate();
                if (ShowRightSeparatorChanged != null)
                {
                    ShowRightSeparatorChanged(this, new EventArgs());
                }
            }
        }

        internal bool Initializing
        {
            get { return _initializing; }
            set { _initializing = value; }
        }

        #endregion

        #region Public Methods

        public void AddControl(Control newRow)
        {
            // Appends the row after all existing controls.
            AddControl(newRow, Controls.Count);
        }

        public void AddControl(Control newRow, int insertIndex)
        {
            // A row already present is ignored entirely: it is not moved to insertIndex and not
            // resized.
            if (Controls.Contains(newRow))
            {
                return;
            }

            // Add components to the designer's host.
            IDesignerHost service = GetService(typeof(IDesignerHost)) as IDesignerHost;

            // The service is found only when a parent chain provides IDesignerHost, which normally
            // happens at design time.
            if (service != null)
            {
                service.Container.Add(newRow);
            }

            // Add the row to the parameter group's list
            Controls.Add(newRow);
            // Controls.Add appends the row and fires OnControlAdded, which queues the row;
            // SetChildIndex then moves it into place.
            Controls.SetChildIndex(newRow, insertIndex);
            // The row is sized just below, so it is dropped from the pending list and OnLayout
            // will not size it again.
            _notLayedOutControls.Remove(newRow);

            ResizeRow(newRow);

            //Align the row values of all rows to a common edge
            SetValueComponentLeftEdge();
        }

        public void Clear()
        {
            // Each removal still runs OnControlRemoved, which unhooks, unregisters and resizes,
            // but RowRemoved is not raised.
            _isClearing = true;
            
            SuspendLayout();

            // The controls are copied first because Clear empties the collection, and each is
            // disposed only after it has been detached.
            Control[] removeControls = new Control[Controls.Count];
            Controls.CopyTo(removeControls, 0);
            Controls.Clear();

            foreach (Control c in removeControls)
            {
                c.Dispose();
            }

            // false defers any layout pass to the next natural layout.
            ResumeLayout(false);

            _isClearing = false;
        }

        // Main Function to manage when resizing is necessary.
        public void ResizeHeight()
        {
            // Only IParameterGroupRow controls are counted. For example, two rows 20 high with
            // margins of 3 and 3 give 52; adding padding of 15 and 5 gives 72, so a group 50 high
            // grows to 72 and a group 100 high stays at 100.
            int contentHeight = 0;

            foreach (Control c in Controls)
            {
                if (c is IParameterGroupRow)
                {
                    contentHeight += c.Height + c.Margin.Top + c.Margin.Bottom;
                }
            }

            // Resize the parameter group (do not shrink, but expand as needed)
            Height = Math.Max(Height, contentHeight + Padding.Top + Padding.Bottom);
        }

        private void ResizeRows()
        {
            foreach (Control control in Controls)
            {
                if (control is IParameterGroupRow)
                {
                    ResizeRow(control);
                }
            }
            SetValueComponentLeftEdge();
        }

        private void ResizeRow(Control row)
        {
            // With Width 300, padding of 5 and 5 and row margins of 3 and 3, the row becomes 284
            // wide; Math.Max keeps it from going negative on very narrow groups.
            row.Width = Math.Max(0, Width - Padding.Left - Padding.Right - row.Margin.Left - row.Margin.Right);
        }

        protected override void OnControlRemoved(ControlEventArgs e)
        {
            base.OnControlRemoved(e);

            // ResizeHeight only grows the group, so removing a row never shrinks it.
            ResizeHeight();

            // The removed row may have held the smallest preferred edge, so it is unhooked first
            // and the rest are realigned.
            if (e.Control is IParameterGroupRow)
            {
                ((IParameterGroupRow)e.Control).ValueAlignmentRequested -= OnRowResizeRequest;
                SetValueComponentLeftEdge();
            }

            IParameterDocumentUserRegistryUser pdr = GetRegistryUser(e.Control);
            if ((pdr != null) && (_parameterDocumentRegistrationService != null))
            {
                pdr.Unregister(_parameterDocumentRegistrationService);
            }
            // Rows removed during Clear or while Initializing raise no RowRemoved.
            if (!_isClearing && !Initializing && RowRemoved != null)
            {
                RowRemoved(e.Control, this);
            }
        }

        /// <summary>
        /// The shared edge is the minimum of all preferred edges. For example, preferences of 120,
        /// 95 and 140 set every row to 95. With no rows, int.MaxValue is computed but never
        /// applied.
        /// </summary>
        private void SetValueComponentLeftEdge()
        {
            // Before the handle exists the row widths are not final, so alignment is deferred to
            // OnCreateControl.
            if (Created)
            {
                int sharedLeftEdge = int.MaxValue;
                foreach (Control ctrl in Controls)
                {
                    if (ctrl is IParameterGroupRow)
                    {
                        sharedLeftEdge = Math.Min(sharedLeftEdge, ((IParameterGroupRow)ctrl).PreferredValueComponentLeftEdge);
                    }
                }
                foreach (Control ctrl in Controls)
                {
                    if (ctrl is IParameterGroupRow)
                    {
                        ((IParameterGroupRow)ctrl).ValueComponentLeftEdge = sharedLeftEdge;
                    }
                }
            }
            else
            {
                _setLeftEdgeOnCreation = true;
            }
        }

        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            // The flag is cleared before aligning, so the deferred alignment runs at most once per
            // pending request.
            if (_setLeftEdgeOnCreation)
            {
                _setLeftEdgeOnCreation = false;
                SetValueComponentLeftEdge();
            }
        }

        protected override void OnControlAdded(ControlEventArgs e)
        {
            // A control added while Clear runs skips the base handling, height growth, event
            // hookup, registration and RowAdded.
            if (_isClearing)
            {
                return;
            }

            base.OnControlAdded(e);

            ResizeHeight();

            if (e.Control is IParameterGroupRow)
            {
                ((IParameterGroupRow)e.Control).ValueAlignmentRequested += OnRowResizeRequest;
                // The row is queued so that its first OnLayout sets its width and grows the group
                // to fit it.
                _notLayedOutControls.Add(e.Control);
            }

            // This registers the control only if a registry is already known; otherwise the later
            // Register call reaches it by walking Controls.
            RegisterControl(e.Control);

            if (!Initializing && RowAdded != null)
            {
                RowAdded(e.Control, this);
            }
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);

            // This branch handles the first layout of a queued row; other layouts of existing rows
            // fall through to the Bounds check.
            if (Controls.Contains(levent.AffectedControl) && (levent.AffectedControl is IParameterGroupRow))
            {
                if (_notLayedOutControls.Count < 1)
                    return;

                if (!_notLayedOutControls.Contains(levent.AffectedControl))
                    return;

                int adjustedHeight = 0;
                foreach (Control control in Controls)
                {
                    // Already laid-out controls that implement ISerializable count towards the
                    // height; the queued controls are left out.
                    if ((control is ISerializable) && (!_notLayedOutControls.Contains(control)))
                    {
                        adjustedHeight += control.Height + control.Margin.Top + control.Margin.Bottom;
                    }
                }
                // The affected row's full height is added on top. For example, 40 of existing rows
                // plus a row of 20 with margins of 3 and 3, plus padding of 20, gives 86, and the
                // group grows to 86 if it is shorter.
                Height = Math.Max(Height,
                  adjustedHeight + levent.AffectedControl.Height + levent.AffectedControl.Margin.Top +
                  levent.AffectedControl.Margin.Bottom + Padding.Top + Padding.Bottom);
                // Unlike ResizeRow, this width ignores the row's own margins.
                levent.AffectedControl.Width = Width - Padding.Left - Padding.Right;
                _notLayedOutControls.Remove(levent.AffectedControl);
                SetValueComponentLeftEdge();
            }
            else if (levent.AffectedProperty != null && levent.AffectedProperty.Equals("Bounds"))
            {
                ResizeRows();
            }
        }

        /// <summary>
        /// Each row's ValueAlignmentRequested is routed here, so any row's layout change resizes
        /// and realigns every row.
        /// </summary>
        public void OnRowResizeRequest()
        {
            ResizeRows();
        }

        /// <summary>
        /// Draws the unwrapped title at the top-left, clipped to the width and to Padding.Top, and
        /// returns its rectangle so that the top separator can start after the text.
        /// </summary>
        private RectangleF DrawTitle(Graphics graphics)
        {
            SizeF size = new SizeF(Width, Padding.Top);
            SizeF titleSize = graphics.MeasureString(((Title == null) ? null : Title.ToString()), _textFont, size, _titleStringFormat);
            RectangleF titleRect = new RectangleF(this._titleLocation, titleSize);
            graphics.DrawString(((Title == null) ? null : Title.ToString()), _textFont, _textBrush, titleRect, _titleStringFormat);

            return titleRect;
        }

        private void DrawRightSeparator(Graphics graphics, Pen drawingPen)
        {
            drawingPen.Color = SystemColors.ControlLightLight;
            graphics.DrawLine(drawingPen, ClientRectangle.Width - 4, Padding.Top, ClientRectangle.Width - 4,
                              ClientRectangle.Height - Padding.Bottom);
            drawingPen.Color = ControlPaint.ContrastControlDark;
            graphics.DrawLine(drawingPen, ClientRectangle.Width - 5, Padding.Top, ClientRectangle.Width - 5,
                              ClientRectangle.Height - Padding.Bottom);
        }

        /// <summary>
        /// Draws a horizontal dark line and a light line one pixel below it, from start to
        /// Padding.Left short of the right edge.
        /// </summary>
        private void DrawTopSeparator(Graphics graphics, PointF start, Pen drawingPen)
        {
            drawingPen.Color = ControlPaint.ContrastControlDark;
            graphics.DrawLine(drawingPen, start.X, start.Y, ClientRectangle.Width - Padding.Left, start.Y);
            drawingPen.Color = SystemColors.ControlLightLight;
            graphics.DrawLine(drawingPen, start.X, start.Y + 1, ClientRectangle.Width - Padding.Left, start.Y + 1);
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            // One pen is shared by both separators; each draw sets its color, and it is disposed
            // after painting.
            Pen drawingPen = new Pen(SystemColors.Control);

            if (Title != null && Title.ToString().Length > 0)
            {
                RectangleF titleRect = DrawTitle(pe.Graphics);
                // The line starts 2 pixels right of the title and at its vertical middle; a title
                // 12 high at top 0 gives y 6.
                DrawTopSeparator(pe.Graphics, new PointF(titleRect.Right + 2, titleRect.Height / 2 + titleRect.Top), drawingPen);
            }

            if (ShowRightSeparator)
                DrawRightSeparator(pe.Graphics, drawingPen);

            base.OnPaint(pe);
            drawingPen.Dispose();
        }

        #endregion

        #region IServiceProvider Members

        public object GetService(Type serviceType)
        {
            // Fetch the parent's service port
            IServiceProvider serviceProvider = Parent as IServiceProvider;
            // Without a service-providing parent every lookup yields null, so AddControl skips the
            // designer container.
            if (serviceProvider == null)
            {
                return null;
            }
            else
            {
                // Retrieve the requested service
                return serviceProvider.GetService(serviceType);
            }
        }

        #endregion IServiceProvider Members

        #region IParameterDocumentUserRegistryUser Members

        public void Register(ParameterDocumentUserRegistry registrationService,
          ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider)
        {
            // The registry is stored so that OnControlAdded can register rows added later.
            _parameterDocumentRegistrationService = registrationService;
            _pollingGroupProviderDelegate = pollingGroupProvider;

            // Once registered, the children are not registered again, even when a different
            // registry is passed in.
            if (!_componentsRegistered)
            {
                foreach (Control control in Controls)
                {
                    RegisterControl(control);
                }
            }
        }

        private void RegisterControl(Control control)
        {
            IParameterDocumentUserRegistryUser uiDocRegistrationService = GetRegistryUser(control);
            if (uiDocRegistrationService != null && _parameterDocumentRegistrationService != null)
            {
                uiDocRegistrationService.Register(_parameterDocumentRegistrationService,
                  _pollingGroupProviderDelegate);
                // The flag is set only when a child actually registered, so a group with no
                // registry users walks its children again on the next Register.
                _componentsRegistered = true;
            }
        }

        /// <summary>
        /// The registry user is either the control itself or, for an ElementHost, the DataContext
        /// of its WPF child. The casts require that child to be a FrameworkElement whose
        /// DataContext is an IComponent or null; anything else throws an InvalidCastException.
        /// </summary>
        private IParameterDocumentUserRegistryUser GetRegistryUser(Control control)
        {
            IParameterDocumentUserRegistryUser uiDocRegistrationService = null;
            if (control is IParameterDocumentUserRegistryUser)
            {
                uiDocRegistrationService = control as IParameterDocumentUserRegistryUser;
            }
            else if (control is System.Windows.Forms.Integration.ElementHost)
            {
                System.Windows.Forms.Integration.ElementHost host = control as System.Windows.Forms.Integration.ElementHost;
                IComponent content = (IComponent)((System.Windows.FrameworkElement)host.Child).DataContext;

                if (content is IParameterDocumentUserRegistryUser)
                {
                    uiDocRegistrationService = content as IParameterDocumentUserRegistryUser;
                }
            }
            return uiDocRegistrationService;
        }

        /* This is called when the containing control is told to remove itself and
         * free up all of its resources.  This containing control isn't the creator.
         * Warn the controls they should release themselves. */
        public void Unregister(ParameterDocumentUserRegistry registrationService)
        {
            // Nothing happens if Register was never called. Children are unregistered from the
            // service passed in, not from the stored one.
            if (_parameterDocumentRegistrationService == null)
                return;

            foreach (Control control in Controls)
            {
                IParameterDocumentUserRegistryUser uiDocRegistrationService = GetRegistryUser(control);
                if (uiDocRegistrationService != null)
                {
                    uiDocRegistrationService.Unregister(registrationService);
                }
            }

            _componentsRegistered = false;
            _parameterDocumentRegistrationService = null;
        }

        #endregion IParameterDocumentUserRegistryUser Members

        #region IParameterDocumentUser Members

        public void ParametersAvailable(IParameterDocument paramDocument, IParameterPollingGroup pollingGroup)
        {
            // Only direct children implementing IParameterDocumentUser are notified; content
            // inside an ElementHost is not reached here or in the two methods below.
            foreach (Control control in Controls)
            {
                if (control is IParameterDocumentUser)
                {
                    ((IParameterDocumentUser)control).ParametersAvailable(paramDocument, pollingGroup);
                }
            }
        }

        public void ParametersUnavailable(IParameterPollingGroup pollingGroup)
        {
            foreach (Control control in Controls)
            {
                if (control is IParameterDocumentUser)
                {
                    ((IParameterDocumentUser)control).ParametersUnavailable(pollingGroup);
                }
            }
        }

        public void SecurityLevelChanged(IParameterPollingGroup pollingGroup)
        {
            foreach (Control control in Controls)
            {
                if (control is IParameterDocumentUser)
                {
                    ((IParameterDocumentUser)control).SecurityLevelChanged(pollingGroup);
                }
            }
        }

        #endregion IParameterDocumentUser Members

        // Handle event when child is deleted from graph
        // Graph does not know how to delete UI element so we will delete it here.
        private void ChildGraphNodeRemoved(Node node)
        {
            // Rows are matched to the node by reference through Tag, and only the first match is
            // taken.
            Control control = null;
            foreach (Control c in Controls)
            {
                if (c.Tag == node)
                {
                    control = c;
                    break;
                }
            }

            if (control != null)
            {
                // Removal runs OnControlRemoved, which unhooks and unregisters the row and may
                // raise RowRemoved; the control is not disposed here.
                Controls.Remove(control);
            }
        }
    }
}
