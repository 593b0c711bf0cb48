/*
 * Holds a device application's settings as a Hashtable of parameters keyed by ParameterName,
 * together with a SettingsHeader, and moves them to and from a file written as a FormattedStream
 * that holds two BinaryFormatter graphs: the header first, then the table. Settings come from one
 * of three sources. They can be deserialized lazily from the file on the first Read or Count. They
 * can be built from a SID document's descriptors with initial values, optionally filtered by
 * groups. Or they can be copied from another SettingsFile, where gaps and mismatches go to a
 * SettingsFileDifference and mark the result partial. Header properties are read from the file on
 * demand while their in-memory value is empty, so FilePath must be set before they are queried,
 * and most added parameters are registered with a change tracker that HasChanged reports and Save
 * clears.
 */
using System;
using System.IO;
using System.Collections;
using System.Runtime.Serialization;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.ComponentModel;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Serialization;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using StructureDescriptor = Obtanix.Sid.Descriptors.StructureParameterDescriptor;
using StructureFieldDescriptor = Obtanix.Sid.Descriptors.StructureFieldParameterDescriptor;
using Obtanix.Utility;

namespace Obtanix.Settings
{
  /// <summary>
  ///   Provides direct access to a settings file.
  /// </summary>
  public class SettingsFile : IEnumerable, ISettingsFile
  {
    #region construction

    //*****************************************************************
    public SettingsFile(string filePath)
    {
      // Only records the path. The header and settings stay unread until a header getter, Read or
      // Count touches them, and _settingParams stays null so the first Read deserializes the file.
      _filePath = filePath;
    }

    /// <summary>
    /// Delegates with an empty group list, which ParameterInGroup treats as including every
    /// parameter. For a document that supports groups but disallows combinations, the empty list
    /// fails the one-group check in the called constructor and throws.
    /// </summary>
    public SettingsFile(ISidDocument sidDocument)
      : this(sidDocument, new List<GroupDescriptor>())
    {
    }

    //*****************************************************************

    public SettingsFile(string filePath, ISidDocument sidDocument)
    {
      _filePath = filePath;
      // Copies the document's header fields without building any settings, so _settingParams stays
      // null and the settings are still loaded lazily from filePath.
      AssociateWith(sidDocument);
    }

    public SettingsFile(ISidDocument sidDocument, ICollection<GroupDescriptor> selectedGroups)
    {
      // Creating the table first means a later Read returns at once, so this instance never loads
      // settings from a file.
      CreateSettingsCollection();

      if (sidDocument.SupportsGroups)
      {
        // When groups are supported but cannot be combined, exactly one group must be chosen. With
        // combinations allowed, any count is accepted, and an empty collection selects everything.
        if ((!sidDocument.AllowSettingsGroupCombinations) && (selectedGroups.Count != 1))
        {
          throw new ArgumentException("The SID Document requires one group to be selected");
        }
      }

      // Basic, derived and structure settings come first, then stand-alone arrays (arrays owned by
      // lookup tables are skipped), then lookup tables, then logic managers. Any descriptor that
      // may not be created from default values sets IsPartial instead of being added.
      AddBasicAndDerivedAndStructuresFrom(sidDocument, selectedGroups);
      AddArraysFrom(sidDocument, selectedGroups);
      AddLookupTablesFrom(sidDocument, selectedGroups);
      AddLogicManagersFrom(sidDocument, selectedGroups);

      // Runs after building, so it overwrites only the five header fields it copies and keeps the
      // IsPartial flag and load message set while building.
      AssociateWith(sidDocument);

      // Goes through the Notes setter, which reports the header change to the change tracker.
      Notes = string.Empty;
    }

    public SettingsFile(SettingsFile sourceSettings, ISidDocument sidDocument, string fileName, SettingsFileDifference fileDifferences)
      : this(fileName)
    {
      // Must precede the additions, because AddBasicAndDerivedAndStructuresFrom compares
      // SidSpecification with the document's specification. With the header already copied from
      // the same document, that check compares equal values. An empty specification would instead
      // make the getter try to read the header from fileName.
      AssociateWith(sidDocument);
      // Each category is built from the target document's descriptors with values taken from
      // sourceSettings. Target settings with no source value, and values that fail to convert, are
      // recorded in fileDifferences and set IsPartial. Source settings unknown to the target are
      // recorded too but leave the flag alone.
      CreateSettingsCollection();
      AddBasicAndDerivedAndStructuresFrom(sourceSettings, sidDocument, fileDifferences);
      AddArraysFrom(sourceSettings, sidDocument, fileDifferences);
      AddLookupTablesFrom(sourceSettings, sidDocument, fileDifferences);
      AddLogicManagersFrom(sourceSettings, sidDocument, fileDifferences);
      // Runs last, once IsPartial is final, because UpdateLoadMessage keeps the default partial
      // message only when this file is partial and the source message is empty.
      TransferSourceSettingsProperties(sourceSettings);
    }

    public SettingsFile(SettingsFile sourceSettings, IList<IParameter> partialSettings)
    {
      // Builds a subset holding the very parameter objects in partialSettings. For each computed
      // basic parameter, the base it is computed from in sourceSettings is added as well, when the
      // source has it.
      CreateSettingsCollection();

      foreach (IParameter param in partialSettings)
      {
        // Repeated names in partialSettings are skipped, because Hashtable.Add throws on an
        // existing key. Only listed parameters are registered for change events; the base
        // parameters added alongside them are not.
        if (!_settingParams.Contains(param.Name))
        {
          _changeStatus.ListenForChanges(param);
          _settingParams.Add(param.Name, param);

          IBasicParameter baseParameter = GetBaseParameter(sourceSettings, param);

          // A base that is already present, whether listed itself or added for an earlier
          // parameter, is not added twice.
          if ((baseParameter != null) && (!_settingParams.Contains(baseParameter.Name)))
          {
            _settingParams.Add(baseParameter.Name, baseParameter);
          }
        }
      }

      // These values are read through the getters of sourceSettings, which may first read its
      // header from its own file; this instance itself has no file path.
      SidSpecification = sourceSettings.SidSpecification;
      SidIdentifier = sourceSettings.SidIdentifier;
      ApplicationDescription = sourceSettings.ApplicationDescription;
      StrictSpecificationCompatibility = sourceSettings.StrictSpecificationCompatibility;
      PartialSettingsCreationAllowed = sourceSettings.PartialSettingsCreationAllowed;
      // The count includes the added base parameters. For example, a 10-setting source and three
      // listed parameters, one computed from an unlisted base, give 4 entries; 4 ≠ 10, so the
      // subset is partial. Setting IsPartial to true also installs the default load message.
      IsPartial = sourceSettings.IsPartial || (sourceSettings._settingParams.Count != this._settingParams.Count);
    }

    #endregion

    public void Dispose()
    {
    }

    public string SidSpecification
    {
      get 
      { 
        // An empty value means not yet known. ReadHeader replaces the whole header from the file,
        // or does nothing when FilePath is null, in which case the empty value is returned.
        if (string.IsNullOrEmpty(_header.SidSpecification))
        {
          ReadHeader();
        }

        return _header.SidSpecification; 
      }
      private set { _header.SidSpecification = value; }
    }

    public ApplicationIdentifier SidIdentifier
    {
      get 
      {
        // A default ApplicationIdentifier stands for "not yet read" here, as an empty string does
        // for the text properties.
        if (_header.SidIdentifier.Equals(new ApplicationIdentifier()))
        {
          ReadHeader();
        }

        return _header.SidIdentifier;
      }
      private set { _header.SidIdentifier = value; }
    }

    public string ApplicationDescription
    {
      get 
      {
        if (string.IsNullOrEmpty(_header.ApplicationDescription))
        {
          ReadHeader();
        }

        return _header.ApplicationDescription;
      }
      private set { _header.ApplicationDescription = value; }
    }

    public bool StrictSpecificationCompatibility
    {
      // These two flags have no lazy read, so they return whatever the in-memory header holds
      // until something else has read the header.
      get { return _header.StrictSpecificationCompatibility; }
      private set { _header.StrictSpecificationCompatibility = value; }
    }

    public bool PartialSettingsCreationAllowed
    {
      get { return _header.PartialSettingsCreationAllowed; }
      private set { _header.PartialSettingsCreationAllowed = value; }
    }

    public bool IsPartial
    {
      get { return _header.IsPartial; }
      private set
      {
        _header.IsPartial = value;
 
        // Only the true case writes a message; setting IsPartial back to false leaves any earlier
        // load message in place.
        if (_header.IsPartial)
        {
          LoadMessage = "Please be aware that the settings being loaded are a subset of the application’s settings.";
        }
      }
    }

    public string LoadMessage
    {
      get
      {
        // Null, not empty, triggers the read, so an explicitly assigned empty message is kept.
        if (_header.LoadMessage == null)
        {
          ReadHeader();
        }

        return _header.LoadMessage;
      }
      set
      {
        // Both header setters report to the change tracker, so HasChanged also reflects edits to
        // data held only in the header.
        _header.LoadMessage = value;
        _changeStatus.ItemChanged(this);
      }
    }

    public bool ShowLoadMessageAsWarning
    {
      get
      {
        return _header.ShowLoadMessageAsWarning;
      }
      set
      {
        _header.ShowLoadMessageAsWarning = value;
        _changeStatus.ItemChanged(this);
      }
    }

    #region Implementation of ISidDocumentAssociated

    public ISession Session
    {
      // Not Supported
      get { return null; }
      // Not Supported
      set { }
    }

    public bool IsCompatibleWithSession(ISession session)
    {
      return false;
    }

    public DesignedDeviceApplication DesignedDeviceApplication
    {
      // Not Supported
      get
      {
        return null;
      }
      // Not Supported
      set
      {
      }
    }

    public ISidDocument SidDocument
    {
      get { return null; }
    }

    #endregion

    public int Version
    {
      get
      {
        // Returns the format version stored in the file. ReadHeader overwrites both _header and
        // _version, so the previous header is put back when it already had a specification, which
        // keeps in-memory header values; when it was empty, the freshly read header stays. With no
        // file path nothing is read and the last known version, initially
        // CurrentFileFormatVersion, is returned.
        var header = _header;

        ReadHeader();

        if (!string.IsNullOrEmpty(header.SidSpecification))
        {
          _header = header;
        }

        return _version;
      }
    }

    public int Count
    {
      get
      {
        // Forces the lazy settings load, so asking for the count on a file-backed instance may
        // open and deserialize the file; afterwards Read returns at once.
        Read();

        return _settingParams.Count;
      }
    }

    public string FilePath
    {
      get { return _filePath; }
      set { _filePath = value; }
    }

    public string Notes
    {
      get 
      {
        // Like LoadMessage, only null triggers the header read.
        if (_header.Notes == null)
        {
          ReadHeader();
        }

        return _header.Notes; 
      }
      set
      {
        _header.Notes = value;

        _changeStatus.ItemChanged(this);
      }
    }

    public ISidDocument Sid
    {
      // (Property) Not Supported 
      get { return null; }
    }

    public bool HasChanged
    {
      // Reflects the change tracker, which both Save and ClearChanged reset.
      get { return _changeStatus.HasChanges; }
    }

    public ParameterWriteScheduler ParameterWriteScheduler
    {
      get { return _parameterWriteScheduler; }
    }

    public void ClearChanged()
    {
      _changeStatus.Reset();
    }

    public event ChangeStatusEventHandler Changed
    {
      add { _changeStatus.StatusChanged += value; }
      remove { _changeStatus.StatusChanged -= value; }
    }

    public static bool IsSupportedVersion(int formatVersion)
    {
      // Accepts only versions listed in _supportedVersions, 6 through 22; for example 5 gives
      // false and 22 gives true.
      return Array.IndexOf(_supportedVersions, formatVersion) > -1;
    }

    #region support utils
    //*****************************************************************

    private void CreateSettingsCollection()
    {
      // An existing table, built or deserialized, is kept, so builders can call this freely. Once
      // the table exists, later Read calls return without touching the file.
      if (this._settingParams == null)
      {
        this._settingParams = new Hashtable();
      }
    }
    #endregion support utils

    #region Setting Builder
    //*****************************************************************

    /// <summary>
    ///   Adds a setting with initial value
    /// </summary>
    /// <param name="descriptor">Parameter descriptor for this setting</param>
    /// <param name="sidDocument">
    /// If adding a derived parameter (whether because this setting is derived or it
    /// is derived from this setting), it is the source of the descriptor of the
    /// base parameter.
    /// </param>
    /// <returns>(Method result) the created or existing setting</returns>
    public IParameter AddSetting(ParameterDescriptor descriptor, ISidDocument sidDocument)
    {
      // Uses the descriptor's InitialValue; a setting already stored under the name is returned
      // unchanged.
      return (AddSetting(descriptor, descriptor.InitialValue, sidDocument)); 
    }

    //*****************************************************************
    public IParameter AddDerivedSettingWithExistingBaseParameter(ParameterDescriptor derivedDescriptor)
    {
      // Unlike AddDerivedSetting, this never creates a base parameter. A bit field is attached to
      // whatever is already stored under BitFieldBaseParameterName, and a computed setting is
      // built with a null value.
      CreateSettingsCollection();

      IParameter param = (IParameter) _settingParams[derivedDescriptor.Name];

      if (param == null)
      {
        if (derivedDescriptor.IsBitField)
        {
          // The stored base goes straight into a cast, so it must be a numeric parameter or the
          // cast throws.
          param = ParameterBuilder.CreateBitFieldParameter(derivedDescriptor, (INumericParameter) _settingParams[derivedDescriptor.BitFieldBaseParameterName]);
        }
        else if (derivedDescriptor.IsComputed) 
        {
          param = ParameterBuilder.CreateSettingParameter(derivedDescriptor, this, null);
        }
        else
        {
          param = ParameterBuilder.CreateStructureFieldParameter(derivedDescriptor, this);
        }

        AddSetting(derivedDescriptor, param);
      }

      return param;
    }

    /// <summary>
    ///   Adds a setting with the specified initial value.
    /// </summary>
    /// <param name="descriptor">Parameter descriptor for this setting</param>
    /// <param name="value">initial value</param>
    /// <returns>parameter created or exists</returns>
    public IParameter AddSetting(ParameterDescriptor descriptor, TextValue value, ISidDocument sidDocument)
    {
      // Non-derived descriptors build or reuse a plain setting. Derived ones go through
      // AddDerivedSetting, which handles the computed, bit-field and structure-field cases.
      if (!descriptor.IsDerived)
      {
        return (BuildSetting(descriptor, value));
      }
      return (AddDerivedSetting(descriptor, value, sidDocument));
    }

    private IParameter AddDerivedSetting(ParameterDescriptor derivedDescriptor, TextValue value, ISidDocument sidDocument)
    {
      CreateSettingsCollection();

      if (derivedDescriptor.IsComputed)
      {
        return (AddComputedSetting(derivedDescriptor, value, sidDocument));
      }

      // get base setting and create setting if needed (perhaps it
      // was omitted due to group restrictions).

      var baseParam = (IParameter)(_settingParams[GetBaseParameterName(derivedDescriptor)]);

      // The base is required before the existing-derived check, so a missing base throws even when
      // the derived setting is already stored. Computed settings were routed away above and may
      // create their base instead.
      if (baseParam == null)
      {
        throw new Exception(string.Format("Cannot add setting: Base parameter for parameter {0} not found in settings file.", derivedDescriptor.Name));
      }

      // Create the derived setting

      IParameter param = (IParameter) _settingParams[derivedDescriptor.Name];

      if (param != null)
      {
        return (param);
      }

      // A bit field wraps the numeric base parameter directly; any other non-computed derived
      // setting is built as a structure field tied to this file.
      if (derivedDescriptor.IsBitField)
      {
        param = ParameterBuilder.CreateBitFieldParameter(derivedDescriptor, (INumericParameter) baseParam);
      }
      else
      {
        param = ParameterBuilder.CreateStructureFieldParameter(derivedDescriptor, this);
      }

      // Add to Settings

      AddSetting(derivedDescriptor, param);

      return (param);
    }

    private IParameter AddComputedSetting(ParameterDescriptor derivedDescriptor, TextValue value, ISidDocument sidDocument)
    {
      CreateSettingsCollection();
      // When the base already exists, only the derived setting is built, and value is used for it
      // directly.
      if (_settingParams[GetBaseParameterName(derivedDescriptor)] != null)
      {
        return BuildSetting(derivedDescriptor, value);
      }

      // Without a base, its descriptor is sought in the SID document. A null document yields no
      // descriptor, so a trace line is written and null is returned.
      var baseDescriptor = GetBaseParameterDescriptor(derivedDescriptor, sidDocument != null ? sidDocument.ParameterDescriptors.Values.Cast<ParameterDescriptor>() : null);

      if (baseDescriptor == null)
      {
        Trace.WriteLine(string.Format("Base parameter for parameter {0} not found in parameter document.", derivedDescriptor.Name));
        return null;
      }

      // A numeric value is given for the computed setting, so InverseEvaluate turns it back into a
      // base value, using the invariant culture and the base's data type; non-numeric text passes
      // through unchanged. The base is built first, so the derived setting built next finds it in
      // the table.
      TextValue computedValue = value.IsNumeric ? derivedDescriptor.ExpressionDescriptor.InverseEvaluate(value, CultureInfo.InvariantCulture, baseDescriptor.DataTypeDescriptor) : value;
      if (BuildSetting(baseDescriptor, computedValue) == null)
      {
        return null;
      }

      return BuildSetting(derivedDescriptor, value);
    }

    //*****************************************************************

    private IParameter BuildSetting(ParameterDescriptor descriptor, TextValue value)
    {
      CreateSettingsCollection();

      // An existing parameter under the name is returned and value is ignored, so building never
      // overwrites a stored value.
      IParameter param = (IParameter) _settingParams[descriptor.Name];

      if (param == null)
      {
        param = ParameterBuilder.CreateSettingParameter(descriptor, this, value);
        AddSetting(descriptor, param);
      }

      return (param);
    }

    //*****************************************************************

    private void AddSetting(IParameterDescriptor descriptor, IParameter param)
    {
      // A null parameter from a builder is skipped. Callers check for an existing name first
      // because Hashtable.Add throws on a duplicate key.
      if (param != null)
      {
        _changeStatus.ListenForChanges(param);
        this._settingParams.Add(descriptor.Name, param);
      }
    }

    //*****************************************************************

    /// <summary>
    ///   Adds a parameterless setting - one with no title, value or range.
    /// </summary>
    /// <param name="paramName"></param>
    /// <returns></returns>
    public IParameter AddSetting(LookupTableDescriptor descriptor)
    {
      CreateSettingsCollection();

      // Returns an existing table without rebuilding it; the direct cast throws if another kind of
      // parameter holds the name.
      LookupTableParameter param = (LookupTableParameter)(_settingParams[descriptor.Name]);

      if (param == null)
      {
        param = ParameterBuilder.CreateLookupTableParameter(descriptor, this);
        _changeStatus.ListenForChanges(param);
        _settingParams.Add(param.Name, param);
      }

      return (param);
    }

    /// <summary>
    ///   Adds a parameterless setting - one with no title, value or range.
    /// </summary>
    /// <param name="paramName"></param>
    /// <param name="outputValue"></param>
    /// <param name="indexValues"></param>
    /// <returns></returns>
    public IParameter AddSetting(LookupTableDescriptor descriptor, TextValue outputValue, IList<TextValue> indexValues)
    {
      CreateSettingsCollection();

      // Same reuse rule: outputValue and indexValues are applied only when the table is created
      // here.
      LookupTableParameter param = (LookupTableParameter)(_settingParams[descriptor.Name]);

      if (param == null)
      {
        param = ParameterBuilder.CreateLookupTableParameter(descriptor, this, outputValue, indexValues);
        _changeStatus.ListenForChanges(param);
        _settingParams.Add(param.Name, param);
      }

      return (param);
    }

    /// <summary>
    ///   Adds a setting for the logic manager - one controlling a selector switch.
    /// </summary>
    /// <param name="paramName"></param>
    /// <returns></returns>
    public ILogicManagerParameter AddSetting(LogicManagerDescriptor descriptor)
    {
      CreateSettingsCollection(); 

      ILogicManagerParameter param = (ILogicManagerParameter)(_settingParams[descriptor.Name]);

      if (param == null)
      {
        // The logic manager is given this file's shared write scheduler.
        param = new LogicManagerParameter(new LogicManagerParameterValueCache(descriptor), descriptor, this._parameterWriteScheduler);
        _changeStatus.ListenForChanges(param);
        _settingParams.Add(descriptor.Name, param);
      }

      return (param);
    }

    /// <summary>
    ///   Builds a Structure parameter with its fields (with default values).
    /// </summary>
    /// <param name="descriptor">The structure parameter descriptor</param>
    /// <returns>the structure parameter</returns>
    public IParameter AddSetting(StructureDescriptor descriptor)
    {
      CreateSettingsCollection();

      // The value cache is built from the descriptor alone, and the structure's fields are not
      // added as separate entries here, unlike in AddStructures.
      StructureParameter param = (StructureParameter)(_settingParams[descriptor.Name]);

      if (param == null)
      {
        param = new StructureParameter(new StructureParameterValueCache(descriptor), descriptor, _parameterWriteScheduler);
        _changeStatus.ListenForChanges(param);
        _settingParams.Add(descriptor.Name, param);
      }

      return (param);
    }

    //*****************************************************************

    /// <summary>
    ///   Builds a Structure parameter with its values.
    /// </summary>
    /// <param name="descriptor">The structure parameter descriptor</param>
    /// <returns>the structure parameter</returns>
    public IParameter AddSetting(StructureDescriptor descriptor, TextValue value)
    {
      CreateSettingsCollection();

      StructureParameter param = (StructureParameter)(_settingParams[descriptor.Name]);

      if (param == null)
      {
        // Same as the descriptor-only overload, except that the cache is seeded with value.
        param = new StructureParameter(new StructureParameterValueCache(descriptor, value), descriptor, _parameterWriteScheduler);
        _changeStatus.ListenForChanges(param);
        _settingParams.Add(descriptor.Name, param);
      }

      return (param);
    }

    //*****************************************************************

    public void RemoveSetting(ParameterName name)
    {
      // Removing a name that is absent leaves the Hashtable unchanged.
      _settingParams.Remove(name);
    }

    //*****************************************************************

    #endregion

    #region Data Access

    //*****************************************************************

    public bool IsAssociatedWithDevice(DeviceName deviceName)
    {
      //We always say true, because we know that the associated device is the device read in, so any questions about whether it matches that device are correct
      return true;
    }

    //*****************************************************************

    /// <summary>
    ///   Searches the given basic parameter for a match yielding the matching values or an empty array.
    /// </summary>
    /// <param name="searchExpression"></param>
    /// <param name="options"></param>
    /// <param name="parameterName"></param>
    /// <returns></returns>
    public string[] SearchValue(string searchExpression, RegexOptions options, ParameterName parameterName)
    {
      // An unknown name gives an empty array, never null.
      IParameter param = GetIParameter(parameterName);

      if (param == null)
      {
        return (new string[0]);
      }

      return (param.GetMatchingValues(searchExpression, options));
    }

    /// <summary>
    ///   Returns the value identified by the given parameter path.
    /// </summary>
    /// <param name="paramName"></param>
    /// <returns></returns>
    public IBasicParameter Parameter(ParameterName paramName)
    {
      // Returns null both for unknown names and for entries that are not basic parameters, such as
      // tables or structures.
      return (_settingParams[paramName] as IBasicParameter);
    }

    public IBasicParameter Parameter(ParameterDescriptor paramDesc)
    {
      // Creates the setting from the descriptor's initial value when absent, with no SID document,
      // so a computed setting whose base is missing cannot be built here.
      IParameter param = AddSetting(paramDesc, (ISidDocument)null);
      return (Parameter(param.Name));
    }

    /// <summary>
    ///   Returns the value identified by the given parameter path on the given
    ///   function or null if function does not exist or does not contain the parameter.
    /// </summary>
    /// <param name="paramName"></param>
    /// <returns></returns>
    public IBasicParameter FunctionParameter(IFunctionDescriptor functionDescriptor, ParameterName paramName)
    {
      return (null);
    }

    /// <summary>
    ///   Returns the value identified by the given parameter path on the given
    ///   function or null if function does not exist or does not contain the parameter.
    /// </summary>
    /// <param name="paramName"></param>
    /// <returns></returns>
    public IBasicParameter FunctionParameter(ParameterName functionName, ParameterName paramName)
    {
      return (null);
    }

    /// <summary>
    ///   Returns the IParameter for the given parameter name
    /// </summary>
    /// <param name="paramName"></param>
    /// <returns></returns>
    public IParameter GetIParameter(ParameterName paramName)
    {
      return (_settingParams[paramName] as IParameter);
    }

    public IFunctionDescriptor FunctionDescriptor(ParameterName functionName)
    {
      return (null);
    }

    public LookupTableParameter GetTableParameter(ParameterName tableName)
    {
      object param = _settingParams[tableName];

      // The exact type test, rather than is, also rejects subclasses of LookupTableParameter.
      if ((param == null) || (param.GetType() != typeof(LookupTableParameter)))
      {
        return (null);
      }
      return ((LookupTableParameter) param);
    }

    public IEventStatusParameter GetEventStatusParameter(ParameterName name)
    {
      return (null);
    }

    public ILogicManagerParameter GetLogicManagerParameter(ParameterName name)
    {
      return (_settingParams[name] as ILogicManagerParameter);
    }

    public StructureParameter GetStructureParameter(ParameterName name)
    {
      return (_settingParams[name] as StructureParameter);
    }

    public BitFieldParameter GetBitFieldParameter(ParameterDescriptor bitDescriptor, ParameterDescriptor bitVectorDescriptor)
    {
      return (null);
    }

    public IDeviceSettings GetSettingsForRead()
    {
      throw new Exception("The method or operation is not implemented.");
    }

    public IDeviceSettings GetSettingsForWrite()
    {
      throw new Exception("The method or operation is not implemented.");
    }

    public IArrayParameter GetArrayParameter(ParameterName arrayName)
    {
      // Looks first for a stand-alone array under the name, then among arrays owned by lookup
      // tables. With several tables, the first match in Hashtable enumeration order wins.
      IParameter param = GetIParameter(arrayName);

      if ((param != null) && (param is IArrayParameter))
      {
        return ((IArrayParameter)param);
      }

      foreach (object cachedParam in _settingParams.Values)
      {
        LookupTableParameter table = cachedParam as LookupTableParameter;

        if (table != null)
        {
          IArrayParameter arrayParam = table.Value.GetArray(arrayName);
          if (arrayParam != null)
          {
            return (arrayParam);
          }
        }
      }

      return (null);
    }

    public ICollection<string> GetParameterNames()
    {
      // Names come back in Hashtable order, which is unspecified; SortedSettings gives a sorted
      // order.
      ParameterName[] paramNames = new ParameterName[_settingParams.Count];
      _settingParams.Keys.CopyTo(paramNames, 0);

      return paramNames.Select(name => name.DisplayName).ToArray();
    }

    public ParameterWriter GetParameterWriter(IParameterDocument targetParameterDocument, Action writeFinished, Action<string> writeFailed)
    {
      // Takes a snapshot of the current parameters, so settings added after this call are not
      // written by this writer.
      var values = new List<IParameter>();

      foreach (IParameter value in _settingParams.Values)
      {
        values.Add(value);
      }

      return new ParameterWriter(values, targetParameterDocument, writeFinished, writeFailed);
    }

    public ParameterName PutInContext(ParameterName paramName)
    {
      return paramName;
    }
    #endregion Data Access

    #region Compatability
    private void CopyArrayValuesFrom(IArrayParameter source, IArrayParameter destination)
    {
      // Copies all source elements from index 0 in a single write with null callbacks.
      destination.WriteValues(0, source.TextValue.Elements, null, null); // copy in one write operation
    }

    public bool IsCompatibleWith(SettingsFile otherFile)
    {
      // Checks one direction only: this file is compatible when every non-structure, non-base
      // setting it holds also exists in otherFile. For example, with A and B here, another file
      // holding A, B and C passes, but one holding only A fails.
      return GetSettingsMissingFrom(otherFile).Count() == 0;
    }

    public IEnumerable<ParameterName> GetParameterValueDifferences(SettingsFile otherSettingsFile)
    {
      // Structures and base parameters are left out, so value differences show up on their fields
      // and derived settings, and settings absent from the other file are not listed.
      // IsBaseParameter scans all settings for each candidate, so the cost grows with the square
      // of the count.
      return _settingParams.Values.Cast<IParameter>().Where(param => (!(param is StructureParameter)) && (!IsBaseParameter(param))).Where(param =>
      {
        var sourceParam = otherSettingsFile.GetIParameter(param.Name);
        return (sourceParam != null) && (!param.HasSameValueAs(sourceParam));
      }).Select(param => param.Name);
    }

    public IEnumerable<ParameterName> GetSettingsMissingFrom(SettingsFile otherSettingsFile)
    {
      // Same filter as GetParameterValueDifferences, but keeps the names the other file does not
      // hold at all.
      return _settingParams.Values.Cast<IParameter>().Where(param => (!(param is StructureParameter)) && (!IsBaseParameter(param))).Where(param => otherSettingsFile.GetIParameter(param.Name) == null).Select(param => param.Name);
    }
    #endregion

    #region Export

    public void ExportHeader(IExportFormatter formatter, string additionalText)
    {
      // The header is rendered under the file name without its directory.
      _header.RenderHeader(Path.GetFileName(FilePath), formatter, additionalText);
    }

    /// <summary>
    /// Exports all of the settings as name/value pairs. It makes no attempt to locate (or find about)
    /// following settings required to apply a setting, only true settings are exported.
    /// </summary>
    public void Export(IExportFormatter formatter, string numberFormat)
    {
      // Hidden settings are dropped and the rest are ordered by SortedList's comparison of the
      // ParameterName keys. The header text counts only exported settings; for example, 12 visible
      // out of 15 gives "12 Total Settings". Values are formatted in the current culture, and the
      // formatter is closed at the end.
      SortedList sortedList = new SortedList(_settingParams.Count);

      foreach (DictionaryEntry item in _settingParams)
      {
        if (!((IParameter)item.Value).IsHidden)
        {
          sortedList.Add(item.Key, item.Value);
        }
      }

      ExportHeader(formatter, sortedList.Count + " Total Settings");

      foreach (IParameter param in sortedList.Values)
      {
        param.Export(formatter, numberFormat, CultureInfo.CurrentCulture);
      }

      formatter.Close();
    }
    #endregion

    #region device specific

    /// <summary>
    ///   Returns whether IO Lock is supported
    /// </summary>
    public bool SupportsLockIO
    {
      get { return (false); }
    }

    /// <summary>
    ///   Returns whether saving values is supported
    /// </summary>
    public bool SupportsSaveValues
    {
      get { return (false); }
    }

    /// <summary>
    ///   Returns whether IO Lock is enabled
    /// </summary>
    public bool IsIOLocked
    {
      get { return (true); }
    }

    /// <summary>
    ///   (No Applicable on File)
    ///   If IO Lock was supported and IO lock was not already on, enable IO lock and
    ///   reading/writing of values.
    /// </summary>
    /// <param name="lockIOCompleted">This action is executed if lock IO completes successfully.</param>
    /// <param name="lockIOFailed">This action is executed if lock IO fails. Passed the reason the lock IO failed.</param>
    /// <param name="promptToEnableLockIO">Called if user should be prompted to enable lock Io. Close the prompt with a call to lockIOEnablePermitted or lockIOEnableCancelled.</param>
    /// <param name="lockIODisabled">This action is executed if lock IO fails because it is not allowed. Passed the reason.</param>
    public void LockIO(Action lockIOCompleted, Action<string> lockIOFailed, Action<string, string, Action> promptToEnableLockIO, Action<string> lockIODisabled)
    {
      throw new NotSupportedException();
    }

    /// <summary>
    /// (Not Applicable to File)    
    /// </summary>
    public void SaveValues(Action saveFinished, Action<string> saveFailed, Action<string, string, Action> promptToEnableSaveValues, Action<string> saveValuesDisabled, ISynchronizeInvoke synchronizeObject)
    {
      throw new NotSupportedException();
    }

    /// <summary>
    ///   Indirectly invoked via Save Setting... - this saves
    ///   all of the parameter settings internally propagated through
    ///   parameter changes.
    /// </summary>
    public void Save(Action saveFinished, Action<string> saveFailed, ISynchronizeInvoke synchronizeObject)
    {
      try
      {
        // Three nested handlers cover the failure cases. The outer one reports a failure to open
        // the file. The middle one closes and deletes the file when the FormattedStream cannot be
        // created. The inner one truncates, closes and deletes the file when serialization fails.
        // Each passes the exception message to saveFailed.
        var file = new FileStream(_filePath, FileMode.Create, FileAccess.Write, FileShare.None);
        FormattedStream stream = null;
        try
        {
          // The stream is stamped as a settings file of CurrentFileFormatVersion, which
          // CreateStream checks on load.
          stream = new FormattedStream(file,
                                       FormattedStream.FormatTypes.SettingsFile,
                                       CurrentFileFormatVersion);
          try
          {
            IFormatter binaryFormatter = new BinaryFormatter();

            // The header must be written before the table, because CreateStream deserializes the
            // header alone and leaves the stream positioned at the table, which Read then
            // deserializes.
            binaryFormatter.Serialize(stream, _header);
            binaryFormatter.Serialize(stream, _settingParams);

            stream.Close();

            // Changes are cleared only after a complete write, so a failed save leaves HasChanged
            // as it was.
            _changeStatus.Reset();

            if (saveFinished != null)
            {
              saveFinished();
            }
          }
          catch (Exception ex)
          {
            // clean up stream component and delete file if serialization fails.
            stream.SetLength(0);
            stream.Close();
            File.Delete(_filePath);
            
            IndicateSaveFailure(ex, saveFailed);
          }
        }
        catch (Exception ex)
        {
          // clean up file component and delete file if cstream initialization fails.
          file.Close();
          File.Delete(_filePath);

          IndicateSaveFailure(ex, saveFailed);
        }
      }
      catch (Exception ex)
      {
        IndicateSaveFailure(ex, saveFailed);
      }
    }

    private static void IndicateSaveFailure(Exception e, Action<string> saveFailed)
    {
      // With no callback, the failure is not reported anywhere.
      if (saveFailed != null)
      {
        saveFailed(e.Message);
      }
    }

    /// <summary>
    ///   Cancel a save in progress.
    /// </summary>
    public void CancelSave()
    {
    }

    #endregion

    #region helper methods

    public void AssociateWith(ISidDocument sidDocument)
    {
      // Copies five header fields from the document; IsPartial, the load message and the notes are
      // left as they are.
      SidSpecification = sidDocument.Specification;
      SidIdentifier = sidDocument.Identifier;
      ApplicationDescription = sidDocument.ApplicationDescription;
      StrictSpecificationCompatibility = sidDocument.StrictSpecificationCompatibility;
      PartialSettingsCreationAllowed = sidDocument.AllowPartialSettingsCreation;
    }

    public bool IsCompatibleWith(ISidDocument sidDocument)
    {
      // Compatibility is judged by the specification text alone, and the getter may first read the
      // header from the file.
      return SidSpecification.Equals(sidDocument.Specification);
    }

    #endregion

    #region file agent
    //*****************************************************************

    /// <summary>
    ///   Reads the information in the header so that it can be
    ///   queried without de-serializing the file.
    /// </summary>
    public void ReadHeader()
    {
      Stream stream = null;
      
      try
      {
        // Opening the stream deserializes the header into _header and updates _version as a side
        // effect, so closing it at once is all that is needed. With a null FilePath nothing is
        // opened and the header is unchanged.
        stream = CreateStream();
      }
      finally
      {
        if (stream != null)
        {
          stream.Close();
        }
      }
    }

    private Stream CreateStream()
    {
      if (_filePath == null)
      {
        return (null);
      }

      FormattedStream formattedStream = null;

      // The file is opened for reading with no sharing, and the returned stream is owned by the
      // caller, who must close it.
      var fileStream = new FileStream(_filePath, FileMode.Open, FileAccess.Read, FileShare.None);

      try
      {
        formattedStream = new FormattedStream(fileStream);

        try
        {
          // Type and version are checked before any deserialization, and each failure throws a
          // FormatException.
          if (formattedStream.FormatType != FormattedStream.FormatTypes.SettingsFile)
          {
            throw new FormatException("Unsupported file type.");
          }

          // _version set here later drives the serialization context and the pre-version-15
          // conversion in Read.
          _version = formattedStream.Version;

          if (!IsSupportedVersion(_version))
          {
            throw new FormatException("Unsupported file version: " + _version + ".");
          }

          DocumentSerializationContext context = new DocumentSerializationContext(_version);
          IFormatter binaryFormatter = CreateFormatter(context);

          // The same legacy binder is set on the settings formatter in Read, so type mapping for
          // older files applies to both graphs.
          binaryFormatter.Binder = new LegacySerializationBinder();

          _header = (SettingsHeader)(binaryFormatter.Deserialize(formattedStream));
        }
        catch (Exception ex)
        {
          // On failure both streams are closed, a trace line names the file and the exception is
          // rethrown.
          formattedStream.Close();
          Trace.WriteLine(string.Format("Error reading settings file {0}: {1}", _filePath, ex.Message), "SettingsFile");
          throw;
        }
      }
      catch
      {
        fileStream.Close();
        throw;
      }

      // Returned positioned just after the header.
      return (formattedStream);
    }

    /// <summary>
    ///   Reads the file settings.
    /// </summary>
    public void Read()
    {
      Read(null);
    }

    /// <summary>
    ///   Reads the file settings.
    /// </summary>
    public void Read(ISidDocument sidDoc)
    {
      // Loads at most once: a non-null table, built by a constructor or read earlier, makes this
      // return, so a sidDoc passed on a later call has no effect.
      if (_settingParams != null)
      {
        return;
      }

      Stream stream = null;

      try
      {
        stream = CreateStream();

        var serializationContext = new DocumentSerializationContext(_version);
        // The SID document and this file are placed in the serialization context under the keys
        // "ISidDocument" and "IParameterDocument" before deserializing.
        serializationContext.StoreTemporary(sidDoc, null, "ISidDocument");
        serializationContext.StoreTemporary(this, null, "IParameterDocument");

        IFormatter binaryFormatter = CreateFormatter(serializationContext);

        binaryFormatter.Binder = new LegacySerializationBinder();
        _settingParams = (Hashtable)(binaryFormatter.Deserialize(stream));

        // Conversion runs before the value pass, which casts every entry to IParameter. Both run
        // before the finished signal and before listeners are attached, so writes made while
        // loading are not seen by the change tracker.
        ConvertPreVersion15Settings();
        FixInvalidValues();

        serializationContext.SignalDeserializationFinished();

        ListenForStatusChanges();
      }
      finally
      {
        if (stream != null)
        {
          stream.Close();
        }
      }
    }

    private void ListenForStatusChanges()
    {
      foreach (IParameter param in _settingParams.Values)
      {
        // A lookup table is tracked only when its output array spans several parameters; every
        // other parameter is tracked.
        if (!(param is LookupTableParameter) || ((LookupTableParameter) param).OutputArray.IsMultiParameterArray)
        {
          _changeStatus.ListenForChanges(param);
        }
      }
    }

    //*****************************************************************

    /// <summary>
    ///   Converts parameters serialized using the old serialization method (pre version 15) into new parameters that
    ///   implement the IParameter interface.
    /// </summary>
    private void ConvertPreVersion15Settings()
    {
      // Files of version 15 or later are left as deserialized.
      if (_version >= 15)
      {
        return;
      }

      // Keys are copied first because entries are replaced inside the loop, and assigning through
      // a Hashtable indexer during enumeration invalidates the enumerator.
      ParameterName[] names = new ParameterName[_settingParams.Count];
      _settingParams.Keys.CopyTo(names, 0);

      foreach (ParameterName name in names)
      {
        ParameterClassConverter basicParameter = _settingParams[name] as ParameterClassConverter;
        
        // Converters for basic parameters and logic managers are replaced by the parameters they
        // wrap. Lookup tables stay in place, and only their array list is rebuilt from the wrapped
        // array parameters.
        if (basicParameter != null)
        {
          _settingParams[name] = basicParameter.Parameter;
        }
        else
        {
          LookupTableParameter lookupTable = _settingParams[name] as LookupTableParameter;
          
          if (lookupTable != null)
          {
            LookupTableValue value = lookupTable.Value;

            IArrayParameter[] arrayParameters = new IArrayParameter[value.Arrays.Length];
            for (int i = 0; i < arrayParameters.Length; i++)
            {
              arrayParameters[i] = ((IArrayParameterClassConverter)(value.Arrays[i])).Parameter;
            }
            lookupTable.Value = new LookupTableValue(arrayParameters);
          }
          else
          {
            LogicManagerParameterClassConverter manager = _settingParams[name] as LogicManagerParameterClassConverter;
            
            if (manager != null)
            {
              _settingParams[name] = manager.Parameter;
            }
          }
        }
      }
    }

    //*****************************************************************

    /// <summary>
    ///   Removing the invalid parameter values
    /// </summary>
    private void FixInvalidValues()
    {
      List<ParameterName> settingsToRemove = new List<ParameterName>(); //Don't remove from the array while enumerating it

      foreach (IParameter param in _settingParams.Values)
      {
        LookupTableParameter lookupTableParam = param as LookupTableParameter;

        // A table is marked for removal as soon as one of its arrays has no value, and the break
        // keeps its name from being listed twice.
        if (lookupTableParam != null)
        {
          foreach (IArrayParameter array in lookupTableParam.Value.Arrays)
          {
            if (!array.IsValued)
            {
              settingsToRemove.Add(param.Name);
              break;
            }
          }
        }

        BasicParameter basicParameter = param as BasicParameter;
        
        if (basicParameter != null)
        {
          //Fix corrupted boolean values created before version 5
          if (basicParameter.Descriptor.DataTypeDescriptor is BooleanDescriptor)
          {
            // Each boolean setting is rewritten by re-parsing its own text through its
            // descriptor's CreateValue, with null callbacks.
            basicParameter.WriteValue(basicParameter.Descriptor.DataTypeDescriptor.CreateValue(basicParameter.TextValue.AsString()), null, null);
          }
        }
      }

      foreach (ParameterName name in settingsToRemove)
      {
        RemoveSetting(name);
      }
    }
    #endregion

    #region private utility methods
    private IFormatter CreateFormatter(object additionalContext)
    {
      // The streaming context marks the source as a file and carries the context object, which
      // Read also fills with the SID document and this file.
      return new BinaryFormatter(null, new StreamingContext(StreamingContextStates.File, additionalContext));
    }
    #endregion private utility methods

    #region IEnumerable Members
    //*****************************************************************

    public IEnumerator GetEnumerator()
    {
      // Enumerates parameter values, not keys, in Hashtable order; IsBaseParameter and
      // GetExtraSourceSettings iterate files through this.
      return (_settingParams.Values.GetEnumerator());
    }

    public IEnumerable<IParameter> SortedSettings
    {
      // Sorted by display name with a culture-aware string-sort comparison, recomputed on each
      // enumeration.
      get { return _settingParams.Values.Cast<IParameter>().OrderBy(parameter => parameter.Name.DisplayName, new StringSortComparer()); }
    }

    //*****************************************************************

    #endregion

    #region Implementation of ISettingsFile

    public string LockIOConfirmationMessage
    {
      //This class does not support LockIO, so cannot present this information
      get { throw new NotSupportedException(); }
    }

    /// <summary>
    /// Complete brings settings that were not brought from the source in line with the compatible minimum
    /// requirements.
    /// </summary>
    /// <param name="settings">The settings to complete.</param>
    /// <param name="targetContainsDefaultValues">Whether the device for this settings file contains default values (is not programmed).</param>
    /// <param name="sidDocument">The sid document these settings are programmed for (must be the correct sid document). Needed for structures.</param>
    /// <returns>returns whether the settings were completed</returns>
    public bool MakeComplete(IEnumerable<IParameterDescriptor> settings, bool targetContainsDefaultValues, ISidDocument sidDocument)
    {
      //This file type also supports complete settings creation, so ignore that it was forced
      if ((PartialSettingsCreationAllowed) || (!targetContainsDefaultValues))
      {
        // Nothing is added when the file allows partial settings creation or when the target
        // already holds programmed values. Only an unprogrammed target of a file that disallows
        // partial settings gets its missing settings filled with initial values.
        return false;
      }

      AddSettingsWithInitialValues(settings, sidDocument);

      return true;
    }

    public void AddSettingsWithInitialValues(IEnumerable<IParameterDescriptor> settings, ISidDocument sidDocument)
    {
      // Uses the same category order as construction from a SID document; with no difference
      // report, gaps only set IsPartial.
      AddBasicParametersWithInitialValues(settings, sidDocument);
      AddArrayParametersWithInitialValues(settings, sidDocument);
      AddLookupTableParametersWithInitialValues(settings);
      AddLogicManagerParametersWithInitialValues(settings);
    }

    public void UpdatePartialFlag(bool isPartial, string loadMessage, bool showLoadMessageAsWarning)
    {
      // Setting IsPartial to true installs the default subset message; UpdateLoadMessage then
      // keeps it when loadMessage is empty and otherwise replaces it. For example, (true, "")
      // keeps the default text, while (false, "") clears the message.
      IsPartial = isPartial;
      UpdateLoadMessage(loadMessage, showLoadMessageAsWarning);
    }

    public IParameterDescriptor Descriptor(ToolParameterName toolParameterName)
    {
      // A null or unknown name gives null. A known name is matched against the parameter kinds in
      // the order below, and any other kind also gives null.
      if (toolParameterName == null)
      {
        return null;
      }

      if (_settingParams.Contains(toolParameterName.ParameterName))
      {
        var param = _settingParams[toolParameterName.ParameterName];

        if (param is IBasicOrArrayParameter)
        {
          return ((IBasicOrArrayParameter) param).Descriptor;
        }

        if (param is LookupTableParameter)
        {
          return ((LookupTableParameter) param).Descriptor;
        }

        if (param is LogicManagerParameter)
        {
          return ((LogicManagerParameter) param).Descriptor;
        }

        if (param is StructureParameter)
        {
          return ((StructureParameter) param).Descriptor;
        }
      }

      return null;
    }

    public ParameterDescriptor ParameterDescriptor(ToolParameterName toolParameterName)
    {
      // Unlike Descriptor, these typed lookups cast directly, so a name holding a different kind
      // of parameter throws instead of returning null.
      return ((toolParameterName == null) || (!_settingParams.Contains(toolParameterName.ParameterName)))
        ? null : ((IBasicOrArrayParameter)_settingParams[toolParameterName.ParameterName]).Descriptor;
    }

    public LookupTableDescriptor LookupTableDescriptor(ToolParameterName toolParameterName)
    {
      return ((toolParameterName == null) || (!_settingParams.Contains(toolParameterName.ParameterName)))
        ? null : ((LookupTableParameter)_settingParams[toolParameterName.ParameterName]).Descriptor;
    }

    public ParameterDescriptor ArrayDescriptor(ToolParameterName toolParameterName)
    {
      return ((toolParameterName == null) || (!_settingParams.Contains(toolParameterName.ParameterName)))
        ? null : ((IBasicOrArrayParameter)_settingParams[toolParameterName.ParameterName]).Descriptor;
    }

    public EventStatusDescriptor EventStatusDescriptor(ToolParameterName toolParameterName)
    {
      return null;
    }

    public IFunctionDescriptor FunctionDescriptor(ToolParameterName toolParameterName)
    {
      return null;
    }

    public LogicManagerDescriptor LogicManagerDescriptor(ToolParameterName toolParameterName)
    {
      return ((toolParameterName == null) || (!_settingParams.Contains(toolParameterName.ParameterName)))
        ? null : ((LogicManagerParameter)_settingParams[toolParameterName.ParameterName]).Descriptor;
    }

    public StructureParameterDescriptor StructureParameterDescriptor(ToolParameterName toolParameterName)
    {
      return ((toolParameterName == null) || (!_settingParams.Contains(toolParameterName.ParameterName)))
        ? null : ((StructureParameter)_settingParams[toolParameterName.ParameterName]).Descriptor;
    }
    #endregion

    #region Complete Settings Helpers

    private void AddBasicParametersWithInitialValues(IEnumerable<IParameterDescriptor> missingSettings, ISidDocument sidDocument)
    {
      // Takes the non-array ParameterDescriptors from the list. Their values come from the SID
      // document's initial values, and no difference report is passed, so gaps only set IsPartial.
      var basicParameterDescriptors = missingSettings.Where(setting => (setting is ParameterDescriptor) && (!(((ParameterDescriptor) setting).DataTypeDescriptor is ArrayDescriptor))).Cast<ParameterDescriptor>();

      AddBasicAndDerivedAndStructureParameters(basicParameterDescriptors, sidDocument, null,
                                               parameterName => ((ParameterDescriptor) sidDocument.ParameterDescriptors[parameterName]).InitialValue);
    }

    private void AddArrayParametersWithInitialValues(IEnumerable<IParameterDescriptor> missingSettings, ISidDocument sidDocument)
    {
      var arrayDescriptors = missingSettings.Where(setting => (setting is ParameterDescriptor) && (((ParameterDescriptor) setting).DataTypeDescriptor is ArrayDescriptor)).Cast<ParameterDescriptor>();

      foreach (ParameterDescriptor descriptor in arrayDescriptors)
      {
        // Derived arrays are always added. Other arrays are added only when the descriptor permits
        // creation from default values; otherwise the file is flagged partial.
        if (!(descriptor.IsDerived || descriptor.AllowSettingsCreationFromDefaultValues))
        {
          this.IsPartial = true;
        }
        else
        {
          this.AddSetting(descriptor, sidDocument);
        }
      }
    }

    private void AddLookupTableParametersWithInitialValues(IEnumerable<IParameterDescriptor> missingSettings)
    {
      var tableDescriptors = missingSettings.Where(setting => (setting is LookupTableDescriptor)).Cast<LookupTableDescriptor>();

      foreach (LookupTableDescriptor descriptor in tableDescriptors)
      {
        // An existing table is kept, so only missing tables are created.
        this.AddSetting(descriptor);
      }
    }

    private void AddLogicManagerParametersWithInitialValues(IEnumerable<IParameterDescriptor> missingSettings)
    {
      var logicManagerDescriptors = missingSettings.Where(setting => (setting is LogicManagerDescriptor)).Cast<LogicManagerDescriptor>();

      foreach (LogicManagerDescriptor descriptor in logicManagerDescriptors)
      {
        this.AddSetting(descriptor);
      }
    }
    #endregion

    #region Create Settings Helpers

    private void AddBasicAndDerivedAndStructuresFrom(ISidDocument sidDocument, ICollection<GroupDescriptor> selectedGroups)
    {
      // Only descriptors in the selected groups are used, and every value is the descriptor's
      // initial value.
      IEnumerable<ParameterDescriptor> descriptors = sidDocument.ParameterDescriptors.Values.Cast<ParameterDescriptor>().Where(descriptor => ParameterInGroup(descriptor.Name, selectedGroups));
      AddBasicAndDerivedAndStructureParameters(descriptors, sidDocument, null, parameterName => ((ParameterDescriptor)sidDocument.ParameterDescriptors[parameterName]).InitialValue);
    }

    private void AddBasicAndDerivedAndStructuresFrom(SettingsFile sourceSettings, ISidDocument targetSidDocument,
      SettingsFileDifference settingsFileDifferences)
    {
      // A mismatch throws before anything is added.
      if (!SidSpecification.Equals(targetSidDocument.Specification))
      {
        throw new Exception("The sid document must have the same specification as the settings file.");
      }

      IEnumerable<ParameterDescriptor> parameterDescriptors = targetSidDocument.ParameterDescriptors.Values.Cast<ParameterDescriptor>();

      // Values come from the source setting of the same name, and a missing source setting gives
      // null, which the builder treats as a missing value.
      AddBasicAndDerivedAndStructureParameters(parameterDescriptors, targetSidDocument, settingsFileDifferences,
                                               parameterName => sourceSettings.Parameter(parameterName) != null ? sourceSettings.Parameter(parameterName).TextValue : null);

      // Source basic settings with no descriptor in the target are reported as extra source
      // settings. Base parameters among them, judged only within that extra set, are skipped.
      var sourceBasicParameters = GetExtraSourceSettings<IBasicParameter, ParameterDescriptor>(sourceSettings, targetSidDocument.ParameterDescriptors, settingsFileDifferences);

      var nonBaseSourceSettingDescriptors = new HashSet<ParameterDescriptor>(GetNonBaseParameterDescriptors(sourceBasicParameters.Select(setting => setting.Descriptor)));
      foreach (var setting in sourceBasicParameters.Where(setting => nonBaseSourceSettingDescriptors.Contains(setting.Descriptor)))
      {
        AddExtraSourceValueDifference(setting.Descriptor, setting.TextValue, settingsFileDifferences);
      }
    }

    private void AddBasicAndDerivedAndStructureParameters(IEnumerable<ParameterDescriptor> parameterDescriptors, ISidDocument targetSidDocument,
      SettingsFileDifference settingsFileDifferences, Func<ParameterName, TextValue> getValue)
    {
      // Base parameters of derived descriptors in this set are left out here. They are created
      // through their derived settings, as bit-field bases, structures or computed bases.
      IEnumerable<ParameterDescriptor> nonBaseParameterDescriptors = GetNonBaseParameterDescriptors(parameterDescriptors);

      var structureBaseDescriptorsWithFieldValues = new Dictionary<StructureDescriptor, IDictionary<ParameterDescriptor, TextValue>>();
      var bitFieldBaseDescriptorsWithFieldValues = new Dictionary<ParameterDescriptor, IDictionary<ParameterDescriptor, TextValue>>();
      var structureBitFieldBaseDescriptorsWithFieldValues = new Dictionary<ParameterDescriptor, IDictionary<ParameterDescriptor, TextValue>>();

      // Pass 1: separate the bits fields and structures out and add the other settings

      foreach (ParameterDescriptor descriptor in nonBaseParameterDescriptors)
      {
        // Descriptors that are not settings are ignored entirely.
        if (descriptor.IsSetting)
        {
          var value = getValue(descriptor.Name);

          if (value == null)
          {
            // A computed setting with no value of its own can still bring its base across when the
            // base has a value; in that case only the base is added.
            if (descriptor.IsComputed)
            {
              var baseValue = getValue(GetBaseParameterName(descriptor));

              if (baseValue != null)
              {
                // GetBaseParameterDescriptor searches this same descriptor set, so the base
                // descriptor must be in it.
                this.AddSetting(GetBaseParameterDescriptor(descriptor, parameterDescriptors), baseValue, targetSidDocument);
              }
              else
              {
                this.AddExtraTargetValueDifference(descriptor, descriptor.InitialValue, settingsFileDifferences, targetSidDocument);
              }
            }
            else
            {
              // A missing value is recorded against the target's initial value, which also marks
              // the file partial.
              this.AddExtraTargetValueDifference(descriptor, descriptor.InitialValue, settingsFileDifferences, targetSidDocument);
            }
          }
          else if (descriptor is StructureFieldDescriptor)
          {
            // Structure fields are collected per structure, and bit fields per base in the branch
            // below, so each base is built once in pass 2 with all its field values.
            AssociateStructureFieldValueWithBaseDescriptor(targetSidDocument, descriptor, value, structureBaseDescriptorsWithFieldValues);
          }
          else if (descriptor.DataTypeDescriptor is WgTimeDescriptor && ((WgTimeDescriptor) descriptor.DataTypeDescriptor).Type != WgTimeDescriptor.WgTimeType.SetpointTimer)
          {
            // Timers other than setpoint timers are dropped with only a trace line, without a
            // recorded difference and without the partial flag.
            Trace.WriteLine(string.Format("Setting {0} was discarded because Timer types are not supported.", descriptor.Name.DisplayName));
          }
          else if (descriptor.IsBitField)
          {
            AssociateBitFieldValueWithBaseDescriptor(targetSidDocument, descriptor, value, bitFieldBaseDescriptorsWithFieldValues, structureBitFieldBaseDescriptorsWithFieldValues);
          }
          else
          {
            try
            {
              this.AddSetting(descriptor, value, targetSidDocument);
            }
            catch (Exception ex)
            {
              // A conversion failure is recorded as a data-type difference, and the loop carries
              // on.
              this.AddDataTypeDifference(descriptor, settingsFileDifferences, ex);
            }
          }
        }
      }

      // Pass 2: adding the structures and bit fields

      this.AddStructures(settingsFileDifferences, structureBaseDescriptorsWithFieldValues, structureBitFieldBaseDescriptorsWithFieldValues);
      // Structures go first because AddStructures also builds the bit fields whose base is a
      // structure field; plain bit fields follow.
      this.AddBitFields(settingsFileDifferences, bitFieldBaseDescriptorsWithFieldValues);
    }

    private void AddStructures(SettingsFileDifference settingsFileDifferences, Dictionary<StructureDescriptor, IDictionary<ParameterDescriptor, TextValue>> structureBaseDescriptorsWithFieldValues, Dictionary<ParameterDescriptor, IDictionary<ParameterDescriptor, TextValue>> structureBitFieldBaseDescriptorsWithFieldValues)
    {
      foreach (var structure in structureBaseDescriptorsWithFieldValues)
      {
        var structureDescriptor = structure.Key;

        try
        {
          foreach (var structureBitField in structureBitFieldBaseDescriptorsWithFieldValues)
          {
            // Bit-field values whose base is a field of this structure are merged into the
            // structure's field values, so the structure parameter is built with them too.
            if (((StructureFieldDescriptor) structureBitField.Key).BaseParameterName.Equals(structureDescriptor.Name))
            {
              foreach (var descriptorFieldValuePair in structureBitField.Value)
              {
                structure.Value.Add(descriptorFieldValuePair);
              }
            }
          }

          AddSetting(structureDescriptor,
                     ParameterBuilder.CreateStructureParameter(structureDescriptor, structure.Value,
                                                               _parameterWriteScheduler));


          // Only structure-field entries get their own settings here; the merged bit-field entries
          // are created later by AddBitFields.
          foreach (var descriptorFieldValuePair in structure.Value.Where(descriptorFieldValuePair => descriptorFieldValuePair.Key is StructureFieldDescriptor))
          {
            AddSetting(descriptorFieldValuePair.Key, ParameterBuilder.CreateStructureFieldParameter(descriptorFieldValuePair.Key, this));
          }
        }
        catch (Exception ex)
        {
          // Any failure for one structure, including a duplicate key during the merge, records a
          // data-type difference and skips only that structure.
          AddDataTypeDifference(structureDescriptor, settingsFileDifferences, ex);
        }
      }

      // Runs after every structure is handled, over all bit-field groups whose base is a structure
      // field.
      AddBitFields(settingsFileDifferences, structureBitFieldBaseDescriptorsWithFieldValues);
    }

    private void AssociateStructureFieldValueWithBaseDescriptor(ISidDocument targetSidDocument, ParameterDescriptor targetDescriptor, TextValue sourceValue, Dictionary<StructureDescriptor, IDictionary<ParameterDescriptor, TextValue>> structureBaseDescriptorsWithFieldValues)
    {
      var structureFieldDescriptor = (StructureFieldDescriptor) targetDescriptor;
      var structureDescriptor = GetBaseStructureParameterDescriptor(targetDescriptor, targetSidDocument);

      if (!structureBaseDescriptorsWithFieldValues.ContainsKey(structureDescriptor))
      {
        structureBaseDescriptorsWithFieldValues.Add(structureDescriptor, new Dictionary<ParameterDescriptor, TextValue>());
      }

      // A structure field appearing twice in one pass makes Dictionary.Add throw.
      structureBaseDescriptorsWithFieldValues[structureDescriptor].Add(structureFieldDescriptor, sourceValue);
    }

    private StructureDescriptor GetBaseStructureParameterDescriptor(ParameterDescriptor targetDescriptor, ISidDocument targetSidDocument)
    {
      ParameterName parameterName = GetBaseParameterName(targetDescriptor);
      // A descriptor with no base name gives null.
      if (parameterName == null)
      {
        return null;
      }
      return targetSidDocument.StructureParameterDescriptors[parameterName];
    }

    private void AddBitFields(SettingsFileDifference settingsFileDifferences, Dictionary<ParameterDescriptor, IDictionary<ParameterDescriptor, TextValue>> bitFieldBaseDescriptorsWithFieldValues)
    {
      foreach (var basePropertyDescriptor in bitFieldBaseDescriptorsWithFieldValues)
      {
        try
        {
          INumericParameter baseParameter = null;

          // A base that is a structure field is created as a field parameter of its structure.
          // Otherwise its BitFieldsDescriptor assembles the base value from the collected field
          // values and the base's initial value.
          if (basePropertyDescriptor.Key is StructureFieldDescriptor)
          {
            baseParameter = (INumericParameter)ParameterBuilder.CreateStructureFieldParameter(basePropertyDescriptor.Key, this);
            this.AddSetting(basePropertyDescriptor.Key, baseParameter);
          }
          else
          {
            // BuildSetting reuses an existing base, in which case the assembled value is not
            // applied.
            baseParameter = (INumericParameter) this.BuildSetting(basePropertyDescriptor.Key,
              ((BitFieldsDescriptor) basePropertyDescriptor.Key.DataTypeDescriptor).CreateValue(basePropertyDescriptor.Value,
                                                                              basePropertyDescriptor.Key.InitialValue));
          }

          foreach (var targetDescriptorSource in basePropertyDescriptor.Value)
          {
            // Each bit field is attached to the base parameter just obtained, which is why the
            // base is created before the loop.
            this.AddSetting(targetDescriptorSource.Key, ParameterBuilder.CreateBitFieldParameter(targetDescriptorSource.Key, baseParameter));
          }

        }
        catch (Exception ex)
        {
          // A failure records a difference against the base descriptor and skips that base's bit
          // fields.
          this.AddDataTypeDifference(basePropertyDescriptor.Key, settingsFileDifferences, ex);
        }
      }
    }

    private void AssociateBitFieldValueWithBaseDescriptor(ISidDocument targetSidDocument, ParameterDescriptor targetDescriptor, TextValue sourceValue,
      Dictionary<ParameterDescriptor, IDictionary<ParameterDescriptor, TextValue>> bitFieldBaseDescriptorsWithFieldValues,
      Dictionary<ParameterDescriptor, IDictionary<ParameterDescriptor, TextValue>> structureBitFieldBaseDescriptorsWithFieldValues)
    {
      var basePropertyDescriptor = GetBaseBitFieldParameterDescriptor(targetDescriptor, targetSidDocument);

      // The base's kind picks the group: bases that are structure fields are kept apart so
      // AddStructures can merge them into their structure.
      var properties = basePropertyDescriptor is StructureFieldDescriptor ? structureBitFieldBaseDescriptorsWithFieldValues : bitFieldBaseDescriptorsWithFieldValues;

      if (!properties.ContainsKey(basePropertyDescriptor))
      {
        properties.Add(basePropertyDescriptor, new Dictionary<ParameterDescriptor, TextValue>());
      }

      properties[basePropertyDescriptor].Add(targetDescriptor, sourceValue);
    }

    private ParameterDescriptor GetBaseBitFieldParameterDescriptor(ParameterDescriptor targetDescriptor, ISidDocument targetSidDocument)
    {
      ParameterName parameterName = GetBaseParameterName(targetDescriptor);
      if (parameterName == null)
      {
        return null;
      }
      // The as cast gives null when the name maps to something that is not a ParameterDescriptor.
      return targetSidDocument.ParameterDescriptors[parameterName] as ParameterDescriptor;
    }
    
    private static IEnumerable<ParameterDescriptor> GetNonBaseParameterDescriptors(IEnumerable<ParameterDescriptor> parameterDescriptors)
    {
      // For example, with A, B derived from A, and C, the base names are {A}, so B and C remain.
      // Only bases named by a derived descriptor in the same sequence are excluded.
      var baseParameterDescriptorNames = new HashSet<ParameterName>(parameterDescriptors.Where(descriptor => IsDerived(descriptor)).Select(derivedDescriptor => GetBaseParameterName(derivedDescriptor)));
      return parameterDescriptors.Where(descriptor => !baseParameterDescriptorNames.Contains(descriptor.Name));
    }
    
    private static ParameterDescriptor GetBaseParameterDescriptor(ParameterDescriptor derivedDescriptor, IEnumerable<ParameterDescriptor> parameterDescriptors)
    {
      ParameterName baseParameterName = GetBaseParameterName(derivedDescriptor);
      // Returns null for a null sequence or for no name match; otherwise the first match wins.
      if (parameterDescriptors == null)
      {
        return null;
      }
      return parameterDescriptors.FirstOrDefault(descriptor => descriptor.Name.Equals(baseParameterName));
    }

    private static bool IsDerived(IParameterDescriptor descriptor)
    {
      // Accepts either descriptor type and is false for anything else.
      return (descriptor is StructureFieldDescriptor && ((StructureFieldDescriptor)descriptor).IsDerived) || (descriptor is ParameterDescriptor && ((ParameterDescriptor)descriptor).IsDerived);
    }
    
    private void AddArraysFrom(ISidDocument sidDocument, ICollection<GroupDescriptor> selectedGroups)
    {
      // Arrays owned by lookup tables are collected so they are skipped here and created together
      // with their tables.
      var arrayDescriptors = LookupArrays(sidDocument);
      
      foreach (ParameterDescriptor descriptor in sidDocument.ArrayDescriptors.Values)
      {
        if (descriptor.IsSetting && (!arrayDescriptors.Contains(descriptor)) && (ParameterInGroup(descriptor.Name, selectedGroups)))
        {
          if (!(descriptor.AllowSettingsCreationFromDefaultValues))
          {
            this.IsPartial = true;
          }
          else
          {
            AddSetting(descriptor, (ISidDocument)null);
          }
        }
      }
    }

    private void AddArraysFrom(SettingsFile sourceSettings, ISidDocument sidDocument, SettingsFileDifference settingsFileDifferences)
    {
      List<ParameterDescriptor> arrayDescriptors = LookupArrays(sidDocument);

      foreach (ParameterDescriptor descriptor in sidDocument.ArrayDescriptors.Values)
      {
        if (descriptor.IsSetting && (!arrayDescriptors.Contains(descriptor)))
        {
          // A source entry of another kind under the same name counts as missing.
          IArrayParameter arrayParam = sourceSettings.GetIParameter(descriptor.Name) as IArrayParameter;

          if (arrayParam == null)
          {
            AddExtraTargetValueDifference(descriptor, descriptor.InitialValue, settingsFileDifferences, sidDocument);
          }
          else
          {
            try
            {
              // BuildSetting keeps an existing setting, so the source value is applied only to a
              // newly created array.
              this.BuildSetting(descriptor, arrayParam.TextValue);
            }
            catch (Exception ex)
            {
              AddDataTypeDifference(descriptor, settingsFileDifferences, ex);
            }
          }
        }
      }

      foreach (IArrayParameter setting in GetExtraSourceSettings<IArrayParameter, ParameterDescriptor>(sourceSettings, sidDocument.ArrayDescriptors, settingsFileDifferences))
      {
        AddExtraSourceValueDifference(setting.Descriptor, setting.TextValue, settingsFileDifferences);
      }
    }

    private static List<ParameterDescriptor> LookupArrays(ISidDocument sidDocument)
    {
      // Each table contributes its index arrays and its output array, and callers test membership
      // with List.Contains, a linear search.
      List<ParameterDescriptor> arrayDescriptors = new List<ParameterDescriptor>();
      
      foreach (LookupTableDescriptor lookupTableDescriptor in sidDocument.LookupTableDescriptors.Values)
      {
        arrayDescriptors.AddRange(lookupTableDescriptor.IndexArrayDescriptors);
        arrayDescriptors.Add(lookupTableDescriptor.OutputArrayDescriptor);
      }
    
      return arrayDescriptors;
    }

    private void AddLookupTablesFrom(ISidDocument sidDocument, ICollection<GroupDescriptor> selectedGroups)
    {
      foreach (LookupTableDescriptor descriptor in sidDocument.LookupTableDescriptors.Values)
      {
        if (descriptor.IsSetting && (ParameterInGroup(descriptor.Name, selectedGroups)))
        {
          if (!(descriptor.AllowSettingsCreationFromDefaultValues))
          {
            this.IsPartial = true;
          }
          else
          {
            AddSetting(descriptor);
          }
        }
      }
    }

    private void AddLookupTablesFrom(SettingsFile sourceSettings, ISidDocument sidDocument, SettingsFileDifference settingsFileDifferences)
    {
      foreach (LookupTableDescriptor descriptor in sidDocument.LookupTableDescriptors.Values)
      {
        if (descriptor.IsSetting)
        {
          LookupTableParameter sourceLookupTableParameter = sourceSettings.GetIParameter(descriptor.Name) as LookupTableParameter;

          if (sourceLookupTableParameter == null)
          {
            // A missing table is reported with no value.
            AddExtraTargetValueDifference(descriptor, null, settingsFileDifferences, sidDocument);
          }
          else
          {
            try
            {
              // Index array values are collected in the source table's order and passed with its
              // output values to create the table.
              List<TextValue> arrayValues = new List<TextValue>();
              foreach (IArrayParameter arrayParam in sourceLookupTableParameter.IndexArrays)
              {
                arrayValues.Add(arrayParam.TextValue);
              }

              AddSetting(descriptor, sourceLookupTableParameter.OutputArray.TextValue, arrayValues);
            }
            catch (Exception ex)
            {
              AddDataTypeDifference(descriptor, settingsFileDifferences, ex);
            }
          }
        }
      }

      foreach (var setting in GetExtraSourceSettings<LookupTableParameter, LookupTableDescriptor>(sourceSettings, sidDocument.LookupTableDescriptors, settingsFileDifferences))
      {
        AddExtraSourceValueDifference(setting.Descriptor, null, settingsFileDifferences);
      }
    }

    private void AddLogicManagersFrom(ISidDocument sidDocument, ICollection<GroupDescriptor> selectedGroups)
    {
      // Unlike the other categories, logic managers are not filtered by IsSetting.
      foreach (LogicManagerDescriptor descriptor in sidDocument.LogicManagerDescriptors.Values)
      {
        if (ParameterInGroup(descriptor.Name, selectedGroups))
        {
          if (!(descriptor.AllowSettingsCreationFromDefaultValues))
          {
            this.IsPartial = true;
          }
          else
          {
            AddSetting(descriptor);
          }
        }
      }
    }

    private void AddLogicManagersFrom(SettingsFile sourceSettings, ISidDocument sidDocument, SettingsFileDifference settingsFileDifferences)
    {
      foreach (LogicManagerDescriptor descriptor in sidDocument.LogicManagerDescriptors.Values)
      {
        ILogicManagerParameter sourceLogicManagerParameter = sourceSettings.GetIParameter(descriptor.Name) as ILogicManagerParameter;

        if (sourceLogicManagerParameter == null)
        {
          AddExtraTargetValueDifference(descriptor, descriptor.InitialValue, settingsFileDifferences, sidDocument);
        }
        else
        {
          // The destination is created or reused first and then takes the source's value; a failed
          // assignment records a data-type difference.
          ILogicManagerParameter destinationLogicManager = AddSetting(descriptor);
          try
          {
            if (sourceLogicManagerParameter != null && destinationLogicManager != null)
            {
              destinationLogicManager.Value = sourceLogicManagerParameter.Value;
            }
          }
          catch (Exception ex)
          {
            AddDataTypeDifference(descriptor, settingsFileDifferences, ex);
          }
        }
      }

      foreach (var setting in GetExtraSourceSettings<ILogicManagerParameter, LogicManagerDescriptor>(sourceSettings, sidDocument.LogicManagerDescriptors, settingsFileDifferences))
      {
        AddExtraSourceValueDifference(setting.Descriptor, null, settingsFileDifferences);
      }
    }
    
    private void AddExtraTargetValueDifference(IParameterDescriptor targetDescriptor, TextValue value, SettingsFileDifference settingsFileDifferences, ISidDocument targetSidDocument)
    {
      // Each setting the target expects but the source lacks makes the file partial, even when no
      // report is kept.
      IsPartial = true;
      
      if (settingsFileDifferences != null)
      {
        settingsFileDifferences.AddReferenceSettingDifference(targetDescriptor, targetSidDocument, value);
      }
    }

    private void AddExtraSourceValueDifference(IParameterDescriptor setting, TextValue value, SettingsFileDifference settingsFileDifferences)
    {
      // Extra source settings are only reported and do not make the file partial.
      if (settingsFileDifferences != null)
      {
        settingsFileDifferences.AddOtherSettingDifference(setting, value);
      }
    }

    private void AddDataTypeDifference(IParameterDescriptor targetDescriptor, SettingsFileDifference settingsFileDifferences, Exception ex)
    {
      // A data-type difference always marks the file partial, even when no report is kept.
      IsPartial = true;

      if (settingsFileDifferences != null)
      {
        settingsFileDifferences.AddDataTypeDifference(targetDescriptor, ex);
      }
    }

    private bool ParameterInGroup(ParameterName paramName, ICollection<GroupDescriptor> groups)
    {
      // An empty group list selects every parameter.
      if (groups.Count <= 0)
      {
        return (true);
      }

      foreach (GroupDescriptor group in groups)
      {
        if (group.IncludesParameter(paramName))
        {
          return (true);
        }
      }

      return (false);
    }

    private static IBasicParameter GetBaseParameter(SettingsFile sourceSettings, IParameter param)
    {
      // Only basic parameters with an expression descriptor have a base. It is looked up by
      // ComputedBaseParameterName in sourceSettings and may be absent there.
      if (!(param is IBasicParameter))
      {
        return (null);
      }

      var basicParameter = (IBasicParameter) param;

      if (basicParameter.Descriptor.ExpressionDescriptor == null)
      {
        return (null);
      }

      return (sourceSettings.Parameter(basicParameter.Descriptor.ComputedBaseParameterName));
    }

    private bool IsBaseParameter(IParameter param)
    {
      // Uses reference comparison: param counts as a base only when it is the very object that
      // some setting of this file is computed from.
      return this.Cast<IParameter>().Any(setting =>
      {
        IBasicParameter baseParameter = GetBaseParameter(this, setting);
        return baseParameter != null && baseParameter == param;
      });
    }

    private void TransferSourceSettingsProperties(SettingsFile sourceSettings)
    {
      // Notes goes through its setter, so the copied notes are reported to the change tracker.
      UpdateLoadMessage(sourceSettings.LoadMessage, sourceSettings.ShowLoadMessageAsWarning);
      Notes = sourceSettings.Notes;
    }

    private void UpdateLoadMessage(string sourceLoadMessage, bool showLoadMessageAsWarning)
    {
      // With a partial file and no source message, the current message, such as the default set by
      // IsPartial, is kept. Otherwise the source message replaces it, even when empty.
      if (IsPartial && String.IsNullOrEmpty(sourceLoadMessage))
      {
        ShowLoadMessageAsWarning = showLoadMessageAsWarning;
      }
      else
      {
        LoadMessage = sourceLoadMessage;
        ShowLoadMessageAsWarning = showLoadMessageAsWarning;
      }
    }

    private IEnumerable<TParameter> GetExtraSourceSettings<TParameter, TDescriptor>(SettingsFile sourceSettings, IDictionary descriptors, SettingsFileDifference settingsFileDifferences)
      where TParameter : IParameter
      where TDescriptor : IParameterDescriptor
    {
      // Holds the names of every descriptor in the target category; source settings of type
      // TParameter outside this set are the extras. Enumerating sourceSettings walks its parameter
      // values.
      var allSettingsNames = new HashSet<ParameterName>(descriptors.Values.Cast<TDescriptor>().Select(descriptor => descriptor.Name));
      return sourceSettings.Cast<IParameter>().Where(sourceSetting => sourceSetting is TParameter && (!allSettingsNames.Contains(sourceSetting.Name))).Cast<TParameter>();
    }

    private static ParameterName GetBaseParameterName(IParameterDescriptor descriptor)
    {
      ParameterName parameterName = null;

      // Structure fields are tested first because StructureFieldDescriptor is also a
      // ParameterDescriptor and would otherwise take the branch below.
      if (descriptor is StructureFieldDescriptor)
      {
        parameterName = ((StructureFieldDescriptor) descriptor).BaseParameterName;
      }
      else if (descriptor is ParameterDescriptor)
      {
        var paramDescriptor = (ParameterDescriptor) descriptor;
        // The bit-field base takes precedence over the computed base; descriptors of any other
        // type give null.
        parameterName = paramDescriptor.IsBitField ? paramDescriptor.BitFieldBaseParameterName : paramDescriptor.ComputedBaseParameterName;
      }
      return parameterName;
    }

    private enum DifferenceTypes
    {
      ValuesEqual,
      ValuesNotEqual,
      DataTypeNotEqual
    }
    #endregion

    /// <summary>
    /// Must contain CurrentFileFormatVersion, since Save always writes that version and
    /// CreateStream rejects any version not listed.
    /// </summary>
    private static int[] _supportedVersions = new int[] { 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 21, 22 };
    public const int CurrentFileFormatVersion = 22;

    private string _filePath;
    /// <summary>
    /// Null means not loaded: Read deserializes only while it is null, and the builders create it
    /// on first use.
    /// </summary>
    private Hashtable _settingParams;

    private readonly IChangeStatus _changeStatus = new ChangeStatus();
    /// <summary>
    /// Starts with an empty specification, a default identifier and an empty description, which the
    /// lazy getters take as not yet read.
    /// </summary>
    private SettingsHeader _header = new SettingsHeader(string.Empty, new ApplicationIdentifier(), string.Empty);
    /// <summary>
    /// Holds the current version until a file header is read; the pre-version-15 conversion
    /// compares against it.
    /// </summary>
    private int _version = CurrentFileFormatVersion;
    /// <summary>
    /// A single scheduler is shared by the structures and logic managers created here and is
    /// exposed through ParameterWriteScheduler.
    /// </summary>
    private readonly ParameterWriteScheduler _parameterWriteScheduler = new ParameterWriteScheduler();

    /// <summary>
    ///     A comparer used to do string comparisions used in sorting.
    /// </summary>
    private class StringSortComparer : IComparer<string>
    {
      /// <summary>
      /// CompareOptions.StringSort compares by the current culture's rules, so the order of
      /// SortedSettings can change with the culture.
      /// </summary>
      public int Compare(string x, string y)
      {
        return CultureInfo.CurrentCulture.CompareInfo.Compare(x, y, CompareOptions.StringSort);
      }
    }
  }
}
