/*
 * Binds one conversion library to the base conversion machinery: the library's Convert runs on the
 * base class's background thread and receives this object as its access and write interface.
 * CanConvert accepts only a library that targets the target document's specification and accepts
 * the source file's specification. Every getter fetches a setting, treats it as a basic parameter
 * and parses its stored TextValue into the requested type. Every setter formats its value as
 * invariant-culture text and passes it to one private SetValue, which creates the target setting
 * when needed, validates the text and writes it. EditSettings forwards to the base class, which
 * blocks the conversion thread while the editor is open.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.SettingsConversion;

namespace Obtanix.Settings
{
    /*
     * This class provides a facade to access and edit settings. The class has 
     * methods to edit single settings using a custom editor, and to get and set
     * settings using different data types.
     * 
     * Gets and sets of previously conversion files must use the original settings
     * object. The setters set a target setting. If the target setting does not 
     * exist, it is created including all of its children. 
     */
    // Do not make this class internal else automatic conversion policies will not be able to instantiate it.
    public class SettingsConversion1 : SettingsConversion, ISettingsAccess1, ISettingsWrite1
    {
        /// <summary>
        /// Cleared by Dispose, after which CanConvert is false.
        /// </summary>
        private ISettingsConversionLibrary1 _conversionLibrary = null;



        public SettingsConversion1(ISidDocument targetSidDocument, SettingsFile originalSettings, ISettingsEditor settingsEditor, string settingsConversionDirectory, ISynchronizeInvoke synchronizer, ISettingsConversionLibrary1 conversionLibrary)
            : base(targetSidDocument, originalSettings, settingsEditor, settingsConversionDirectory, synchronizer)
        {
            _conversionLibrary = conversionLibrary;
        }

        public override void Dispose()
        {
            base.Dispose();

            _conversionLibrary = null;
        }


        #region ISettingsConversion Members

        public override bool CanConvert
        {
            // All three must hold: a library is present, it targets the target SID document's
            // specification, and it can read the source file's SID specification.
            get { return (_conversionLibrary != null && _conversionLibrary.Specification.Equals(TargetSidDocument.Specification) && _conversionLibrary.CanConvertFrom(SourceSettings.SidSpecification)); }
        }

        #endregion


        // CDM API

        /// <summary>
        /// Displays a custom editor based on the source settings for each of the specified settings. The caller must yield the UI thread or the editors will appear frozen.
        /// </summary>
        /// <param name="settingsNames"></param>
        public void EditSettings(string [] settingsNames)
        {
            base.EditSettings(settingsNames);
        }


        // Protected Methods

        protected override void RunConversion()
        {
            try
            {
                _conversionLibrary.Convert(SourceSettings.SidSpecification, this, UserMessages);
                FinishSettingsConversion();   
            }
            catch (Exception e)
            {
                SignalConversionFailed(e);
            }
        }

        /// <summary>
        /// The target setting is created if absent, then cast to IBasicParameter, so a non-basic
        /// setting throws InvalidCastException before validation; an invalid text throws from
        /// ValidateValue and nothing is written.
        /// </summary>
        private void SetValue(string settingName, string value)
        {
            TextValue textValue = new TextValue(value);
            IBasicParameter setting = (IBasicParameter) GetTargetSetting(GetTargetDescriptor(new ParameterName(settingName)), true);

            ValidateValue(setting, textValue);
            setting.WriteValue(textValue, null, null);
        }


        #region ISettingsAccess Members

        /// <summary>
        /// Any exception from the lookup counts as absent; no exception is passed on to the caller.
        /// </summary>
        public bool OriginalSettingsContains(string settingName)
        {
            try
            {
                GetOriginalSetting(settingName);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Original getters read the source file by name; a missing setting throws from
        /// GetOriginalSetting, and the text is then parsed by the requested As method.
        /// </summary>
        public bool GetOriginalBooleanValue(string settingName)
        {
            IBasicParameter setting = GetOriginalSetting(settingName) as IBasicParameter;
            return setting.TextValue.AsBoolean();
        }

        /// <summary>
        /// Target getters resolve the target descriptor and never create the setting, so a missing
        /// target setting throws.
        /// </summary>
        public bool GetTargetBooleanValue(string settingName)
        {
            IBasicParameter setting = GetTargetSetting(GetTargetDescriptor(new ParameterName(settingName)), false) as IBasicParameter;
            return setting.TextValue.AsBoolean();
        }

        /// <summary>
        /// bool formatting yields "True" or "False", which the target setting must accept in
        /// ValidateValue.
        /// </summary>
        public void SetValue(string settingName, bool value)
        {
            SetValue(settingName, value.ToString(CultureInfo.InvariantCulture));
        }

        public short GetOriginalInt16Value(string settingName)
        {
            IBasicParameter setting = GetOriginalSetting(settingName) as IBasicParameter;
            return setting.TextValue.AsShort();
        }

        public short GetTargetInt16Value(string settingName)
        {
            IBasicParameter setting = GetTargetSetting(GetTargetDescriptor(new ParameterName(settingName)), false) as IBasicParameter;
            return setting.TextValue.AsShort();
        }

        /// <summary>
        /// Each integer setter formats with the invariant culture, so for example 1234 becomes
        /// "1234" with no group separators.
        /// </summary>
        public void SetValue(string settingName, short value)
        {
            SetValue(settingName, value.ToString(CultureInfo.InvariantCulture));
        }

        public int GetOriginalInt32Value(string settingName)
        {
            IBasicParameter setting = GetOriginalSetting(settingName) as IBasicParameter;
            return setting.TextValue.AsInt();
        }

        public int GetTargetInt32Value(string settingName)
        {
            IBasicParameter setting = GetTargetSetting(GetTargetDescriptor(new ParameterName(settingName)), false) as IBasicParameter;
            return setting.TextValue.AsInt();
        }

        public void SetValue(string settingName, int value)
        {
            SetValue(settingName, value.ToString(CultureInfo.InvariantCulture));
        }

        public byte GetOriginalUInt8Value(string settingName)
        {
            IBasicParameter setting = GetOriginalSetting(settingName) as IBasicParameter;
            return setting.TextValue.AsByte();
        }

        public byte GetTargetUInt8Value(string settingName)
        {
            IBasicParameter setting = GetTargetSetting(GetTargetDescriptor(new ParameterName(settingName)), false) as IBasicParameter;
            return setting.TextValue.AsByte();
        }

        /// <summary>
        /// A byte such as 200 is written as "200".
        /// </summary>
        public void SetValue(string settingName, byte value)
        {
            SetValue(settingName, value.ToString(CultureInfo.InvariantCulture));
        }

        public ushort GetOriginalUInt16Value(string settingName)
        {
            IBasicParameter setting = GetOriginalSetting(settingName) as IBasicParameter;
            return setting.TextValue.AsUShort();
        }

        public ushort GetTargetUInt16Value(string settingName)
        {
            IBasicParameter setting = GetTargetSetting(GetTargetDescriptor(new ParameterName(settingName)), false) as IBasicParameter;
            return setting.TextValue.AsUShort();
        }

        public void SetValue(string settingName, ushort value)
        {
            SetValue(settingName, value.ToString(CultureInfo.InvariantCulture));
        }

        public uint GetOriginalUInt32Value(string settingName)
        {
            IBasicParameter setting = GetOriginalSetting(settingName) as IBasicParameter;
            return setting.TextValue.AsUInt();
        }

        public uint GetTargetUInt32Value(string settingName)
        {
            IBasicParameter setting = GetTargetSetting(GetTargetDescriptor(new ParameterName(settingName)), false) as IBasicParameter;
            return setting.TextValue.AsUInt();
        }

        /// <summary>
        /// A uint such as 4000000000 is written as "4000000000"; it is validated against the target
        /// setting's rules, not the source's.
        /// </summary>
        public void SetValue(string settingName, uint value)
        {
            SetValue(settingName, value.ToString(CultureInfo.InvariantCulture));
        }

        public float GetOriginalFloat32Value(string settingName)
        {
            IBasicParameter setting = GetOriginalSetting(settingName) as IBasicParameter;
            return setting.TextValue.AsFloat();
        }

        public float GetTargetFloat32Value(string settingName)
        {
            IBasicParameter setting = GetTargetSetting(GetTargetDescriptor(new ParameterName(settingName)), false) as IBasicParameter;
            return setting.TextValue.AsFloat();
        }

        /// <summary>
        /// The "r" round-trip format produces text that parses back to the same float, for example
        /// 0.1f gives "0.1".
        /// </summary>
        public void SetValue(string settingName, float value)
        {
            SetValue(settingName, value.ToString("r", CultureInfo.InvariantCulture));
        }
        
        /// <summary>
        /// Fixed-point values are exchanged as decimal and read through AsDecimal.
        /// </summary>
        public decimal GetOriginalFixed16x16Value(string settingName)
        {
            IBasicParameter setting = GetOriginalSetting(settingName) as IBasicParameter;
            return setting.TextValue.AsDecimal();
        }

        public decimal GetTargetFixed16x16Value(string settingName)
        {
            IBasicParameter setting = GetTargetSetting(GetTargetDescriptor(new ParameterName(settingName)), false) as IBasicParameter;
            return setting.TextValue.AsDecimal();
        }

        /// <summary>
        /// Invariant formatting keeps a period as the decimal separator, so 1.5m is written as
        /// "1.5".
        /// </summary>
        public void SetValue(string settingName, decimal value)
        {
            SetValue(settingName, value.ToString(CultureInfo.InvariantCulture));
        }

        public string GetOriginalStringValue(string settingName)
        {
            IBasicParameter setting = GetOriginalSetting(settingName) as IBasicParameter;
            return setting.TextValue.AsString();
        }

        public string GetTargetStringValue(string settingName)
        {
            IBasicParameter setting = GetTargetSetting(GetTargetDescriptor(new ParameterName(settingName)), false) as IBasicParameter;
            return setting.TextValue.AsString();
        }

        /// <summary>
        /// The string is stored unchanged as the TextValue and must still pass ValidateValue.
        /// </summary>
        public void SetStringValue(string settingName, string value)
        {
            SetValue(settingName, value);
        }

        /// <summary>
        /// Enumerated values are handled as their text form, read in the same way as string values.
        /// </summary>
        public string GetOriginalEnumeratedValue(string settingName)
        {
            IBasicParameter setting = GetOriginalSetting(settingName) as IBasicParameter;
            return setting.TextValue.AsString();
        }

        public string GetTargetEnumeratedValue(string settingName)
        {
            IBasicParameter setting = GetTargetSetting(GetTargetDescriptor(new ParameterName(settingName)), false) as IBasicParameter;
            return setting.TextValue.AsString();
        }

        /// <summary>
        /// The enumerated text is written the same way as a string and must be a value the target
        /// setting accepts.
        /// </summary>
        public void SetEnumeratedValue(string settingName, string value)
        {
            SetValue(settingName, value);
        }
        #endregion
    }
}
