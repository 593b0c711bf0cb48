using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Design;
using Obtanix.ToolKit.Settings;
using Obtanix.Utility;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.Utility.Extensions;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Localize;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Allows the user to view and optionally set a set of numeric values.
    /// </summary>
    [Designer(typeof(Array1DDesigner))]
    public class Array1D : UserControl, IParameterDocumentUser, IParameterDocumentUserRegistryUser, IServiceProvider, ILookupTableControl, IFormatable, IDeviceAssociate, ICompatibleTypesFilterProvider
    {
        #region Constant Declarations

        /// <summary>
        /// The amount of space to allocate on the sides of the array in pixels.
        /// </summary>
        private const int ARRAY_PADDING = 4;

        #endregion

        #region Events

        /// <summary>
        /// Raised when the parameter name associated with this component is changed.
        /// </summary>
        public event EventHandler ParameterNameChanged;

        /// <summary>
        /// Raised when the device name associated with this component is changed.
        /// </summary>
        public event EventHandler DeviceNameChanged;

        /// <summary>
        /// Raised when the identifier is changed.
        /// </summary>
        public event EventHandler IdentifierChanged;

        /// <summary>
        /// Raised when the size of the array changes.
        /// </summary>
        public event EventHandler ElementsChanged;

        /// <summary>
        /// Raised when the whether to keep the array updating continuously changes.
        /// </summary>
        public event EventHandler UpdateContinuouslyChanged;

        /// <summary>
        /// Raised when the number format changes.
        /// </summary>
        public event EventHandler NumberFormatChanged;

        /// <summary>
        /// Raised when the highlight color changes.
        /// </summary>
        public event EventHandler HighlightColorChanged;

        #endregion

        #region Member Fields

        /// <summary>
        /// The underlying grid that displays the array.
        /// </summary>
        private ArrayGrid _arrayGrid;

        /// <summary>
        /// The label displayed above the array.
        /// </summary>
        private OrientableLabel _label;

        /// <summary>
        /// The text displayed in the label.
        /// </summary>
        private LocalizedString _labelText;

        /// <summary>
        /// The units assigned to the component.
        /// </summary>
        private LocalizedString _units;

        /// <summary>
        /// The displayed units as read from the parameter, if applicable.
        /// </summary>
        private LocalizedString _displayedUnits;

        /// <summary>
        /// The size of the control.
        /// </summary>
        private Size _size;

        /// <summary>
        /// The parameter represented by this control.
        /// </summary>
        private IArrayParameter _arrayParam;

        /// <summary>
        /// The name of the tool parameter represented by this control.
        /// </summary>
        private ToolParameterName _toolParameterName = new ToolParameterName((DeviceName)null, ParameterName.NullParameterName);

        #endregion

        #region Constructors

        /// <summary>
        /// Instantiates a new Array1d instance.
        /// </summary>
        public Array1D()
        {
            InitializeComponent();
            InitializeProperties();
        }

        /// <summary>
        /// Instantiates a new Array1d instance based on an array descriptor.
        /// </summary>
        /// <param name="descriptor">The descriptor to use.</param>
        public Array1D(ParameterDescriptor descriptor) :
            this()
        {
            UnitsText = new LocalizedString(descriptor.Units);
            Identifier = new LocalizedString(descriptor.Name.DisplayName);
            _toolParameterName = new ToolParameterName(descriptor.Name.EscapedName);
            // Elements is set after the label text so the width change applies to an already
            // labelled control; it sets the column count and resizes the control.
            Elements = ((IArrayDescriptor)descriptor.DataTypeDescriptor).Size;
            // A read-only parameter is shown as a continuously updating display.
            UpdateContinuously = descriptor.IsReadOnly;
        }

        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed && disposing)
            {
                // Routing disposal through ParametersUnavailable detaches the ValueUpdated
                // handler, so the parameter no longer holds a reference to this control.
                ParametersUnavailable(NullParameterPollingGroup.Singleton);
                if (_components != null)
                {
                    _components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Component Designer generated code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container _components = null;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this._arrayGrid = new ArrayGrid();
            this._label = new OrientableLabel();
            this.SuspendLayout();
            // 
            // _arrayGrid
            // 
            this._arrayGrid.BackColor = System.Drawing.SystemColors.Window;
            this._arrayGrid.Columns = 6;
            this._arrayGrid.DeviceName = null;
            this._arrayGrid.Enabled = false;
            this._arrayGrid.GridLineColor = System.Drawing.SystemColors.GrayText;
            this._arrayGrid.Location = new System.Drawing.Point(1, 32);
            this._arrayGrid.Name = "_arrayGrid";
            this._arrayGrid.ReadOnly = false;
            this._arrayGrid.Rows = 1;
            this._arrayGrid.Size = new System.Drawing.Size(412, 23);
            this._arrayGrid.TabIndex = 1;
            this._arrayGrid.UpdateContinuously = false;
            // 
            // _label
            // 
            this._label.Location = new System.Drawing.Point(1, 1);
            this._label.Name = "_label";
            this._label.Size = new System.Drawing.Size(412, 28);
            this._label.TabIndex = 7;
            this._label.Text = "Label";
            this._label.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this._label.UseMnemonic = false;
            // 
            // Array1D
            // 
            this.Controls.Add(this._label);
            this.Controls.Add(this._arrayGrid);
            this.Name = "Array1D";
            this.Size = new System.Drawing.Size(415, 57);
            this.ResumeLayout(false);

        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Initializes dependency properties for the control.
        /// </summary>
        private void InitializeProperties()
        {
            // Records the designed size that OnLayout then enforces; the height is always restored
            // to this value and the width changes only through the allowed paths.
            _size = Size;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Represents the device name that is associated with this component.
        /// </summary>
        [Category("Data")]
        [DisplayName("Device")]
        [Description("The name of the device that provides the parameter.")]
        [Editor(typeof(DeviceNameEditor), typeof(UITypeEditor))]
        public DeviceName DeviceName
        {
            get
            {
                return _toolParameterName.DeviceName;
            }
            set
            {
                _toolParameterName.DeviceName = value;

                //Notify
                if (DeviceNameChanged != null)
                    DeviceNameChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Represents the parameter name that is associated with this component.
        /// </summary>
        [Category("Data")]
        [DisplayName("Parameter Name")]
        [Editor(typeof(FilteredParameterDescriptorEditor), typeof(UITypeEditor))]
        [Description("The name of the parameter associated with this component. The name is hiearchical and the parts of the name are separated with a period ('.').  Periods within a name are represented with two periods ('..'). Parameter names are defined by the device application.")]
        public ParameterName ParameterName
        {
            get
            {
                return _toolParameterName.ParameterName;
            }
            set
            {
                _toolParameterName.ParameterName = value;

                // The grid's parameter is cleared, not set to the new name, and stays cleared
                // until ParametersAvailable binds the grid to the resolved parameter.
                _arrayGrid.ParameterName = ParameterName.NullParameterName;

                if (ParameterNameChanged != null)
                    ParameterNameChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Represents the identifier display.
        /// </summary>
        [Category("Appearance")]
        public LocalizedString Identifier
        {
            get
            {
                return _labelText;
            }
            set
            {
                _labelText = value;
                // The label always reads "identifier (units)"; for example, an identifier Gains
                // with units ms shows as "Gains (ms)".
                _label.Text = string.Format("{0} ({1})", value, _displayedUnits);

                Invalidate();

                if (IdentifierChanged != null)
                    IdentifierChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Represents the units assigned to the component.
        /// </summary>
        [Category("Appearance")]
        public LocalizedString UnitsText
        {
            get
            {
                return _units;
            }
            set
            {
                _units = value;

                // The assigned units become the displayed units, until a parameter that carries
                // its own units overrides them.
                SetDisplayedUnits(value);
            }
        }

        private void SetDisplayedUnits(LocalizedString units)
        {
            _displayedUnits = units;
            _label.Text = string.Format("{0} ({1})", _labelText, _displayedUnits);
            Invalidate();
        }

        /// <summary>
        /// Represents the number of elements in the array.
        /// </summary>
        [Browsable(false)]
        public int Elements
        {
            get
            {
                return _arrayGrid.Columns;
            }
            set
            {
                SuspendLayout();

                // Keep track of the old width.
                int oldWidth = _arrayGrid.Width;

                // Update the array grid.
                _arrayGrid.Columns = value;

                // Resize the label to match.
                _label.Width = _arrayGrid.Width;

                // Update the size member.
                _size.Width = Width + (_arrayGrid.Width - oldWidth);

                // Keep the same size.
                Width = _size.Width;

                ResumeLayout(false);

                if (ElementsChanged != null)
                    ElementsChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Represents whether the grid should update continuously.
        /// </summary>
        [Category("Behavior")]
        [DisplayName("Update Continuously")]
        public bool UpdateContinuously
        {
            get
            {
                return _arrayGrid.UpdateContinuously;
            }
            set
            {
                _arrayGrid.UpdateContinuously = value;

                if (UpdateContinuouslyChanged != null)
                    UpdateContinuouslyChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Represents the number format of the values in the table.
        /// </summary>
        [Category("Appearance")]
        public NumberFormat NumberFormat
        {
            get
            {
                return _arrayGrid.NumberFormat;
            }
            set
            {
                _arrayGrid.NumberFormat = value;

                if (NumberFormatChanged != null)
                    NumberFormatChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Based on the parameter, the color to use when highlighting differences.
        /// </summary>
        [Category("Appearance")]
        public SerializableColor HighlightColor
        {
            get
            {
                return _arrayGrid.HighlightColor;
            }
            set
            {
                _arrayGrid.HighlightColor = value;

                if (HighlightColorChanged != null)
                    HighlightColorChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Based on the parameter, whether this control is read-only or not.
        /// </summary>
        public bool ReadOnly
        {
            get
            {
                return _arrayGrid.ReadOnly;
            }
            set
            {
                _arrayGrid.ReadOnly = value;
            }
        }

        /// <summary>
        /// Filter to determine the disired parameters to connect to.
        /// </summary>
        [Browsable(false)]
        public Func<IParameterDescriptor, bool> CompatibleDescriptorFilter
        {
            get
            {
                return CompatibleParameterDescriptorsProvider.FilterOnDataTypeDescriptor(typeof(ArrayDescriptor));
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Detects if minor changes have been made to the grid and if so commits the changes to the array.
        /// </summary>
        /// <returns>True if the value was commited, false if any other arrays are modifying the parameter.</returns>
        public bool CommitValue()
        {
            return _arrayGrid.CommitValue();
        }

        /// <summary>
        /// Highlights the differences with the given array parameter.
        /// </summary>
        /// <param name="otherParam">The array parameter to compare against.</param>
        public void HighlightDifferences(IArrayParameter otherParam)
        {
            // Differences are highlighted only when both parameters exist and have the same
            // element count; otherwise the existing highlight is left unchanged.
            if (_arrayParam == null ||
                otherParam == null ||
                !_arrayParam.TextValue.ElementCount.Equals(otherParam.TextValue.ElementCount))
            {
                return;
            }

            // Get the cells that have the different values.
            int[] differences = _arrayParam.GetDifferenceIndexes(otherParam);

            // The highlight colour is forced to yellow here, which replaces any HighlightColor
            // that was set through the property.
            _arrayGrid.HighlightColor = new SerializableColor(Color.Yellow);
            _arrayGrid.HighlightCells = GetDifferenceCells(differences);
        }

        private CellReference[] GetDifferenceCells(int[] indexes)
        {
            List<CellReference> cells = new List<CellReference>();
            foreach (int i in indexes)
            {
                // The grid has a single row, so each difference index maps to row 0 and column i.
                cells.Add(new CellReference(0, i));
            }

            return cells.ToArray();
        }
        #endregion

        #region IParameterDocumentUser Members

        /// <summary>
        /// Changes the displayed text to represent the parameter.
        /// </summary>
        /// <param name="paramDocument">The parameter document containing the parameter.</param>
        /// <param name="pollingGroup">The representing the combined security levels.</param>
        public void ParametersAvailable(IParameterDocument paramDocument, IParameterPollingGroup pollingGroup)
        {
            // The parameter is looked up before UpdateToParameter, which may clear it again if it
            // is hidden or incompatible; the grid is then given the document either way.
            _arrayParam = paramDocument.GetArrayParameter(_toolParameterName.ParameterName);
            UpdateToParameter(paramDocument, pollingGroup);

            _arrayGrid.ParametersAvailable(paramDocument, pollingGroup);
        }

        /// <summary>
        /// Changes the displayed text to denote loss of communications.
        /// </summary>
        public void ParametersUnavailable(IParameterPollingGroup pollingGroup)
        {
            _arrayGrid.ParametersUnavailable(pollingGroup);
            
            // Don't display the units parameter, if it is available.
            SetDisplayedUnits(_units);
            _label.Enabled = false;
            if (_arrayParam != null)
            {
                if (_arrayParam != null)
                {
                    _arrayParam.ValueUpdated -= new Action<IUpdateValue>(ArrayChanged);
                }
                _arrayParam = null;
            }
        }

        /// <summary>
        /// Enables or disables the component based on the new security level.
        /// </summary>
        /// <param name="pollingGroup">The representing the combined security levels.</param>
        public void SecurityLevelChanged(IParameterPollingGroup pollingGroup)
        {
            UpdateToParameterSecurity(pollingGroup);
            _arrayGrid.SecurityLevelChanged(pollingGroup);
        }

        #endregion

        #region IParameterDocumentUserRegistryUser Members

        /// <summary>
        /// Registers the document user for use when document are loaded.
        /// </summary>
        /// <param name="registrationService">The registration service that loads all ParameterDocumentUsers.</param>
        /// <param name="pollingGroupProvider">The polling group that represents combined security levels.</param>
        public void Register(ParameterDocumentUserRegistry registrationService, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider)
        {
            registrationService.RegisterParameterDocumentUser(this, pollingGroupProvider);
        }

        /// <summary>
        /// Removes the document user so that document are no longer loaded.
        /// </summary>
        /// <param name="registrationService">The registration service that loads all ParameterDocumentUsers.</param>
        public void Unregister(ParameterDocumentUserRegistry registrationService)
        {
            registrationService.UnregisterParameterDocumentUser(this);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Updates to the current parameter within the parameter document.
        /// </summary>
        /// <param name="paramDocument">The document with the parameter.</param>
        /// <param name="pollingGroup">The combined security level.</param>
        private void UpdateToParameter(IParameterDocument paramDocument, IParameterPollingGroup pollingGroup)
        {
            if (_arrayParam == null ||
                _arrayParam.IsHidden ||
                !ParameterIsCompatible)
            {
                _arrayParam = null;
                return;
            }

            // Parameter units replace the configured units only when they are non-empty and differ
            // from the configured default text, or when no UnitsText has been set.
            if (!string.IsNullOrEmpty(_arrayParam.Units) && (_units == null || !_arrayParam.Units.Equals(_units.DefaultText)))
            {
                SetDisplayedUnits(new LocalizedString(_arrayParam.Units));
            }

            _arrayGrid.ParameterName = _arrayParam.Name;
            _label.Enabled = true;

            UpdateToParameterSecurity(pollingGroup);
        }

        /// <summary>
        /// Updates the displayed array based on the polling group security level.
        /// </summary>
        /// <param name="pollingGroup">The updated polling group.</param>
        private void UpdateToParameterSecurity(IParameterPollingGroup pollingGroup)
        {
            if (_arrayParam == null)
                return;

            if (_arrayParam.IsReadRestricted)
            {
                // While reads are restricted, the value handler is detached and no stale
                // difference highlights are shown.
                _arrayParam.ValueUpdated -= new Action<IUpdateValue>(ArrayChanged);
                _arrayGrid.HighlightCells = null;
            }
            else
            {
                // The handler is added each time this path runs, so repeated security changes
                // without a restriction in between subscribe it more than once.
                _arrayParam.ValueUpdated += new Action<IUpdateValue>(ArrayChanged);
            }
        }

        private bool ParameterIsCompatible
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Handles a value update of the array parameter.
        /// </summary>
        /// <param name="parameter">The array parameter that raised the event.</param>
        private void ArrayChanged(IUpdateValue parameter)
        {
            if (_arrayParam == null)
            {
                return;
            }
        }
        #endregion

        #region ILookupTableControl Members

        /// <summary>
        /// Represents the minimum width a array can be shown as.
        /// </summary>
        /// <returns>Returns the minimum width based on the taxi cabs and borders.</returns>
        public int GetMinimumTableWidth()
        {
            // 18 for each arrow on the ends of the array grid plus the padding around the grid.
            return ((18 + SystemInformation.Border3DSize.Width) * 2 + (ARRAY_PADDING));
        }

        /// <summary>
        /// Overrides the normal layout to change the width and hold the same height.
        /// </summary>
        /// <param name="levent">the layout request.</param>
        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);

            // Only a change to the bounds is acted on here. An acceptable new width resizes the
            // children to fit; a width below the minimum is reverted; the height is always reset
            // to the stored value.
            if (levent.AffectedProperty != null && levent.AffectedProperty.Equals("Bounds"))
            {
                if (Width != _size.Width)
                {
                    if (Width >= GetMinimumTableWidth())
                    {
                        // The children are made ARRAY_PADDING narrower than the control, which
                        // leaves the padding around the grid.
                        int newWidth = Width - (ARRAY_PADDING);

                        _arrayGrid.Width = newWidth;
                        _label.Width = newWidth;
                        _size.Width = Width;
                    }
                    else
                    {
                        // Layout is suspended around the revert so that setting Width does not
                        // re-enter this handler while it is still running.
                        SuspendLayout();
                        Width = _size.Width;
                        ResumeLayout(false);
                    }
                }

                if (Height != _size.Height)
                {
                    SuspendLayout();
                    Height = _size.Height;
                    ResumeLayout(false);
                }
            }
        }

        #endregion

        #region IServiceProvider Members

        /// <summary>
        /// Gets the specified service.
        /// </summary>
        /// <param name="serviceType">The service to get.</param>
        /// <returns>The service being gotten, null otherwise.</returns>
        public object GetService(Type serviceType)
        {
            // Service requests are passed up to the parent, and there is no service at all when
            // the parent provides none.
            System.IServiceProvider sp = Parent as System.IServiceProvider;
            if (sp == null)
                return null;

            return sp.GetService(serviceType);
        }

        #endregion
    }
}
