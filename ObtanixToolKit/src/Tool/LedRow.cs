/*
 * Shows one boolean device parameter as an LED next to a text label, inside a row of a parameter
 * group. The parameter document calls ParametersAvailable, which looks the parameter up by name
 * and checks that it exists, is not hidden and has a boolean data type. SecurityLevelChanged then
 * either subscribes to value updates or shows a read-restricted icon. Each ValueUpdated callback
 * redraws the LED, applying ReverseLogic, and ParametersUnavailable undoes the subscription and
 * polling. Error and restriction states swap the LED for an icon label with a tooltip, and
 * services such as trending are fetched from the parent control.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing.Design;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Utility;
using Obtanix.ToolKit.Tool.Trending;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.ColorRepresentations;

namespace Obtanix.ToolKit.Tool
{
  /// <summary>
  /// LED functionality within a row control.
  /// </summary>
  [Designer(typeof(RowDesigner))]
  public class LedRow : UserControl,
    IParameterDocumentUser,
    IParameterDocumentUserRegistryUser,
    IServiceProvider,
    IParameterGroupRow,
    ParameterGroup.IValuePositioner,
    IDeviceAssociate,
    ICompatibleTypesFilterProvider
  {
    public event System.Action ValueAlignmentRequested;

    #region Members

    /// <summary>
    /// Null when no document is connected, the parameter is missing, hidden or incompatible, or
    /// after ParametersUnavailable; the handlers check it before use.
    /// </summary>
    private IBasicParameter _parameter;
    private ContextMenu _contextMenu = new ContextMenu();
    private MenuItem _addToTrendMenuItem;
    /// <summary>
    /// Holds both the device name and the parameter name behind the DeviceName and ParameterName
    /// properties, starting with no device and the null parameter name.
    /// </summary>
    private ToolParameterName _toolParameterName = new ToolParameterName(null, ParameterName.NullParameterName);
    /// <summary>
    /// Read in SecurityLevelChanged to choose between joining the polling group and a single value
    /// read.
    /// </summary>
    private bool _updateContinuously = true;
    private bool _reverseLogic;

    private Label _iconLabel;
    private ToolTip _toolTip;
    private IContainer _components;
    private OrientableLabel _identifierLabel;
    private LED _led;
    #endregion

    public enum LedColor
    {
      Red,
      Yellow,
      Green
    }
    #region Construction and Destruction

    /// <summary>
    /// Constructor.
    /// </summary>
    public LedRow()
    {
      InitializeComponent();
      ResizeRedraw = true;
      SetupContextMenu();

      // Image indexes used by this row are 0 for errors and unavailable values, 1 for read
      // restriction, and -1 for no image.
      _iconLabel.ImageList = ComponentImageList.Singleton;
    }

    /// <summary>
    /// Releases all no longer used objects.
    /// </summary>
    /// <param name="disposing"></param>
    protected override void Dispose(bool disposing)
    {
      if (!IsDisposed && disposing)
      {
        _components?.Dispose();
        // Passing the null polling group unhooks the ValueUpdated handler and takes the parameter
        // out of polling before the control goes away.
        ParametersUnavailable(NullParameterPollingGroup.Singleton);
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      _components = new Container();
      _iconLabel = new Label();
      _identifierLabel = new OrientableLabel();
      _toolTip = new ToolTip(_components);
      _led = new LED();
      SuspendLayout();
      // 
      // _iconLabel
      // 
      _iconLabel.BackColor = System.Drawing.Color.Transparent;
      _iconLabel.Location = new System.Drawing.Point(0, 6);
      _iconLabel.Name = "_iconLabel";
      _iconLabel.Size = new System.Drawing.Size(16, 16);
      _iconLabel.TabIndex = 0;
      _iconLabel.Visible = false;
      // 
      // _identifierLabel
      // 
      _identifierLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      _identifierLabel.BackColor = System.Drawing.SystemColors.Control;
      _identifierLabel.Location = new System.Drawing.Point(17, 0);
      _identifierLabel.Name = "_identifierLabel";
      _identifierLabel.Size = new System.Drawing.Size(372, 25);
      _identifierLabel.TabIndex = 2;
      _identifierLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      _identifierLabel.TextFormat = OrientableLabel.StringFormats.NoClip;
      _identifierLabel.UseMnemonic = false;
      // 
      // _toolTip
      // 
      _toolTip.ShowAlways = true;
      // 
      // _led
      // 
      _led.Enabled = false;
      _led.IsTrue = false;
      _led.Location = new System.Drawing.Point(0, 6);
      _led.Name = "_led";
      _led.FalseColor = System.Drawing.Color.DarkRed;
      _led.TrueColor = System.Drawing.Color.Red;
      _led.Size = new System.Drawing.Size(16, 16);
      _led.TabIndex = 3;
      // 
      // LedRow
      // 
      BackColor = System.Drawing.SystemColors.Control;
      Controls.Add(_led);
      Controls.Add(_identifierLabel);
      Controls.Add(_iconLabel);
      Margin = new Padding(5, 2, 5, 2);
      Name = "LedRow";
      Size = new System.Drawing.Size(392, 26);
      ResumeLayout(false);
    }

    #endregion
    #region Methods

    protected override void OnCreateControl()
    {
      base.OnCreateControl();
      // Stretches the label over the row minus the icon offset and horizontal margins, e.g. 392 -
      // 0 - (5 + 5) = 382 pixels.
      _identifierLabel.Width = Width - _iconLabel.Left - (Margin.Left + Margin.Right);
    }

    #endregion
    #region Properties

    /// <summary>
    /// This property specifies an optional identifier which may be displayed right of the LED item.
    /// </summary>
    [Category("Appearance")]
    [Description("A more descriptive name for the parameter.")]
    public LocalizedString Identifier
    {
      get
      {
        return _identifier;
      }
      set
      {
        _identifier = value;
        _identifierLabel.Text = _identifier.ToString();

        // The Changed events are raised after every set, even when the value is unchanged.
        if (IdentifierChanged != null) IdentifierChanged(this, new EventArgs());
      }
    }
    private LocalizedString _identifier;
    public event EventHandler IdentifierChanged;

    /// <summary>
    /// The name of the parameter from which this control is to take the identifier.
    /// </summary>
    [Category("Data")]
    [DisplayName("Parameter Name")]
    [Editor(typeof(FilteredParameterDescriptorEditor), typeof(UITypeEditor))]
    [Description("The name of the parameter associated with this component. The name is hiearchical and the parts of the name are separated with a period ('.').  Periods within a name are represented with two periods ('..'). Parameter names are defined by the device application.")]
    public ParameterName ParameterName
    {
      get { return _toolParameterName.ParameterName; }
      set
      {
        _toolParameterName.ParameterName = value;
        if (ParameterNameChanged != null) ParameterNameChanged(this, new EventArgs());
      }
    }
    public event EventHandler ParameterNameChanged;

    /// <summary>
    /// The name of the device that class that implements IParameterDocument for communication.
    /// </summary>
    [Category("Data")]
    [DisplayName("Device")]
    [Editor(typeof(DeviceNameEditor), typeof(UITypeEditor))]
    [Description("The name of the device that provides the parameter.")]
    public DeviceName DeviceName
    {
      get { return _toolParameterName.DeviceName; }
      set
      {
        _toolParameterName.DeviceName = value;
        if (DeviceNameChanged != null) DeviceNameChanged(this, new EventArgs());
      }
    }
    public event EventHandler DeviceNameChanged;

    [Category("Appearance")]
    [Description("The color of the LED when the value is true.")]
    public SerializableColor TrueColor
    {
      get { return new SerializableColor( _led.TrueColor); }
      set
      {
        _led.TrueColor = value.DrawingColor;
        // Redraws with the new color at once when a parameter is connected; with no parameter the
        // handler returns without drawing.
        ValueUpdated(_parameter);
        if (TrueColorChanged != null) TrueColorChanged(this, new EventArgs());
      }
    }
    public event EventHandler TrueColorChanged;

    [Category("Appearance")]
    [Description("The color of the LED when the value is false.")]
    public SerializableColor FalseColor
    {
      get { return new SerializableColor(_led.FalseColor); }
      set
      {
        _led.FalseColor = value.DrawingColor;
        ValueUpdated(_parameter);
        if (FalseColorChanged != null) FalseColorChanged(this, new EventArgs());
      }
    }
    public event EventHandler FalseColorChanged;

    /// <summary>
    /// Determines whether a the associated parameter continuously polls
    /// for its value.
    /// </summary>
    [Category("Behavior")]
    [Description("If set to True, causes the parameter value to be updated at a predefined rate.")]
    [DisplayName("Update Continuously")]
    public bool UpdateContinuously
    {
      get { return _updateContinuously; }
      set
      {
        _updateContinuously = value;
        if (UpdateContinuouslyChanged != null) UpdateContinuouslyChanged(this, new EventArgs());
      }
    }
    public event EventHandler UpdateContinuouslyChanged;

    /// <summary>
    /// If set to true, on changes to off and off changes to on.    
    /// </summary>
    [Category("Behavior")]
    [Description("If set to True, on means false and off means true.")]
    [DefaultValue(false)]
    public bool ReverseLogic
    {
      get { return _reverseLogic; }
      set
      {
        // Setting the same value again does nothing, so no extra read and no event.
        if (value == _reverseLogic)
        {
          return;
        }
        _reverseLogic = value;
        if (_parameter != null)
        {
          // Requests a new read instead of flipping the LED here, so that the next ValueUpdated
          // callback applies the new inversion.
          _parameter.UpdateValue();
        }
        if (ReverseLogicChanged != null)
        {
          ReverseLogicChanged(this, new EventArgs());
        }
      }
    }
    public event EventHandler ReverseLogicChanged;

    /// <summary>
    /// IParameterGroupRow uses this property for layout.
    /// </summary>
    [Browsable(false)]
    public int MinimumWidth
    {
      get
      {
        // The row cannot shrink below its text, so the minimum width equals the preferred width.
        return PreferredWidth;
      }
    }

    /// <summary>
    /// IParameterGroupRow uses this property for layout.
    /// </summary>
    [Browsable(false)]
    public int PreferredWidth
    {
      get
      {
        // Measures the label text with a new Graphics on each call and adds 20 pixels for the LED,
        // e.g. 100.4 pixels of text gives 120.
        return (int)CreateGraphics().MeasureString(_identifierLabel.Text, _identifierLabel.Font).Width + 20;
      }
    }

    /// <summary>
    /// The row has no separate value column, so the value edge reports the full width and the
    /// setter ignores alignment requests.
    /// </summary>
    [Browsable(false)]
    public int ValueComponentLeftEdge
    {
      get { return Width; }
      set { return; }
    }

    [Browsable(false)]
    public int PreferredValueComponentLeftEdge
    {
      get { return Width; }
    }

    [Browsable(false)]
    public Func<IParameterDescriptor, bool> CompatibleDescriptorFilter
    {
      get
      {
        // Offers only boolean parameters in the designer, the same rule ParameterIsCompatible
        // checks at run time.
        return CompatibleParameterDescriptorsProvider.FilterOnDataTypeDescriptor(typeof(BooleanDescriptor));
      }
    }

    #endregion
    #region Methods

    private void SetupContextMenu()
    {
      // Inserted at index 0 and attached only to the identifier label, so right-clicking the LED
      // shows no menu.
      _addToTrendMenuItem = new MenuItem("Add to trend", AddToTrendClicked);
      _contextMenu.MenuItems.Add(0, _addToTrendMenuItem);
      _identifierLabel.ContextMenu = _contextMenu;
    }

    #endregion
    #region IParameterDocumentUser Interface

    public void ParametersAvailable(IParameterDocument paramDocument, IParameterPollingGroup pollingGroup)
    {
      _identifierLabel.Enabled = true;
      // The lookup uses only the parameter name; the device name is not used here.
      _parameter = paramDocument.Parameter(_toolParameterName.ParameterName);

      // A missing or hidden parameter is treated the same way and shows the "not available" error.
      if ((_parameter != null) && _parameter.IsHidden == false)
      {
        if (ParameterIsCompatible == false)
        {
          SetInErrorState("The parameter is not compatible with this component.");
        }
        else
        {
          // Now see if the parameter is readable
          SecurityLevelChanged(pollingGroup);
        }
      }
      else
      {
        SetInErrorState("The parameter is not available from the device's application program.");
      }
    }

    public void ParametersUnavailable(IParameterPollingGroup pollingGroup)
    {
      if (_parameter != null)
      {
        _parameter.ValueUpdated -= ValueUpdated;
        _parameter.RemoveFromPollingGroup(pollingGroup, this);
        _parameter = null;
      }

      _identifierLabel.Enabled = false;
      _iconLabel.Visible = false;
      _led.Enabled = false;
      _led.Visible = true;
    }

    public void SecurityLevelChanged(IParameterPollingGroup pollingGroup)
    {
      // After an error state _parameter is null, so security changes have no effect until
      // parameters become available again.
      if (_parameter == null) return;

      if (_parameter.IsReadRestricted == false)
      {
        // Clear the error icon
        _iconLabel.Visible = false;
        _iconLabel.ImageIndex = -1;
        _toolTip.SetToolTip(_iconLabel, string.Empty);
        _led.Visible = true;
        _addToTrendMenuItem.Enabled = true;

        // Removing the handler before adding it keeps a single subscription when security changes
        // are reported several times.
        _parameter.ValueUpdated -= ValueUpdated;
        _parameter.ValueUpdated += ValueUpdated;
        if (_updateContinuously)
        {
          _parameter.AddToPollingGroup(pollingGroup, this);
        }
        else
        {
          // Without continuous updating the LED shows the value from this single read until the
          // next security or logic change.
          _parameter.UpdateValue();
        }
      }
      else
      {
        // Image 1 marks a read-restricted value, as opposed to image 0 for errors.
        _iconLabel.ImageIndex = 1;
        _iconLabel.Visible = true;
        _toolTip.SetToolTip(_iconLabel, "The current security level does not allow read access to this value.");
        _led.Visible = false;
        _addToTrendMenuItem.Enabled = false;

        _parameter.ValueUpdated -= ValueUpdated;
        // A restricted parameter is no longer polled or listened to, but it stays in _parameter so
        // that a later security change can restore it.
        _parameter.RemoveFromPollingGroup(pollingGroup, this);
      }
    }

    public void Register(ParameterDocumentUserRegistry registrationService, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider)
    {
      registrationService.RegisterParameterDocumentUser(this, pollingGroupProvider);
    }

    public void Unregister(ParameterDocumentUserRegistry registrationService)
    {
      registrationService.UnregisterParameterDocumentUser(this);
    }

    #endregion
    #region Private Methods

    private bool ParameterIsCompatible
    {
      get
      {
        return (_parameter.Descriptor.DataTypeDescriptor is BooleanDescriptor);
      }
    }

    private void SetInErrorState(string error)
    {
      // Dropping the parameter turns ValueUpdated, SecurityLevelChanged and trend adding into
      // no-ops.
      _parameter = null;
      _iconLabel.ImageIndex = 0;
      _iconLabel.Visible = true;
      _toolTip.SetToolTip(_iconLabel, error);
      _led.Visible = false;
      _addToTrendMenuItem.Enabled = false;
    }

    private void ValueUpdated(IUpdateValue parameter)
    {
      // Guards against updates arriving after the row has dropped its parameter.
      if (_parameter == null) return;

      // A parameter without a value shows the unavailable icon instead of a stale LED state.
      if (_parameter.IsValued == false)
      {
        DisplayValueUnavailable();
      }
      else
      {
        // In case it is hidden from the user..
        _iconLabel.Visible = false;
        _iconLabel.ImageIndex = -1;
        _toolTip.SetToolTip(_iconLabel, string.Empty);
        _led.Visible = true;
        _led.Enabled = true;

        // The parameter's text form is converted to a boolean, not its raw value.
        var ledState = _parameter.TextValue.AsBoolean();
        // With ReverseLogic a true value gives a dark LED, and a false value gives a lit one.
        _led.IsTrue = _reverseLogic ? !ledState : ledState;
      }
    }

    private void DisplayValueUnavailable()
    {
      // Uses the same error image as SetInErrorState, but the parameter stays connected, so a
      // later valued update clears it.
      _iconLabel.ImageIndex = 0;
      _iconLabel.Visible = true;
      _toolTip.SetToolTip(_iconLabel, "Value Unavailable");

      _led.Visible = false;
    }

    private void AddToTrendClicked(object sender, EventArgs e)
    {
      if (_parameter == null) return;
      var trendService = GetService(typeof(ITrendService)) as ITrendService;
      // The identifier becomes the trend label; an empty localized string and the null enumeration
      // are passed for the remaining values.
      trendService?.Add(_toolParameterName, _parameter.Descriptor, Identifier, new LocalizedString(""), LocalizedEnumeration.NullLocalizedEnumeration);
    }

    #endregion
    #region IServiceProvider

    public object GetService(Type serviceType)
    {
      // Services come from the parent; when the parent is not a provider this returns null and
      // adding to a trend does nothing.
      var sp = Parent as IServiceProvider;
      return sp?.GetService(serviceType);
    }

    #endregion
  }
}
