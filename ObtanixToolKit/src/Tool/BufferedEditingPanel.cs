/*
 * Hosts a group of child editors whose parameter changes are held in a view model until the user
 * applies or cancels them. The two-argument constructor ties the view model's invalid state to an
 * error label, and the descriptor's child removal to removing the matching child control. Register
 * takes the registry from the view model, registers every child (directly or through a hosted WPF
 * view's data context) and subscribes to write progress. Children added or removed later are
 * registered or unregistered in OnControlAdded and OnControlRemoved. Apply disables the buttons
 * and shows a progress bar that advances per written parameter until WriteFinished hides it. In a
 * designer host, AddControl and Clear keep the designer container in step with Controls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Drawing;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.ToolKit.BufferedEditing;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKit.WpfUtility;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// A panel for gathering buffered parameter changes.
    /// </summary>
    [Designer(typeof(BufferedEditingPanelDesigner))]
    public class BufferedEditingPanel : UserControl, IParameterDocumentUser, IParameterDocumentUserRegistryUser, IServiceProvider, IControlCollectionService
    {
        /// <summary>
        /// Horizontal inset of the title in pixels: DrawTitle uses it as the x offset and subtracts
        /// it twice from Width for the widest title, so a 502-pixel panel allows 488.
        /// </summary>
        private const float TitlePadding = 7;
        private readonly PointF _titleLocation = new PointF();
        /// <summary>
        /// Set only by the two-argument constructor; Register, Unregister and the button and
        /// progress handlers all read it.
        /// </summary>
        private BufferedEditingViewModel _viewModel;
        /// <summary>
        /// Null until Register runs; RegisterControl and OnControlRemoved skip any child while it
        /// is null.
        /// </summary>
        private ParameterDocumentUserRegistry _parameterDocumentUserRegistry;
        /// <summary>
        /// Passed on unchanged to each child registry user when that child is registered.
        /// </summary>
        private ParameterDocumentUserRegistry.PollingGroupProviderDelegate _pollingGroupProvider;
        /// <summary>
        /// True only while Clear runs: OnControlAdded then returns early and OnControlRemoved
        /// raises no PanelControlRemoved, so tearing down children signals no listeners.
        /// </summary>
        private bool _isClearing = false;
        private LocalizedString _title;
        private BufferedEditingViewDescriptor _descriptor;
        private IContainer components;
        private ToolTip _toolTip;
        private Button _applyButton;
        private Button _cancelButton;
        private ProgressBar _progressBar;
        private Label _errorLabel;

        /// <summary>
        /// Initializes a new instance of the BufferedEditingPanel class.
        /// </summary>
        public BufferedEditingPanel()
        {
            InitializeComponent();

            // UserPaint with AllPaintingInWmPaint and DoubleBuffer lets OnPaint draw the title and
            // border into a buffer without a separate background erase, which avoids flicker.
            SetStyle(ControlStyles.UserPaint | ControlStyles.SupportsTransparentBackColor |
               ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);

            // The border corners come from ClientRectangle, so the whole control must repaint on
            // every resize, not only the newly exposed strip.
            ResizeRedraw = true;
        }

        /// <summary>
        /// Initializes a new instance of a BufferedEditingPanel.
        /// </summary>
        public BufferedEditingPanel(BufferedEditingViewModel viewModel, BufferedEditingViewDescriptor descriptor)
            : this()
        {
            _viewModel = viewModel;
            _descriptor = descriptor;
            _viewModel.InvalidStateChanged += ViewModel_InvalidStateChanged;
            // Called once by hand so the error label already matches an invalid state the view
            // model had before the subscription.
            ViewModel_InvalidStateChanged(_viewModel.IsInvalidState);
            // A removed descriptor child leads to removing the control whose Tag is that node; see
            // ChildGraphNodeRemoved.
            _descriptor.ChildRemoved += ChildGraphNodeRemoved;
        }

        /// <summary>
        /// Raised when the Title is changed.
        /// </summary>
        public event EventHandler TitleChanged;

        /// <summary>
        /// Raised when a control is added to this panel.
        /// </summary>
        public event Action<Control, BufferedEditingPanel> PanelControlAdded;

        /// <summary>
        /// Raised when a control is removed from this panel.
        /// </summary>
        public event Action<Control, BufferedEditingPanel> PanelControlRemoved;

        /// <summary>
        /// Gets or sets the title for this group.
        /// </summary>
        [Category("Appearance")]
        [Description("The text that describes the group of components.")]
        public LocalizedString Title
        {
            get { return _title; }

            set
            {
                _title = value;
                // The event is raised before Invalidate; the repaint redraws the title and the gap
                // it leaves in the top border.
                SignalPropertyChanged(TitleChanged);
                Invalidate();
            }
        }
        
        /// <summary>
        /// Gets or sets whether or not this panel is in a constructing state.
        /// Used to limit signaling events thrown by <see cref="OnControlAdded"/>.
        /// </summary>
        internal bool Initializing { get; set; }

        /// <summary>
        /// Gets the controls which are not to be shown in a Name binding editor.
        /// </summary>
        internal List<Control> NonEditableControls
        {
            get
            {
                // A new list on each call, so callers compare by reference against the built-in
                // apply button, cancel button and error label.
                return new List<Control>
                {
                    _applyButton,
                    _cancelButton,
                    _errorLabel,
                };
            }
        }

        /// <summary>
        /// Get the controls which are not to be shown when the BufferedEditingPanel is toggled in design mode.
        /// </summary>
        internal List<Control> HiddenControls
        {
            get
            {
                // Only the progress bar, which is shown just while a write is in progress.
                return new List<Control>
                {
                    _progressBar
                };
            }
        }

        /// <summary>
        /// Gets the value defining whether or not this control is in an invalid state.
        /// </summary>
        internal bool IsInvalidState
        {
            get
            {
                // Mirrors the error label's visibility, which only ViewModel_InvalidStateChanged
                // sets, so it reports the last state the view model signalled.
                return _errorLabel.Visible;
            }
        }

        private void SignalPropertyChanged(EventHandler eventHandler)
        {
            // The delegate arrives as a parameter, so the null check and the call use the same
            // instance; with no subscribers nothing is raised.
            if (eventHandler != null)
            {
                eventHandler(this, new EventArgs());
            }
        }
        
        #region IParameterDocumentUser
        /// <summary>
        /// The panel takes no action of its own when parameters become available or unavailable or
        /// the security level changes.
        /// </summary>
        public void ParametersAvailable(IParameterDocument paramDocument, IParameterPollingGroup pollingGroup)
        {
        }

        public void ParametersUnavailable(IParameterPollingGroup pollingGroup)
        {
        }

        public void SecurityLevelChanged(IParameterPollingGroup pollingGroup)
        {

        }

        /// <summary>
        /// Registers this user of "IParameterDocument" services with "ParameterDocumentUserRegistry".
        /// </summary>
        /// <param name="registrationService">The "ParameterDocumentUserRegistry" containing "IParameterDocument's" that change with the connection.</param>
        /// <param name="pollingGroupProvider">the method to be called to supply the polling group</param>
        public void Register(ParameterDocumentUserRegistry registrationService, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider)
        {
            // The registry comes from the view model, not from registrationService; it must be set
            // before the loop, because RegisterControl skips every child while the field is null.
            _parameterDocumentUserRegistry = _viewModel.GetParameterDocumentUserRegistry();
            _pollingGroupProvider = pollingGroupProvider;

            // Children already present are registered here; those added afterwards are registered
            // by OnControlAdded.
            foreach (Control control in Controls)
            {
                RegisterControl(control);
            }

            // These four subscriptions are removed only by Unregister, so each Register call must
            // be paired with one Unregister or the handlers run more than once.
            _viewModel.ParameterWritten += ParameterWritten;
            _viewModel.WriteFinished += ApplyFinished;
            _viewModel.HasBufferedChangesChanged += HasBufferedChangesChanged;
            _viewModel.DeviceAvailabilityChanged += DeviceAvailabilityChanged;
        }

        /// <summary>
        /// Registers this user of "IParameterDocument" services with "ParameterDocumentUserRegistry".
        /// </summary>
        /// <param name="registrationService">The "ParameterDocumentUserRegistry" containing "IParameterDocument's" that change with the connection.</param>
        public void Unregister(ParameterDocumentUserRegistry registrationService)
        {
            // Children are unregistered the same way Register found them, directly or through a
            // hosted WPF view's data context.
            foreach (Control child in Controls)
            {
                var registryUser = GetRegistryUser(child);
                if (registryUser != null)
                {
                    // Unregisters from the registry stored in Register rather than from the
                    // argument, matching where the child was registered.
                    registryUser.Unregister(_parameterDocumentUserRegistry);
                }
            }
            
            _viewModel.ParameterWritten -= ParameterWritten;
            _viewModel.WriteFinished -= ApplyFinished;
            _viewModel.HasBufferedChangesChanged -= HasBufferedChangesChanged;
            _viewModel.DeviceAvailabilityChanged -= DeviceAvailabilityChanged;
        }
        #endregion

        #region IServiceProvider
        /// <summary>
        /// Gets the <see cref="System.IServiceProvider"/> from this <see cref="BufferedEditingPanel"/>'s parent
        /// and returns the result of it calling <see cref="System.IServiceProvider.GetService"/>.
        /// </summary>
        /// <param name="serviceType">The service type.</param>
        public object GetService(Type serviceType)
        {
            // With no parent, or a parent that is not a service provider, every service is null:
            // IsInDesignMode is then false and AddControl and DestroyDesigners skip their designer
            // steps.
            var serviceProvider = Parent as IServiceProvider;
            if (serviceProvider == null)
            {
                return null;
            }

            return serviceProvider.GetService(serviceType);
        }
        #endregion

        #region IControlCollectionService
        /// <summary>
        /// Adds a control to the Controls collection and places the control in the design surface.
        /// </summary>
        /// <param name="control">The control to add and place.</param>
        public void AddControl(Control control)
        {
            // Add the component to the designer.
            if (GetService(typeof(IDesignerHost)) is IDesignerHost designer)
            {
                // Joining the designer container first makes the control a designed component
                // before it becomes a child; outside a designer only Controls changes.
                designer.Container.Add(control);
            }

            // Triggers OnControlAdded, which raises PanelControlAdded and registers the control
            // with the parameter registry.
            Controls.Add(control);

            // When components are added from the toolbox, they are invisible by default because they don't have a parent yet.
            // We explicitly call Show() to make the component visible on the design surface.
            control.Show();
        }

        /// <summary>
        /// Adds a control to the BufferedEditingPanel and automatically sizes the panel to the control's size.
        /// </summary>
        /// <param name="control">The control to add and display.</param>
        public void AddControlAndAutoSizeTo(Control control)
        {
            AddControl(control);

            // The same margin is used on the left, top and right, and three times in the height to
            // leave a row for the buttons.
            int padding = 14;

            control.Location = new Point(padding, padding);

            // Example: a 200×100 control with the 23-pixel apply button gives a 228×165 panel
            // (200+28, 100+42+23).
            Size = new Size(control.Width + padding * 2, control.Height + padding * 3 + _applyButton.Height);
        }
        #endregion

        /// <summary>
        /// Removes all of the <see cref="Controls"/> from this instance.
        /// </summary>
        public void Clear()
        {
            // Set first so the add and remove overrides stay quiet during teardown; cleared again
            // at the end.
            _isClearing = true;
            // Designers are removed from the host while the controls are still children, so the
            // recursion can still walk them.
            DestroyDesigners();
            SuspendLayout();
            // Controls.Clear empties the collection, so a copy is kept to dispose each control
            // afterward; this includes the built-in buttons, error label and progress bar.
            var array = new Control[Controls.Count];
            Controls.CopyTo(array, 0);
            Controls.Clear();

            foreach (Control control in array)
            {
                control.Dispose();
            }

            // Passing false skips an immediate layout pass for a panel that has just been emptied.
            ResumeLayout(false);
            _isClearing = false;
        }

        private void DestroyDesigners()
        {
            var designerHost = GetService(typeof(IDesignerHost)) as IDesignerHost;

            if (designerHost == null)
            {
                return;
            }

            DestroyDesigners(designerHost, Controls);
        }

        private void DestroyDesigners(IDesignerHost host, Control.ControlCollection controls)
        {
            // Clears the designer selection first so that no component being removed stays
            // selected; this runs again at each nested level.
            ClearSelection();
            
            for (int i = 0; i < controls.Count; i++)
            {
                Control c = controls[i];
            
                // Depth first: a control's descendants leave the designer container before the
                // control itself.
                if (c.Controls.Count > 0)
                {
                    DestroyDesigners(host, c.Controls);
                }
            
                host.Container.Remove(c);
            }
        }

        private void ClearSelection()
        {
            // The cast of a missing service yields null, and the null-conditional call then does
            // nothing.
            var selectionService = (ISelectionService)GetService(typeof(ISelectionService));
            selectionService?.SetSelectedComponents(null);
        }

        protected override void OnControlAdded(ControlEventArgs e)
        {
            // Returns before base.OnControlAdded, so during Clear neither the ControlAdded event
            // nor registration happens.
            if (_isClearing)
            {
                return;
            }

            base.OnControlAdded(e);
            // While Initializing is set, only the PanelControlAdded event is suppressed; the
            // control is still registered below.
            if (!Initializing && PanelControlAdded != null)
            {
                PanelControlAdded(e.Control, this);
            }

            // Does nothing before Register has stored the registry; Register's own loop covers
            // those children.
            RegisterControl(e.Control);
        }

        protected override void OnControlRemoved(ControlEventArgs e)
        {
            base.OnControlRemoved(e);

            // Unregistration happens even during Clear or initialization; only the
            // PanelControlRemoved event is suppressed there.
            IParameterDocumentUserRegistryUser registeredUser = GetRegistryUser(e.Control);
            if (registeredUser != null && _parameterDocumentUserRegistry != null)
            {
                registeredUser.Unregister(_parameterDocumentUserRegistry);
            }

            if (!_isClearing && !Initializing && PanelControlRemoved != null)
            {
                PanelControlRemoved(e.Control, this);
            }
        }

        private void RegisterControl(Control control)
        {
            IParameterDocumentUserRegistryUser registeredUser = GetRegistryUser(control);
            if (registeredUser != null && _parameterDocumentUserRegistry != null)
            {
                registeredUser.Register(_parameterDocumentUserRegistry, _pollingGroupProvider);
            }
        }

        /// <summary>
        /// Returns the control itself when it implements the interface, otherwise the DataContext
        /// of an ElementHost's WPF child, and null in every other case.
        /// </summary>
        private IParameterDocumentUserRegistryUser GetRegistryUser(Control control)
        {
            IParameterDocumentUserRegistryUser registryUser = null;
            if (control is IParameterDocumentUserRegistryUser)
            {
                registryUser = (IParameterDocumentUserRegistryUser)control;
            }
            else if (control is ElementHost)
            {
                var host = (ElementHost)control;

                // A WPF-hosted control counts as a registry user only through its DataContext,
                // and only when the host's Child is a FrameworkElement.
                var userControl = host.Child as System.Windows.FrameworkElement;
                var context = userControl?.DataContext;

                if (context is IParameterDocumentUserRegistryUser)
                {
                    registryUser = (IParameterDocumentUserRegistryUser)context;
                }
            }
            return registryUser;
        }

        /// <summary>
        /// Checks to see if the <see cref="StreamingContext"/> is a clipboard operation,
        /// if it is then all the serialization will be done with default values.
        /// </summary>
        /// <param name="context">The streaming context used for serialization.</param>
        private bool IsClipboardSerialization(StreamingContext context)
        {
            // Any state other than File counts, so remoting and cross-process contexts are treated
            // like the clipboard as well.
            return context.State != StreamingContextStates.File;
        }

        private bool IsInDesignMode
        {
            get
            {
                // True whenever the parent chain supplies an IDesignerHost.
                return GetService(typeof(IDesignerHost)) != null;
            }
        }

        public void BringToFront(Control selection)
        {
            selection.BringToFront();
        }

        public void SendToBack(Control selection)
        {
            selection.SendToBack();
        }

        /// <summary>
        /// Draws two polylines, light then dark, with the light line one pen width below and right
        /// of the dark one for an etched look. Each runs from the title's right edge around the
        /// panel back to its left edge at the title's vertical middle, so the title sits in a gap.
        /// With an empty title rectangle both ends meet at x 0 and the top edge closes.
        /// </summary>
        private void DrawBorder(Graphics graphics, RectangleF titleRect)
        {
            var pen = new Pen(SystemColors.ControlLightLight);
            var points = new List<PointF>();

            PointF upperRight = new PointF(titleRect.Right, titleRect.Height / 2.0f + titleRect.Top);
            PointF upperLeft = new PointF(titleRect.Left, upperRight.Y);

            points.Add(new PointF(upperRight.X + pen.Width, upperRight.Y + pen.Width));
            points.Add(new PointF(ClientRectangle.Width - pen.Width, upperRight.Y + pen.Width));
            points.Add(new PointF(ClientRectangle.Width - pen.Width, ClientRectangle.Height - pen.Width));
            points.Add(new PointF(pen.Width, ClientRectangle.Height - pen.Width));
            points.Add(new PointF(pen.Width, upperRight.Y + pen.Width));
            points.Add(new PointF(upperLeft.X, upperLeft.Y + pen.Width));

            graphics.DrawLines(pen, points.ToArray());

            points.Clear();

            points.Add(new PointF(upperRight.X, upperRight.Y));
            points.Add(new PointF(ClientRectangle.Width - (pen.Width * 2.0f), upperRight.Y));
            points.Add(new PointF(ClientRectangle.Width - (pen.Width * 2.0f), ClientRectangle.Height - (pen.Width * 2.0f)));
            points.Add(new PointF(0.0f, ClientRectangle.Height - (pen.Width * 2.0f)));
            points.Add(new PointF(0.0f, upperLeft.Y));
            points.Add(new PointF(upperLeft.X, upperLeft.Y));
            
            // The same pen is recoloured and reused for the dark line, then disposed.
            pen.Color = System.Windows.Forms.ControlPaint.ContrastControlDark;

            graphics.DrawLines(pen, points.ToArray());

            pen.Dispose();
        }

        private RectangleF DrawTitle(Graphics graphics)
        {
            Brush textColor = SystemBrushes.ControlText;
            Font font = new Font("Microsoft Sans Serif", 8.25f);
            StringFormat format = new StringFormat(StringFormatFlags.NoWrap)
            {
                Trimming = StringTrimming.EllipsisCharacter,
            };

            PointF location = new PointF(TitlePadding, 0);
            // The height is limited to Padding.Top, so the title fits in the top padding band.
            SizeF maxLayout = new SizeF((Width - TitlePadding - TitlePadding), Padding.Top);
            SizeF size = graphics.MeasureString(Title?.ToString(), font, maxLayout, format);

            // When the text is wider than allowed, the full maximum layout is used and the
            // ellipsis trimming shortens the text to fit.
            var rect = new RectangleF(location, size.Width > maxLayout.Width ? maxLayout : size);

            graphics.DrawString(Title?.ToString(), font, textColor, rect, format);
            return rect;
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            base.OnPaint(pe);

            var titleBounds = RectangleF.Empty;

            // For a null or empty title, titleBounds stays empty and DrawBorder draws a closed top
            // edge.
            if (Title != null && Title.ToString().Length > 0)
            {
                titleBounds = DrawTitle(pe.Graphics);
            }
            
            DrawBorder(pe.Graphics, titleBounds);
        }

        private void _applyButton_Click(object sender, EventArgs e)
        {
            // Disabling first stops a second click from starting another write; the bar is then
            // set from the view model's write counts.
            EnableButtons(false);

            _viewModel.ApplyChanges();
            SetupStausBarOnApply();
        }

        private void _cancelButton_Click(object sender, EventArgs e)
        {
            _viewModel.CancelChanges();
        }

        private void ViewModel_InvalidStateChanged(bool invalid)
        {
            // When invalid, the label is docked to fill and brought to the front, covering the
            // panel; hiding it leaves Dock unchanged.
            _errorLabel.Visible = invalid;
            if (invalid)
            {
                _errorLabel.Dock = DockStyle.Fill;
                _errorLabel.BringToFront();
            }
        }

        private void ApplyFinished(bool succeeded, string failureString)
        {
            // The bar is hidden and the cursor reset whatever the outcome; a failure is also
            // reported in a modal message box.
            SetProgressVisibility(false);
            if (!succeeded)
            {
                MessageBox.Show("Apply failed:\n\n" + failureString, "Error", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        private void SetProgressVisibility(bool visible)
        {
            _progressBar.Visible = visible;

            if (visible)
            {
                Cursor = Cursors.WaitCursor;
            }
            else
            {
                Cursor = Cursors.Default;
            }
        }

        private void EnableButtons(bool enabled)
        {
            // Apply is enabled only when enabling is requested and the view model holds buffered
            // changes, and cancel always follows apply.
            _applyButton.Enabled = enabled && _viewModel.HasBufferedChanges;
            _cancelButton.Enabled = _applyButton.Enabled;
        }

        private void SetupStausBarOnApply()
        {
            // Starting from the count already written lets a reconnect during a write
            // (DeviceAvailabilityChanged) resume the bar rather than restart it.
            _progressBar.Value = _viewModel.ParametersWritten;
            _progressBar.Maximum = _viewModel.TotalParametersToWrite;

            SetProgressVisibility(true);
        }

        private void ParameterWritten(int numberWritten)
        {
            // Each written parameter moves the bar forward by one, and the
            // numberWritten argument is ignored.
            _progressBar.Increment(1);
        }

        private void HasBufferedChangesChanged(BufferedEditingViewModel viewModel)
        {
            // The argument is ignored; the state is read from the stored view model.
            EnableButtons(_viewModel.HasBufferedChanges);
        }

        private void DeviceAvailabilityChanged(bool deviceAvailable)
        {
            if (deviceAvailable)
            {
                // If the device returns while a write is running, the progress bar is shown again
                // from the current counts; losing the device disables both buttons.
                if (_viewModel.IsWriting)
                {
                    SetupStausBarOnApply();
                }
                EnableButtons(_viewModel.HasBufferedChanges);
            }
            else
            {
                EnableButtons(false);
            }
        }

        private void ChildGraphNodeRemoved(Node node)
        {
            Control control = null;
            // Tags are compared by reference and only the first match is taken; with no match
            // nothing is removed.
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
                // Goes through OnControlRemoved, which unregisters the control and raises
                // PanelControlRemoved.
                Controls.Remove(control);
            }
        }

        /// <summary>
        /// Releases the unmanaged resources used by the T:System.Windows.Forms.Control and its
        /// child controls and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">
        /// true to release both managed and unmanaged resources; false to release
        /// only unmanaged resources.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Clear disposes every child, including the built-in controls, only on the
                // disposing path.
                Clear();

                if (components != null)
                {
                    components.Dispose();
                }
            }

            // Only the constructor's two subscriptions are removed here; the four from Register
            // are removed by Unregister.
            if (_viewModel != null)
            {
                _viewModel.InvalidStateChanged -= ViewModel_InvalidStateChanged;
            }

            if (_descriptor != null)
            {
                _descriptor.ChildRemoved -= ChildGraphNodeRemoved;
                _descriptor = null;
            }

            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// The progress bar sits almost exactly over the apply button, so it covers the button
        /// while visible; the error label is added first, which puts it on top in z-order.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this._toolTip = new System.Windows.Forms.ToolTip(this.components);
            this._applyButton = new System.Windows.Forms.Button();
            this._cancelButton = new System.Windows.Forms.Button();
            this._progressBar = new System.Windows.Forms.ProgressBar();
            this._errorLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // _toolTip
            // 
            this._toolTip.ShowAlways = true;
            // 
            // _applyButton
            // 
            this._applyButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._applyButton.Enabled = false;
            this._applyButton.Location = new System.Drawing.Point(334, 316);
            this._applyButton.Name = "_applyButton";
            this._applyButton.Size = new System.Drawing.Size(75, 23);
            this._applyButton.TabIndex = 0;
            this._applyButton.Text = "&Apply";
            this._toolTip.SetToolTip(this._applyButton, "Write values to the device");
            this._applyButton.UseVisualStyleBackColor = true;
            this._applyButton.Click += new System.EventHandler(this._applyButton_Click);
            // 
            // _cancelButton
            // 
            this._cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._cancelButton.Enabled = false;
            this._cancelButton.Location = new System.Drawing.Point(415, 316);
            this._cancelButton.Name = "_cancelButton";
            this._cancelButton.Size = new System.Drawing.Size(75, 23);
            this._cancelButton.TabIndex = 1;
            this._cancelButton.Text = "&Cancel";
            this._toolTip.SetToolTip(this._cancelButton, "Cancel changes");
            this._cancelButton.UseVisualStyleBackColor = true;
            this._cancelButton.Click += new System.EventHandler(this._cancelButton_Click);
            // 
            // _progressBar
            // 
            this._progressBar.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._progressBar.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this._progressBar.Location = new System.Drawing.Point(336, 318);
            this._progressBar.Name = "_progressBar";
            this._progressBar.Size = new System.Drawing.Size(71, 19);
            this._progressBar.TabIndex = 1;
            this._progressBar.UseWaitCursor = true;
            this._progressBar.Visible = false;
            // 
            // _errorLabel
            // 
            this._errorLabel.BackColor = System.Drawing.SystemColors.Window;
            this._errorLabel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._errorLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._errorLabel.Location = new System.Drawing.Point(3, 0);
            this._errorLabel.Name = "_errorLabel";
            this._errorLabel.Size = new System.Drawing.Size(496, 41);
            this._errorLabel.TabIndex = 3;
            this._errorLabel.Text = "Error: A Buffered Editing Panel cannot be nested in another Buffered Editing Panel.";
            this._errorLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this._errorLabel.Visible = false;
            // 
            // BufferedEditingPanel
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this._errorLabel);
            this.Controls.Add(this._progressBar);
            this.Controls.Add(this._cancelButton);
            this.Controls.Add(this._applyButton);
            this.MinimumSize = new System.Drawing.Size(180, 50);
            this.Name = "BufferedEditingPanel";
            this.Size = new System.Drawing.Size(502, 352);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
