/*
 * A single row control shows an identifier, a status icon, an enumerated value (as a combo box or
 * a label) and units for one device parameter. The host calls ParametersAvailable when a parameter
 * document is present; it looks up the parameter and checks that it is an enumerated integer. It
 * then calls SecurityLevelChanged, which subscribes to ValueUpdated and either polls the value or
 * reads it once. Device values flow through ValueUpdated into both the combo box and the label,
 * and user selections flow through WriteValueOnUserEdit back to the parameter, with WriteFinished
 * unlocking the box. ParametersUnavailable, also run on Dispose, detaches and blanks the row;
 * LayoutComponents sizes the value column, and ValueAlignmentRequested lets the parent realign
 * rows.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool.Trending;

namespace Obtanix.ToolKit.Tool
{
	[Designer(typeof(RowDesigner))]
	[TypeConverter(typeof(EnumerationRowConverter))]
	public class EnumerationRow : UserControl, IParameterDocumentUser, IParameterDocumentUserRegistryUser, IServiceProvider, IParameterGroupRow, ParameterGroup.IValuePositioner, IDeviceAssociate, ICompatibleTypesFilterProvider
	{
		/// <summary>
		/// Holds both device and parameter name; the DeviceName and ParameterName properties read
		/// and write through it, and it is passed whole to the trend service.
		/// </summary>
		private ToolParameterName _toolParameterName = new ToolParameterName(null, ParameterName.NullParameterName);
		private bool _updateContinuously = true;

		private IContainer _components;
		private IBasicParameter _parameter;
		private OrientableLabel _identifierLabel;
		private Label _iconLabel;
		private ToolTip _toolTip;

		/// <summary>
		/// The requested control type. ParametersAvailable may show the label for a non-writeable
		/// parameter without changing this field, which lets ParametersUnavailable restore the
		/// combo box.
		/// </summary>
		private ControlType _controlType = ControlType.ComboBox;
		private int _valueComponentLeftEdge;

		private LocalizedString _identifier;
		private LocalizedString _units;
		/// <summary>
		/// The units actually shown. They may come from the parameter descriptor instead of _units,
		/// and they are what the trend service receives.
		/// </summary>
		private LocalizedString _displayedUnits;

		private EnumComboBox _enumerationComboBox;
		private OrientableLabel _valueLabel;
		private OrientableLabel _unitsLabel;

		ContextMenu _contextMenu = new ContextMenu();
		MenuItem _addToTrendMenuItem;

		public event EventHandler IdentifierChanged;
		public event EventHandler ParameterNameChanged;
		public event EventHandler DeviceNameChanged;
		public event EventHandler UpdateContinuouslyChanged;
		public event EventHandler VisibleControlTypeChanged;
		public event Action ValueAlignmentRequested; //called when the value alignment column requires changing due to new sld being loaded

		public enum ControlType
		{
			Label,
			ComboBox
		}

		public EnumerationRow()
		{
			InitializeComponent();
			// The default value column starts where the designer placed the value label, 252
			// pixels.
			_valueComponentLeftEdge = _valueLabel.Left;

			_enumerationComboBox.SelectionChangeCommitted += ComboBoxOnSelectionChanged;
			ResizeRedraw = true;
			_iconLabel.ImageList = ComponentImageList.Singleton;

			SetupContextMenu();
		}

		public EnumerationRow(ParameterDescriptor paramDescriptor, LocalizedString identifier,
			bool updateContinously, bool readOnly)
			: this()
		{
			ParameterName = paramDescriptor.Name;
			Identifier = identifier;
			SetEnumeration(LocalizedEnumeration.Get(paramDescriptor));
			UpdateContinuously = updateContinously;
			VisibleControlType = readOnly ? ControlType.Label : ControlType.ComboBox;
		}

		protected override void Dispose(bool disposing)
		{
			if (!IsDisposed & disposing)
			{
				if (_components != null)
					_components.Dispose();

				ValueAlignmentRequested = null;
				// Passing the null polling group reuses the normal detach path to unhook and blank
				// the row.
				ParametersUnavailable(NullParameterPollingGroup.Singleton);
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			_components = new Container();

			_identifierLabel = new OrientableLabel();

			_iconLabel = new Label();

			_enumerationComboBox = new EnumComboBox();
			_valueLabel = new OrientableLabel();
			_unitsLabel = new OrientableLabel();

			_toolTip = new ToolTip(_components);

			SuspendLayout();
			// 
			// _identifierLabel
			// 
			_identifierLabel.Anchor = AnchorStyles.Left;
			_identifierLabel.Location = new Point(1, 0);
			_identifierLabel.Name = "_identifierLabel";
			_identifierLabel.Size = new Size(216, 25);
			_identifierLabel.TabIndex = 7;
			_identifierLabel.Text = "Label";
			_identifierLabel.TextAlign = ContentAlignment.MiddleLeft;
			_identifierLabel.TextFormat = OrientableLabel.StringFormats.NoClip;
			_identifierLabel.UseMnemonic = false;
			// 
			// _iconLabel
			// 
			_iconLabel.Anchor = AnchorStyles.None;
			_iconLabel.Location = new Point(230, 5);
			_iconLabel.Name = "_iconLabel";
			_iconLabel.Size = new Size(16, 16);
			_iconLabel.TabIndex = 6;
			// 
			// _enumerationComboBox
			//
			_enumerationComboBox.Anchor = AnchorStyles.None;
			_enumerationComboBox.DrawMode = DrawMode.OwnerDrawFixed;
			_enumerationComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			_enumerationComboBox.Location = new Point(252, 3);
			_enumerationComboBox.Name = "_enumerationComboBox";
			_enumerationComboBox.Size = new Size(136, 21);
			_enumerationComboBox.TabIndex = 10;
			// 
			// _valueLabel
			//
			_valueLabel.Anchor = AnchorStyles.None;
			_valueLabel.BackColor = SystemColors.ControlLightLight;
			_valueLabel.Location = new Point(252, 3);
			_valueLabel.Name = "_valueLabel";
			_valueLabel.Size = new Size(90, 20);
			_valueLabel.TabIndex = 11;
			_valueLabel.TextAlign = ContentAlignment.MiddleLeft;
			_valueLabel.TextFormat = OrientableLabel.StringFormats.NoWrap;
			_valueLabel.TextTrimming = StringTrimming.EllipsisCharacter;
			_valueLabel.UseMnemonic = false;
			//
			// _unitsLabel
			// 
			_unitsLabel.Anchor = AnchorStyles.None;
			_unitsLabel.Location = new Point(395, 1);
			_unitsLabel.Name = "_unitsLabel";
			_unitsLabel.Size = new Size(75, 24);
			_unitsLabel.TabIndex = 12;
			_unitsLabel.TextAlign = ContentAlignment.MiddleLeft;
			_unitsLabel.TextFormat = OrientableLabel.StringFormats.NoWrap;
			_unitsLabel.UseMnemonic = false;
			// 
			// _toolTip
			// 
			_toolTip.ShowAlways = true;
			// 
			// EnumerationRow
			// 
			BackColor = SystemColors.Control;
			Controls.Add(_unitsLabel);
			Controls.Add(_valueLabel);
			Controls.Add(_enumerationComboBox);
			Controls.Add(_iconLabel);
			Controls.Add(_identifierLabel);
			Margin = new Padding(5, 2, 5, 2);
			Name = "EnumerationRow";
			Size = new Size(480, 26);
			ResumeLayout(false);
		}

		#endregion

		#region event handling

		protected override void OnCreateControl()
		{
			base.OnCreateControl();
			// Layout runs first so the value column sizes are known when the parent realigns all
			// rows.
			LayoutComponents();
			if (ValueAlignmentRequested != null)
				ValueAlignmentRequested();
		}

		#endregion

		#region properties
		[Category("Data"), DisplayName("Device")]
		[Description("The name of the device that provides the parameter.")]
		[Editor(typeof(DeviceNameEditor), typeof(UITypeEditor))]
		public DeviceName DeviceName
		{
			get { return _toolParameterName.DeviceName; }
			set
			{
				_toolParameterName.DeviceName = value;
				if (DeviceNameChanged != null)
					DeviceNameChanged.Invoke(this, new EventArgs());
			}
		}

		[Category("Data"), DisplayName("Parameter Name")]
		[Editor(typeof(FilteredParameterDescriptorEditor), typeof(UITypeEditor))]
		[Description("The name of the parameter associated with this component. " +
					 "The name is hiearchical and the parts of the name are separated with a period ('.').  "
					 + "Periods within a name are represented with two periods ('..'). " +
					 "Parameter names are defined by the device application.")]
		public ParameterName ParameterName
		{
			get { return _toolParameterName.ParameterName; }
			set
			{
				_toolParameterName.ParameterName = value;
				if (ParameterNameChanged != null)
					ParameterNameChanged.Invoke(this, new EventArgs());
			}
		}

		[Category("Appearance")]
		public LocalizedString Identifier
		{
			get { return _identifier; }
			set
			{
				_identifier = value;
				_identifierLabel.Text = _identifier.ToString();
				if (IdentifierChanged != null)
					IdentifierChanged.Invoke(this, new EventArgs());
			}
		}

		public LocalizedString UnitsText
		{
			get { return _units; }
			set
			{
				_units = value;
				SetDisplayedUnits(value);
				// Before the control is created, no layout is done; OnCreateControl performs it
				// later.
				if (Created)
				{
					LayoutComponents();
					if (ValueAlignmentRequested != null)
						ValueAlignmentRequested();
				}
			}
		}

		private void SetDisplayedUnits(LocalizedString units)
		{
			_displayedUnits = units;
			_unitsLabel.Text = units.ToString();
		}

		[DisplayName("Update Continuously"), Category("Behavior")]
		public bool UpdateContinuously
		{
			get { return _updateContinuously; }
			set
			{
				_updateContinuously = value;
				if (UpdateContinuouslyChanged != null)
					UpdateContinuouslyChanged.Invoke(this, new EventArgs());
			}
		}

		[Browsable(false)]
		public ControlType VisibleControlType
		{
			get { return _controlType; }
			set
			{
				_controlType = value;
				_valueLabel.Visible = (_controlType == ControlType.Label);
				_enumerationComboBox.Visible = (_controlType == ControlType.ComboBox);
				// Only the combo box variant takes part in tab navigation.
				TabStop = (_controlType == ControlType.ComboBox);

				if (VisibleControlTypeChanged != null)
					VisibleControlTypeChanged.Invoke(this, new EventArgs());
			}
		}

		
		#endregion

		#region methods to set properties

		internal void SetEnumeration(LocalizedEnumeration enumeration)
		{
			_enumerationComboBox.Enumeration = enumeration;
			if (Created)
			{
				LayoutComponents();
				if (ValueAlignmentRequested != null)
					ValueAlignmentRequested();
			}
		}

		#endregion

		#region Layout Handling

		public int MinimumWidth
		{
			get { return GetMinimumWidth(); }
		}

		public int PreferredWidth
		{
			get
			{
				// For example, longest text 100, icon 16, value label 90 and units 75 give
				// 5+100+15+16+5+90+5+75+5 = 316.
				return 5
					   + GetLongestEnumStringWidth() + 15 + _iconLabel.Width + 5 + 
					   _valueLabel.Width + 5 + _unitsLabel.Width + 5;
			}
		}

		public int ValueComponentLeftEdge
		{
			get { return _valueComponentLeftEdge; }
			set
			{
				_valueComponentLeftEdge = value;
				if (Created)
					LayoutComponents();
			}
		}

		public int PreferredValueComponentLeftEdge
		{
			get
			{
				// For example, width 480, units 75 and value 90 give 480-75-90-10 = 305.
				return Width - _unitsLabel.Width -_valueLabel.Width - 10;
			}
		}

		#endregion

		[Browsable(false)]
		public Func<IParameterDescriptor, bool> CompatibleDescriptorFilter
		{
			get { return CompatibleParameterDescriptorsProvider.FilterOnDataTypeDescriptor(typeof (EnumeratedIntegerDescriptor));}
		}

		private int GetMinimumWidth()
		{
			// Fixed allowances rather than measured identifier text.
			int identifierWidth = 100;
			int identifierValueGap = 20;
			int valueWidth = 0;
			switch (_controlType)
			{
			case ControlType.Label:
				valueWidth = _valueLabel.Width;
				break;
			case ControlType.ComboBox:
				valueWidth = _enumerationComboBox.Width;
				break;
			}

			return identifierWidth + identifierValueGap
				   + _iconLabel.Width + valueWidth + _unitsLabel.Width;
		}

		private void SetControlEnabled(bool enabled)
		{
			_identifierLabel.Enabled = enabled;
			_enumerationComboBox.Enabled = enabled;		
			_valueLabel.Enabled = enabled;
			_unitsLabel.Enabled = enabled;

			// The menu is removed while disabled, so "Add to trend" is unavailable without a
			// parameter.
			ContextMenu = (enabled ? _contextMenu : null);
		}

		#region parameter document user
		public void ParametersAvailable(IParameterDocument paramDocument, IParameterPollingGroup pollingGroup)
		{
			_parameter = paramDocument.Parameter(_toolParameterName.ParameterName);
			SetControlEnabled(true);

			// SetInErrorState later clears the context menu that SetControlEnabled just attached.
			if (_parameter == null || _parameter.IsHidden)
			{
				SetInErrorState("The parameter is not available from the device's application program.");
				return;
			}

			if (!ParameterIsCompatible)
			{
				SetInErrorState("The parameter is not compatible with this component.");
				return;
			}

			// Rebuilds the list from the current enumeration and the parameter's descriptor; this
			// also relays out the row once it is created.
			SetEnumeration(LocalizedEnumeration.Get(_enumerationComboBox.Enumeration, _parameter.Descriptor));
			// A non-writeable parameter shows the label, but _controlType stays ComboBox so that
			// ParametersUnavailable swaps the combo box back.
			if (!_parameter.IsWriteable && VisibleControlType == ControlType.ComboBox)
			{
				_valueLabel.Visible = true;
				_enumerationComboBox.Visible = false;
				TabStop = false;
			}
			SecurityLevelChanged(pollingGroup);
		}

		public void ParametersUnavailable(IParameterPollingGroup pollingGroup)
		{
			if (_parameter != null)
			{
				_parameter.ValueUpdated -= ValueUpdated;
				_parameter.RemoveFromPollingGroup(pollingGroup, this);
				_parameter = null;
			}

			_valueLabel.Text = String.Empty;
			_enumerationComboBox.Text = String.Empty;
			SetDisplayedUnits(_units);

			if (VisibleControlType == ControlType.ComboBox && !_enumerationComboBox.Visible)
			{
				_valueLabel.Visible = false;
				_enumerationComboBox.Visible = true;
				TabStop = true;
			}

			_enumerationComboBox.SelectedIndex = -1;
			// The box stays read-only until ValueUpdated receives a valued, readable parameter.
			_enumerationComboBox.ReadOnly = true;
			SetControlEnabled(false);
			_iconLabel.ImageIndex = -1;
		}

        public void SecurityLevelChanged(IParameterPollingGroup pollingGroup)
		{
			if (_parameter == null)
				return;

			// Without read access the row shows "Not Authorized" and stops listening and polling,
			// so no value reaches it.
			if (_parameter.IsReadRestricted)
			{
				_enumerationComboBox.ReadOnly = true;
				_valueLabel.Text = "Not Authorized";
				_valueLabel.TextAlign = ContentAlignment.MiddleLeft; 
				_iconLabel.ImageIndex = 1;
				_toolTip.SetToolTip(_iconLabel,
					"The current security level does not allow read access to this value.");
                _parameter.ValueUpdated -= ValueUpdated;
                _parameter.RemoveFromPollingGroup(pollingGroup, this);
			}
			else
			{
				_valueLabel.Text = String.Empty;
				_enumerationComboBox.SelectedIndex = -1;
				_iconLabel.ImageIndex = -1;
				_toolTip.SetToolTip(_iconLabel, String.Empty);
				// Descriptor units replace the configured units when they are non-empty and differ
				// from its default text.
				if (!String.IsNullOrEmpty(_parameter.Descriptor.Units) && !_parameter.Descriptor.Units.Equals(_units.DefaultText))
                    SetDisplayedUnits(new LocalizedString(_parameter.Descriptor.Units));
				// Removing before adding keeps repeated calls from subscribing the handler twice.
				_parameter.ValueUpdated -= ValueUpdated;
				_parameter.ValueUpdated += ValueUpdated;
				SetControlEnabled(true);
				// Continuous rows join the polling group; others request a single read.
				if (_updateContinuously)
					_parameter.AddToPollingGroup(pollingGroup, this);
				else
					_parameter.UpdateValue();
			}

			// Mirrors the label text into the combo box so that the read-only drawing shows the
			// same message.
			_enumerationComboBox.Text = _valueLabel.Text;
		}

		public void Register(ParameterDocumentUserRegistry registrationService,
			ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider)
		{
			registrationService.RegisterParameterDocumentUser(this, pollingGroupProvider);
		}

		public void Unregister(ParameterDocumentUserRegistry registrationService)
		{
			registrationService.UnregisterParameterDocumentUser(this);
		}

		#endregion

		#region parameter and hardware interaction

		private bool ParameterIsCompatible
		{
			get { return _parameter.Descriptor.DataTypeDescriptor is EnumeratedIntegerDescriptor; }
		}

		private void SetInErrorState(string error)
		{
			_parameter = null;
			ContextMenu = null;
			_enumerationComboBox.ReadOnly = true;
			_valueLabel.Text = "Error";
			_valueLabel.TextAlign = ContentAlignment.MiddleLeft;
			_enumerationComboBox.Text = _valueLabel.Text;
			_enumerationComboBox.ReadOnly = true;
			_iconLabel.ImageIndex = 0;
			_toolTip.SetToolTip(_iconLabel, error);
		}

		private void ValueUpdated(IUpdateValue parameter)
		{
			// Updates are skipped while the list is open or a write is pending, so a device value
			// cannot overwrite the user's choice mid-edit.
			if (_parameter == null || _enumerationComboBox.DroppedDown || _parameter.IsWriting)
				return;

			if (!_parameter.IsValued)
			{
				_enumerationComboBox.ReadOnly = true;
				_valueLabel.Text = "Error";
				_valueLabel.TextAlign = ContentAlignment.MiddleLeft;
				_enumerationComboBox.Text = _valueLabel.Text;
				_iconLabel.ImageIndex = 0;
				_toolTip.SetToolTip(_iconLabel, "Value Unavailable");
				return;
			}

            if (!_parameter.IsReadRestricted)
            {
                _enumerationComboBox.ReadOnly = false;
                _iconLabel.ImageIndex = -1;
                _toolTip.SetToolTip(_iconLabel, String.Empty);
                // Maps the raw value string to a display value; Value selects it, or shows its
                // text when it matches no item.
                object displayValue = _enumerationComboBox.Enumeration.GetDisplayValue(_parameter.ValueAsString());
                _enumerationComboBox.Value = displayValue;
                _valueLabel.Text = displayValue.ToString();
                // Numeric values are right aligned to match the combo box drawing.
                _valueLabel.TextAlign = (_parameter.TextValue.IsNumeric ? ContentAlignment.MiddleRight : ContentAlignment.MiddleLeft);
            }
        }

		#endregion

		#region write value support

		private void ComboBoxOnSelectionChanged(object sender, EventArgs e)
		{
			WriteValueOnUserEdit();
		}

		private void WriteValueOnUserEdit()
		{
			// Also stops writes that would be triggered while a previous write is still in
			// progress.
			if (_parameter == null || _parameter.IsReadRestricted || _parameter.IsWriting)
				return;

			TextValue tv = _enumerationComboBox.Enumeration.GetWritableValue(_enumerationComboBox.Value);
			// No write when there is no writable value for the selection or it equals the current
			// value.
			if (tv == null || tv.Equals(_parameter.TextValue))
				return;
			// Locks the box until WriteFinished runs.
			_enumerationComboBox.ReadOnly = true;

			try
			{
                _parameter.WriteValue(tv, WriteFinished);
            }
			catch (Exception ex)
			{
				// A thrown write is treated as a failed one, which restores the device value
				// before the message is shown.
				WriteFinished(false);
				MessageBox.Show(ParentForm, ex.Message, "Edit failed", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
			}
		}

        public void WriteFinished(bool succeeded)
        {
            if (IsDisposed)
                return;

            _enumerationComboBox.ReadOnly = false;

            // After a failure, redisplaying the device value undoes the user's selection.
            if(!succeeded)
                ValueUpdated(_parameter);
        }

		#endregion

        void SetupContextMenu()
        {
            _addToTrendMenuItem = new MenuItem("Add to trend", AddToTrendClicked);
            _contextMenu.MenuItems.Add(0, _addToTrendMenuItem);
        }

        void AddToTrendClicked(object sender, EventArgs e)
        {
            // Resolved through the parent chain by GetService; no trend service means the click
            // does nothing.
            ITrendService trend = (ITrendService)GetService(typeof(ITrendService));
            if (trend != null)
                trend.Add(_toolParameterName, _parameter.Descriptor, Identifier, _displayedUnits, _enumerationComboBox.Enumeration);
        }

        public object GetService(Type serviceType)
        {
            // Forwards to the parent, so a request walks up through any nesting of
            // service-providing containers.
            IServiceProvider serviceProvider = Parent as IServiceProvider;
            return serviceProvider == null ? null : serviceProvider.GetService(serviceType);
        }

		#region Layout handling

		/// <summary>
		/// Gets the maximum string length of the enumerations contained in the enumeration combo box
		/// </summary>
		private int GetLongestEnumStringWidth()
		{
			Graphics g = CreateGraphics();
			// Starting from the width of an empty string means an empty enumeration yields that
			// width instead of zero.
			SizeF biggestSize = g.MeasureString(String.Empty, _valueLabel.Font);

			//This gets the width of the longest enumeration representation.
			SizeF contentStringSize;
            foreach (LocalizedEnumeration.Element element in _enumerationComboBox.Enumeration.Elements)
			{
				contentStringSize = g.MeasureString(element.ToString(), _valueLabel.Font);
				if (contentStringSize.Width > biggestSize.Width)
					biggestSize = contentStringSize;
			}

			return (int)biggestSize.Width;
		}

		private void LayoutComponents()
		{
			SizeF unitsSize = CreateGraphics().MeasureString(_unitsLabel.Text, _unitsLabel.Font);

			// Without an enumeration there is nothing to size, and the previous layout is kept.
			if (_enumerationComboBox.Enumeration == null)
				return;

			int longestEnumWidth = GetLongestEnumStringWidth();

			SuspendLayout();

			int enumComboBoxPadding = 25;
			_unitsLabel.Width = (int)unitsSize.Width + 5;
			// The label is never narrower than 90: a longest text of 50 gives a combo box of 75
			// and a label of 90.
			_valueLabel.Width = Math.Max(longestEnumWidth + enumComboBoxPadding, 90);
			_enumerationComboBox.Width = longestEnumWidth + enumComboBoxPadding;

			int margin = 5;
			// Units follow the value label, which is at least as wide as the combo box, so they
			// clear both.
			_unitsLabel.Left = _valueComponentLeftEdge + _valueLabel.Width + margin;
			_valueLabel.Left = _valueComponentLeftEdge;
			_enumerationComboBox.Left = _valueComponentLeftEdge;
			// The icon sits 5 pixels left of the value column, and the identifier label fills the
			// space up to 10 pixels before the icon.
			_iconLabel.Left = _valueLabel.Left - margin - _iconLabel.Width;
			_identifierLabel.Width = _iconLabel.Left - 10;
			ResumeLayout();
		}

		protected override void OnLayout(LayoutEventArgs levent)
		{
			base.OnLayout(levent);
			// Only size or position changes trigger relayout, which avoids relaying out for every
			// child property change.
			if (Created && levent.AffectedProperty == "Bounds")
			{
				LayoutComponents();
				// ValueAlignmentRequested is intentionally not called.
				// It is the parent's responsability to notify all rows
				// if the parent was resized.
			}
		}

		#endregion
	}
}
