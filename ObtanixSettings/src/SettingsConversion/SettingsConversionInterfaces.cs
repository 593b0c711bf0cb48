// The plug-in interface of settings conversion libraries (<specification>.dll) and the settings access they are given.
using System;
using System.Collections.Generic;

namespace Obtanix.SettingsConversion
{
    /// <summary>
    /// Receives the messages of a conversion for the user.
    /// </summary>
    public interface IUserMessages
    {
        void AddError(string error);
        void AddWarning(string warning);
        void AddInformation(string information);
        void ClearMessages();
    }

    /// <summary>
    /// A version 1 conversion library: converts settings of older specifications to Specification
    /// through typed getters and setters.
    /// </summary>
    public interface ISettingsConversionLibrary1
    {
        string Specification { get; }
        bool CanConvertFrom(string sourceSpecification);
        void Convert(string sourceSpecification, ISettingsAccess1 settings, IUserMessages userMessages);
    }

    /// <summary>
    /// A version 2 conversion library: works on setting objects (basic, array, structure, lookup table).
    /// </summary>
    public interface ISettingsConversionLibrary2
    {
        string Specification { get; }
        bool CanConvertFrom(string sourceSpecification);
        void Convert(string sourceSpecification, ISettingsAccess2 settings, IUserMessages userMessages);
    }

    public interface ISettingsWrite1
    {
        void SetValue(string settingName, bool value);
        void SetValue(string settingName, short value);
        void SetValue(string settingName, int value);
        void SetValue(string settingName, byte value);
        void SetValue(string settingName, ushort value);
        void SetValue(string settingName, uint value);
        void SetValue(string settingName, float value);
        void SetValue(string settingName, decimal value);
        void SetStringValue(string settingName, string value);
        void SetEnumeratedValue(string settingName, string value);
    }

    /// <summary>
    /// The original (source) settings read-only and the target settings, by setting name.
    /// </summary>
    public interface ISettingsAccess1
    {
        bool OriginalSettingsContains(string settingName);
        void EditSettings(string[] settingsNames);
        void RemoveSettingFromTarget(string settingName);
        bool GetOriginalBooleanValue(string settingName);
        bool GetTargetBooleanValue(string settingName);
        short GetOriginalInt16Value(string settingName);
        short GetTargetInt16Value(string settingName);
        int GetOriginalInt32Value(string settingName);
        int GetTargetInt32Value(string settingName);
        byte GetOriginalUInt8Value(string settingName);
        byte GetTargetUInt8Value(string settingName);
        ushort GetOriginalUInt16Value(string settingName);
        ushort GetTargetUInt16Value(string settingName);
        uint GetOriginalUInt32Value(string settingName);
        uint GetTargetUInt32Value(string settingName);
        float GetOriginalFloat32Value(string settingName);
        float GetTargetFloat32Value(string settingName);
        decimal GetOriginalFixed16x16Value(string settingName);
        decimal GetTargetFixed16x16Value(string settingName);
        string GetOriginalStringValue(string settingName);
        string GetTargetStringValue(string settingName);
        string GetOriginalEnumeratedValue(string settingName);
        string GetTargetEnumeratedValue(string settingName);
    }

    public interface ISettingsAccess2
    {
        string SourceNotes { get; }
        ICollection<string> SourceSettingNames { get; }
        void SetTargetNotes(string notes);
        void EditSettings(IEnumerable<string> settingsNames);
        void RemoveSettingFromTarget(string settingName);
        IBasicSetting1 SourceBasicSetting(string name);
        IBasicSetting1 TargetBasicSetting(string name);
        void AddTargetBasicSetting(string name, IConvertible value);
        IArraySetting1 SourceArraySetting(string name);
        IArraySetting1 TargetArraySetting(string name);
        void AddTargetArraySetting(string name, IEnumerable<IConvertible> values);
        IStructureSetting1 SourceStructureSetting(string name);
        IStructureSetting1 TargetStructureSetting(string name);
        void AddTargetStructureSetting(string name, IDictionary<string, IConvertible> fieldValues);
        ILookupTableSetting1 SourceLookupTableSetting(string name);
        ILookupTableSetting1 TargetLookupTableSetting(string name);
        void AddTargetLookupTableSetting(string name, IEnumerable<IConvertible> outputArrayValues, IDictionary<string, IEnumerable<IConvertible>> indexArrayValues);
    }

    public interface IBasicSetting1
    {
        IConvertible Value { get; set; }
    }

    /// <summary>
    /// The elements of an array setting; enumerable with foreach.
    /// </summary>
    public interface IArraySetting1
    {
        IBasicSetting1 this[uint i] { get; }
        IEnumerator<IBasicSetting1> GetEnumerator();
    }

    /// <summary>
    /// A structure or logic manager setting, by field name.
    /// </summary>
    public interface IStructureSetting1
    {
        IBasicSetting1 Field(string name);
    }

    public interface ILookupTableSetting1
    {
        IArraySetting1 OutputArray();
        IArraySetting1 IndexArray(string name);
    }
}
