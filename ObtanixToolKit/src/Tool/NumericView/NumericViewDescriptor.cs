/*
 * Describes a numeric view bound to one device parameter: its layout, identifier, units, number
 * format, increment settings and an optional enumeration. Public setters record an edit operation
 * that holds the old and new values, then signal the change. When the parameter descriptor is
 * applied, it can lower the increment percentages, lock the units and force read-only. The
 * descriptor comes from three sources: a converter, binary serialization with a version-dependent
 * path for older documents, and a private copy constructor. Every construction path and the
 * enumeration setter subscribe to the enumeration's Changed event, and Dispose unsubscribes it.
 */
namespace Obtanix.ToolKit.Tool.NumericView
{
  using System;
  using System.Drawing;
  using System.ComponentModel;
  using System.Diagnostics.CodeAnalysis;
  using System.Runtime.Serialization;
  using System.Linq.Expressions;
  using System.Windows.Forms;

  using Obtanix.Localize;
  using Obtanix.DataAccess;
  using Obtanix.Sid;
  using Obtanix.Sid.Descriptors;
  using Obtanix.DataAccess.Serialization;
  using Obtanix.Utility;
  using Obtanix.ToolKit.Tool.UndoRedo;
  using Obtanix.ToolKit.Search;
  using Obtanix.ToolKit.WpfUtility;
  using Obtanix.ToolKit.Tool.Serialization;
  using Obtanix.ToolKit.Tool.Shared;
  using Obtanix.ToolKit.ToolGraph;
  using System.ComponentModel.Design;

  [Serializable]
  public partial class NumericViewDescriptor : Node,
    IControlDescriptor,
    IExportable,
    ISpecificationChangeListener,
    ICompatibleTypesFilterProvider,
    IDeviceAssociate,
    IParameterAssociate,
    ISearchable,
    ILocalizable
  {
    private LocalizedString _identifier;
    /// <summary>
    /// Default layout is 400 by 19 at the origin.
    /// </summary>
    private Rectangle _bounds = new Rectangle(0, 0, 400, 19);
    private bool _isReadOnly = true;
    private ToolParameterName _toolParameterName;
    private LocalizedString _units = new LocalizedString(string.Empty);
    /// <summary>
    /// When true, the units setter rejects any text that differs from the current default text.
    /// </summary>
    private bool _isUnitsSetBySid;
    private bool _updateContinuously = true;
    /// <summary>
    /// Upper bound for FastIncrementPercentage, taken from the numeric data-type descriptor; null
    /// means no upper bound is enforced.
    /// </summary>
    private uint? _maximumPercentageChange;
    private bool _allowSlowIncrement;
    private bool _allowFastIncrement;
    /// <summary>
    /// Defaults give fast 10% and slow 1%, which keeps slow at or below fast.
    /// </summary>
    private uint _fastIncrementPercentage = 10;
    private uint _slowIncrementPercentage = 1;
    private NumberFormat _numberFormat = new NumberFormat();
    private int _tabIndex;
    private ToolControlViewModelBase.IdentifierPosition _identifierPosition;
    private LocalizedEnumeration _enumeration = LocalizedEnumeration.NullLocalizedEnumeration;

    /// <summary>
    /// Used by DeepCopy. The identifier, units and tool parameter name are rebuilt through their
    /// own constructors. The copy then subscribes itself to the enumeration it took from the
    /// source.
    /// </summary>
    private NumericViewDescriptor(NumericViewDescriptor other)
    {
      _bounds = other._bounds;
      _identifier = new LocalizedString(other._identifier);
      _isReadOnly = other._isReadOnly;
      _toolParameterName = new ToolParameterName(other._toolParameterName);
      _units = new LocalizedString(other._units);
      _isUnitsSetBySid = other._isUnitsSetBySid;
      _updateContinuously = other._updateContinuously;
      _allowSlowIncrement = other._allowSlowIncrement;
      _allowFastIncrement = other._allowFastIncrement;
      _fastIncrementPercentage = other._fastIncrementPercentage;
      _slowIncrementPercentage = other._slowIncrementPercentage;
      _maximumPercentageChange = other._maximumPercentageChange;
      _numberFormat = other._numberFormat;
      _tabIndex = other._tabIndex;
      _identifierPosition = other._identifierPosition;
      _enumeration = other._enumeration;
      SubscribeEnumerationChanged();
    }

    #region Public Constructors

    /// <summary>
    /// Identifier starts from the application-wide default for this parameter. Units, limits,
    /// enumeration and read-only are then derived from the descriptor.
    /// </summary>
    public NumericViewDescriptor(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor, IDescriptorProvider descrPrvdr)
    {
      _toolParameterName = toolParameterName;
      _identifier = ApplicationProperties.Singleton.DefaultParameterIdentifier(toolParameterName);
      SetParameterDescriptor(parameterDescriptor, descrPrvdr);
    }

    #endregion Public Constructors

    #region Converter Constructors

    /// <summary>
    /// The converter carries no identifier position, so it is always set to Left.
    /// </summary>
    public NumericViewDescriptor(ParameterRowSerializationConverter converter)
    {
      _bounds = converter.Bounds;
      _enumeration = converter.Enumeration;
      _isReadOnly = converter.IsReadOnly;
      _identifier = converter.Identifier;
      _units = converter.Units;
      _isUnitsSetBySid = converter.IsUnitsSetBySid;
      _allowSlowIncrement = converter.AllowSlowIncrement;
      _allowFastIncrement = converter.AllowFastIncrement;
      _fastIncrementPercentage = converter.FastUpdateIncrement;
      _slowIncrementPercentage = converter.SlowUpdateIncrement;
      _maximumPercentageChange = converter.MaximumPercentageChange;
      _updateContinuously = converter.UpdateContinuously;
      _tabIndex = converter.TabIndex;
      _toolParameterName = converter.ToolParameterName;
      _numberFormat = converter.NumberFormat;
      // Fixed to Left because the converter does not supply a position.
      _identifierPosition = ToolControlViewModelBase.IdentifierPosition.Left;
      SubscribeEnumerationChanged();
    }

    #endregion Converter Constructors

    #region Serialization Constructors and Methods

    /// <summary>
    /// Documents at version 57 or later, and streams with no document context, carry the maximum
    /// percentage and units flag directly. Older documents carry the whole parameter descriptor
    /// instead. It is parked in the context so the OnDeserialized step can derive both values once
    /// deserialization is finished.
    /// </summary>
    protected NumericViewDescriptor(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
      DocumentSerializationContext ctx = context.Context as DocumentSerializationContext;
      _bounds = info.Get<Rectangle>("_bounds");
      _enumeration = info.Get<LocalizedEnumeration>("_enumeration");
      _isReadOnly = info.GetBoolean("_isReadOnly");
      _identifier = info.Get<LocalizedString>("_identifier");
      _units = info.Get<LocalizedString>("_units");
      if (ctx == null || ctx.Version >= 57)
      {
        _maximumPercentageChange = info.Get<uint?>("_maximumPercentageChange");
        _isUnitsSetBySid = info.GetBoolean("_isUnitsSetBySid");
      }
      else
      {
        // Only reached with a non-null context whose version is below 57.
        ParameterDescriptor descriptor = info.Get<ParameterDescriptor>("_parameterDescriptor");
        ctx.StoreTemporary(descriptor, this, "_parameterDescriptor");
      }
      _allowSlowIncrement = info.GetBoolean("_allowSlowIncrement");
      _allowFastIncrement = info.GetBoolean("_allowFastIncrement");
      _fastIncrementPercentage = info.GetUInt32("_fastIncrementPercentage");
      _slowIncrementPercentage = info.GetUInt32("_slowIncrementPercentage");
      _updateContinuously = info.GetBoolean("_updateContinuously");
      _tabIndex = info.GetInt32("_tabIndex");
      _toolParameterName = info.Get<ToolParameterName>("_toolParameterName");
      _numberFormat = info.Get<NumberFormat>("_numberFormat");
      _identifierPosition = info.Get<ToolControlViewModelBase.IdentifierPosition>("_identifierPosition");
    }

    /// <summary>
    /// Runs after construction from the stream; it re-attaches the enumeration handler, which is
    /// not part of the serialized state.
    /// </summary>
    [OnDeserialized]
    private void Deserialized(StreamingContext context)
    {
      DocumentSerializationContext ctx = context.Context as DocumentSerializationContext;
      SubscribeEnumerationChanged();
      if (ctx != null && ctx.Version < 57)
      {
        ParameterDescriptor descriptor = ctx.RemoveTemporary<ParameterDescriptor>(this, "_parameterDescriptor");
        // A non-numeric data-type descriptor yields null, which leaves the fast percentage without
        // an upper bound.
        _maximumPercentageChange = (descriptor.DataTypeDescriptor as INumericDescriptor)?.MaximumPercentageChange;
        // Units count as set by the SID whenever the stored descriptor has non-empty units.
        _isUnitsSetBySid = !string.IsNullOrEmpty(descriptor.Units);
      }
    }

    /// <summary>
    /// Writes the field set that the newer (version 57 or later) reading path expects.
    /// </summary>
    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      info.AddValue("_toolParameterName", _toolParameterName);
      info.AddValue("_units", _units);
      info.AddValue("_isUnitsSetBySid", _isUnitsSetBySid);
      info.AddValue("_identifier", _identifier);
      info.AddValue("_updateContinuously", _updateContinuously);
      info.AddValue("_bounds", _bounds);
      info.AddValue("_tabIndex", _tabIndex);
      info.AddValue("_numberFormat", _numberFormat);
      info.AddValue("_maximumPercentageChange", _maximumPercentageChange);
      info.AddValue("_isReadOnly", _isReadOnly);
      info.AddValue("_allowSlowIncrement", _allowSlowIncrement);
      info.AddValue("_allowFastIncrement", _allowFastIncrement);
      info.AddValue("_fastIncrementPercentage", _fastIncrementPercentage);
      info.AddValue("_slowIncrementPercentage", _slowIncrementPercentage);
      info.AddValue("_enumeration", _enumeration);
      info.AddValue("_identifierPosition", _identifierPosition);
    }

    #endregion Serialization Constructors and Methods

    #region Implementation of IDisposable

    public override void Dispose()
    {
      // Detaches from the enumeration first so it stops calling back into a disposed node.
      UnsubscribeEnumerationChanged();
      base.Dispose();
    }

    #endregion

    #region IControlDescriptor Members

    public System.Windows.Forms.Control CreateControl(bool isInDesignMode, IServiceProvider serviceProvider, PresentationFactory presentationFactory)
    {
      return presentationFactory.BuildView(this, serviceProvider, isInDesignMode);
    }

    public LocalizedString Identifier
    {
      get
      {
        return _identifier;
      }
      set
      {
        // The edit operation is built from the old value before assignment. A null value then
        // throws after the operation exists but before the field changes.
        IEditOperation<LocalizedString> editOperation = new EditOperation<LocalizedString>(this, "Identifier", _identifier, value);
        _identifier = value ?? throw new ArgumentNullException();
        SignalPropertyChanged(editOperation);
      }
    }

    /// <summary>
    /// The location of the upper left corner of the shape
    /// </summary>
    public Point Location
    {
      get
      {
        return _bounds.Location;
      }
      set
      {
        // The new bounds keep the current size, so the operation records a move only.
        IEditOperation<Rectangle> editOperation = new EditBoundsOperation(this, "Location", _bounds, new Rectangle(value, Size));
        _bounds.Location = value;
        SignalPropertyChanged(editOperation);
      }
    }

    /// <summary>
    /// The size of the shape
    /// </summary>
    public Size Size
    {
      get
      {
        return _bounds.Size;
      }
      set
      {
        IEditOperation<Rectangle> editOperation = new EditBoundsOperation(this, "Size", _bounds, new Rectangle(Location, value));
        _bounds.Size = value;
        SignalPropertyChanged(editOperation);
      }
    }

    public bool ReadOnly
    {
      get
      {
        return _isReadOnly;
      }
      set
      {
        IEditOperation<bool> editOperation = new EditOperation<bool>(this, "ReadOnly", _isReadOnly, value);
        _isReadOnly = value;
        SignalPropertyChanged(editOperation);
      }
    }

    public ParameterName ParameterName
    {
      get
      {
        return _toolParameterName.ParameterName;
      }
      set
      {
        // Setting the same name is a no-op and records no edit.
        if (_toolParameterName.ParameterName.Equals(value))
        {
          return;
        }

        ToolParameterName name = new ToolParameterName(_toolParameterName.DeviceName, value);
        // The device is kept; only the parameter part is replaced when the descriptor is looked
        // up.
        DeviceApplications deviceApplications = (DeviceApplications)GetService(typeof(DeviceApplications));
        ParameterDescriptor paramDescriptor = deviceApplications.ParameterDescriptor(name);
        // An unknown name throws before any state has changed.
        if (paramDescriptor == null)
        {
          throw new ArgumentException("Invalid parameter name");
        }
        // Units, enumeration and limits are derived before the name changes, and those setters
        // record their own edit operations.
        SetParameterDescriptor(paramDescriptor, deviceApplications);
        IEditOperation<ParameterName> editOperation = new EditOperation<ParameterName>(this, "ParameterName", _toolParameterName.ParameterName, value);
        _toolParameterName.ParameterName = value;
        SignalPropertyChanged(editOperation);
      }
    }

    public DeviceName DeviceName
    {
      get
      {
        return _toolParameterName.DeviceName;
      }
      set
      {
        IEditOperation<DeviceName> editOperation = new EditOperation<DeviceName>(this, "DeviceName", _toolParameterName.DeviceName, value);
        _toolParameterName.DeviceName = value;
        SignalPropertyChanged(editOperation);
      }
    }

    public LocalizedString Units
    {
      get
      {
        return _units;
      }
      set
      {
        // An equal value returns early, so no edit operation is recorded.
        if (_units.Equals(value))
        {
          return;
        }

        // Only the default text is locked. For example, with SID units "mm", a LocalizedString
        // "mm" that has a different index passes, while "cm" throws.
        if (_isUnitsSetBySid)
        {
          if (!object.Equals(value?.DefaultText, _units?.DefaultText))
          {
            throw new ArgumentException($"The units for {_toolParameterName} are assigned in the SID and cannot be changed.");
          }
        }

        IEditOperation<LocalizedString> editOperation = new EditOperation<LocalizedString>(this, "Units", _units, value);
        _units = value;
        SignalPropertyChanged(editOperation);
      }
    }

    public bool UpdateContinuously
    {
      get
      {
        return _updateContinuously;
      }
      set
      {
        IEditOperation<bool> editOperation = new EditOperation<bool>(this, "UpdateContinuously", _updateContinuously, value);
        _updateContinuously = value;
        SignalPropertyChanged(editOperation);
      }
    }

    public bool AllowSlowIncrement
    {
      get
      {
        return _allowSlowIncrement;
      }
      set
      {
        IEditOperation<bool> editOperation = new EditOperation<bool>(this, "AllowSlowIncrement", _allowSlowIncrement, value);
        _allowSlowIncrement = value;
        SignalPropertyChanged(editOperation);
      }
    }

    public bool AllowFastIncrement
    {
      get
      {
        return _allowFastIncrement;
      }
      set
      {
        IEditOperation<bool> editOperation = new EditOperation<bool>(this, "AllowFastIncrement", _allowFastIncrement, value);
        _allowFastIncrement = value;
        SignalPropertyChanged(editOperation);
      }
    }

    public uint FastIncrementPercentage
    {
      get
      {
        return _fastIncrementPercentage;
      }
      set
      {
        // A uint is never negative, so this rejects 0. Comparing with a null maximum is false, so
        // any positive value is accepted then. With a maximum of 20, for example, 25 throws and 20
        // passes.
        if (value <= 0 || value > _maximumPercentageChange)
        {
          throw new ArgumentOutOfRangeException($"The value cannot be less then 1 or greater than {_maximumPercentageChange}.");
        }

        IEditOperation<uint> editOperation = new EditOperation<uint>(this, "FastIncrementPercentage", _fastIncrementPercentage, value);
        _fastIncrementPercentage = value;
        SignalPropertyChanged(editOperation);
      }
    }

    public uint SlowIncrementPercentage
    {
      get
      {
        return _slowIncrementPercentage;
      }
      set
      {
        // Slow must lie in 1 through the current fast value; with fast at 10, 11 throws. Lower
        // slow before raising it past fast, because the order of the two sets matters.
        if (value <= 0 || value > FastIncrementPercentage)
        {
          throw new ArgumentOutOfRangeException($"The value cannot be less then 1 or greater than {FastIncrementPercentage}.");
        }

        IEditOperation<uint> editOperation = new EditOperation<uint>(this, "SlowIncrementPercentage", _slowIncrementPercentage, value);
        _slowIncrementPercentage = value;
        SignalPropertyChanged(editOperation);
      }
    }

    public NumberFormat NumberFormat
    {
      get
      {
        return _numberFormat;
      }
      set
      {
        IEditOperation<NumberFormat> editOperation = new EditOperation<NumberFormat>(this, "NumberFormat", _numberFormat, value);
        _numberFormat = value;
        SignalPropertyChanged(editOperation);
      }
    }

    public ToolControlViewModelBase.IdentifierPosition IdentifierPosition
    {
      get
      {
        return _identifierPosition;
      }
      set
      {
        IEditOperation<ToolControlViewModelBase.IdentifierPosition> editOperation = new EditOperation<ToolControlViewModelBase.IdentifierPosition>(this, "IdentifierPosition", _identifierPosition, value);
        _identifierPosition = value;
        SignalPropertyChanged(editOperation);
      }
    }

    public LocalizedEnumeration Enumeration
    {
      get
      {
        return _enumeration;
      }
      set
      {
        // The handler is moved from the old enumeration to the new one. The change is signalled by
        // name only, without an edit operation.
        UnsubscribeEnumerationChanged();
        _enumeration = value;
        SubscribeEnumerationChanged();
        SignalPropertyChanged(nameof(Enumeration));
      }
    }

    public int TabIndex
    {
      get
      {
        return _tabIndex;
      }
      set
      {
        // No edit operation is recorded, only a named change signal.
        _tabIndex = value;
        SignalPropertyChanged(nameof(TabIndex));
      }
    }

    public Func<IParameterDescriptor, bool> CompatibleDescriptorFilter
    {
      get
      {
        // Accepts parameters whose data type is float, integer or fixed-real.
        return CompatibleParameterDescriptorsProvider.FilterOnDataTypeDescriptor(typeof(FloatDescriptor), typeof(IntegerDescriptor), typeof(FixedRealDescriptor));
      }
    }
    #endregion

    #region Private Methods

    /// <summary>
    /// Shared by the constructor, SpecificationChanged and the ParameterName setter to bring every
    /// descriptor-derived setting in line with one parameter descriptor.
    /// </summary>
    private void SetParameterDescriptor(ParameterDescriptor paramDescriptor, IDescriptorProvider descrPrvdr)
    {
      UnsubscribeEnumerationChanged();
      SetEnumeration(paramDescriptor, descrPrvdr);
      SubscribeEnumerationChanged();

      // Clamping happens through the public setters, so each adjustment is recorded as an edit.
      // For example, fast 10 and slow 8 against a maximum of 5 become fast 5, then slow 5. With
      // slow at 1, slow stays unchanged.
      _maximumPercentageChange = (paramDescriptor.DataTypeDescriptor as INumericDescriptor)?.MaximumPercentageChange;
      // False when the maximum is null, so no clamping happens then.
      if (FastIncrementPercentage > _maximumPercentageChange)
      {
        FastIncrementPercentage = _maximumPercentageChange.Value;
        if (SlowIncrementPercentage > FastIncrementPercentage)
        {
          SlowIncrementPercentage = FastIncrementPercentage;
        }
      }

      bool isUnitsSet = !string.IsNullOrEmpty(paramDescriptor.Units);
      if (isUnitsSet)
      {
        // Clearing the lock first lets the units setter accept the SID units even when the
        // previous units were also SID-locked.
        _isUnitsSetBySid = false;
        Units = new LocalizedString(paramDescriptor.Units);
      }
      // If the SID gives no units, the existing units are kept and become editable.
      _isUnitsSetBySid = isUnitsSet;

      // Read-only is only ever forced on here; a writable descriptor leaves the current setting
      // alone.
      if (paramDescriptor.IsReadOnly)
      {
        ReadOnly = true;
      }
    }

    private void SetEnumeration(ParameterDescriptor enumParamDescr, IDescriptorProvider descrPrvdr)
    {
      // When the parameter refers to another parameter through an expression, that parameter's
      // descriptor, if found on the same device, supplies the enumeration.
      if (enumParamDescr.ExpressionDescriptor != null)
      {
        ToolParameterName name = new ToolParameterName(_toolParameterName.DeviceName, enumParamDescr.ExpressionDescriptor.ParameterName);
        ParameterDescriptor paramDescriptor = descrPrvdr.ParameterDescriptor(name);
        if (paramDescriptor != null)
        {
          enumParamDescr = paramDescriptor;
        }
      }

      // Goes through the property setter, which moves the Changed handler to the resulting
      // enumeration.
      Enumeration = LocalizedEnumeration.Get(_enumeration, enumParamDescr);
    }

    private void EnumerationChanged(LocalizedEnumeration sender)
    {
      SignalPropertyChanged(nameof(Enumeration));
    }

    private void SubscribeEnumerationChanged()
    {
      if (_enumeration != null)
      {
        // Removing before adding keeps repeated calls from attaching the handler twice.
        _enumeration.Changed -= EnumerationChanged;
        _enumeration.Changed += EnumerationChanged;
      }
    }

    private void UnsubscribeEnumerationChanged()
    {
      if (_enumeration != null)
      {
        _enumeration.Changed -= EnumerationChanged;
      }
    }
    #endregion
  }
}
