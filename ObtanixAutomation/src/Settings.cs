/*
 * Wraps a settings file bound to a SID document so values can be set by name and then turned into
 * raw address/value pairs for merging into a programming file. One constructor builds a new file
 * from SID groups; the other reads an existing file and rejects it unless its version is supported
 * and it matches the SID. The setters format each value as invariant-culture text, find its
 * descriptor in the SID and its parameter in the file, then validate and write it.
 * GetMergeEnumerator checks the programming file's SID identifier and then encodes every
 * addressable setting in the SID's byte order. A tray icon shown while the object is alive offers
 * a menu item that disposes it.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.SettingsConversion;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Automation.Properties;
using Obtanix.Settings;
using Obtanix.Utility;

#endregion

namespace Obtanix.Automation
{
    /// <summary>
    /// Represents a ToolKit change settings (.wst) file.
    /// </summary>
    public class Settings : IDisposable, ISettingsWrite1
    {
        #region Setting Change AddressValuePairs

        /// <summary>
        /// One encoded setting for merging: the device address from the SID descriptor and the
        /// bytes to place there, in the byte order chosen by GetMergeEnumerator.
        /// </summary>
        public struct AddressValuePair
        {
            public uint Address;
            public byte[] Value;

            public AddressValuePair(uint address, byte[] value)
            {
                Address = address;
                Value = value;
            }
        }

        #endregion

        #region Static Members

        /// <summary>
        /// Tooltip text of the tray icon created in SetupNotifyIcon.
        /// </summary>
        internal const string Text = "ToolKit Automation - Creating Settings File";

        #endregion

        #region Private Members

        // Format to use with float and double when converting to TextValue
        private static readonly string RoundTripFormat = "r";

        /// <summary>
        /// The open file that the setters, SaveToFile and AddSettings all work through; it is null
        /// after Dispose.
        /// </summary>
        private SettingsFile _settingsFile;
        /// <summary>
        /// Supplies the parameter descriptors, the byte order and the identifier address and value
        /// used by the compatibility check.
        /// </summary>
        private ISidDocument _sidDocument;
        /// <summary>
        /// Tray icon kept for the life of this object and released in Dispose.
        /// </summary>
        private NotifyIcon _notifyIcon;

        #endregion

        #region Constructors

        /// <summary>
        /// Used for building a settings file from scratch.
        /// </summary>
        /// <param name="sidDocument"></param>
        /// <param name="groups"></param>
        internal Settings(ISidDocument sidDocument, ICollection<GroupDescriptor> groups)
        {
            SetupNotifyIcon();
            _sidDocument = sidDocument;
            // The new file starts from the given SID groups, and values are then changed through
            // the setters.
            _settingsFile = new SettingsFile(_sidDocument, groups);
        }

        /// <summary>
        /// Used for working with an existing settings file.
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="sidDocument"></param>
        internal Settings(string filePath, ISidDocument sidDocument)
        {
            SetupNotifyIcon();
            _settingsFile = new SettingsFile(filePath);
            // The file is read at once so its version and compatibility can be checked before the
            // object is returned.
            _settingsFile.Read();

            // An unsupported version throws InvalidOperationException from the constructor; the
            // trace line names the path.
            if (!SettingsFile.IsSupportedVersion(_settingsFile.Version))
            {
                System.Diagnostics.Trace.WriteLine("Settings file version is not supported in " + filePath, "Settings");
                throw new InvalidOperationException("Settings file version is not supported");
            }

            _sidDocument  = sidDocument; 

            // A file that does not match this SID is rejected here rather than later when settings
            // are merged.
            if (!_settingsFile.IsCompatibleWith(_sidDocument))
            {
                System.Diagnostics.Trace.WriteLine(string.Format("Settings file {0} and SID document are not compatible", filePath), "Settings");
                throw new InvalidOperationException("The settings file and SID document are not compatible");
            }
        }
        private void SetupNotifyIcon()
        {            
            // The icon is visible as soon as it is created, and its only menu item calls Dispose,
            // which closes the file and removes the icon.
            _notifyIcon = new NotifyIcon()
                {
                    Icon = Resources.ToolKit,
                    Visible = true,
                    Text = Settings.Text
                };

            _notifyIcon.ContextMenu = new ContextMenu(new MenuItem[] { new MenuItem(
                    "&Close Settings File",
                    (sender,e) => { Dispose(); }) });

        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Closes the settings file.
        /// </summary>
        public void Dispose()
        {
            // Each resource is released and set to null, so a second call, for example from the
            // tray menu after user code has already disposed, does nothing.
            if (_settingsFile != null)
            {
                _settingsFile.Dispose();
                _settingsFile = null;
            }

            if (_notifyIcon != null)
            {
                _notifyIcon.Dispose();
                _notifyIcon = null;
            }

            _sidDocument = null;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Saves the current parameter set to the specified file.
        /// </summary>
        /// <param name="filePath"></param>
        /// <exception cref="ArgumentException">
        /// In the event the settings file cannot be saved.
        /// </exception>
        public void SaveToFile(string filePath)
        {
            // Save reports failure through a callback, and the message is captured so it can be
            // thrown as an exception. Only a failure reported before Save returns is seen by the
            // check below.
            string saveFailure = null;
            // Setting the path on the file means any later save also goes to this path.
            _settingsFile.FilePath = filePath;
            _settingsFile.Save(
                () => { },
                failure => saveFailure = failure,
                null);
            
            if (saveFailure != null)
            {
                throw new ArgumentException("Save Failed: " + saveFailure);
            }
        }

        /// <summary>
        /// Determines if the settings file is compatible with a program file.
        /// </summary>
        /// <param name="getSidIdentifier"></param>
        /// <returns></returns>
        public bool IsCompatibleProgrammingFile(Func<uint, string> getSidIdentifier)
        {
            string error;
            // Delegates to the private overload; the error text, or null when compatible, goes to
            // the trace output.
            bool ret = this.IsCompatibleProgrammingFile(getSidIdentifier, out error);
            System.Diagnostics.Trace.WriteLine(error, "Settings.IsCompatibleWithProgramFile");
            return ret;
        }

        /// <summary>
        /// Gets the settings value data for changing the values of the settings objects.
        /// </summary>
        /// <param name="getSidIdentifier"></param>
        /// <returns></returns>
        public IEnumerator<AddressValuePair> GetMergeEnumerator(Func<uint, string> getSidIdentifier)
        {
            string error;
            // The identifier is checked before anything is encoded, so a programming file for
            // another SID throws a plain Exception carrying the reason.
            if (!IsCompatibleProgrammingFile(getSidIdentifier, out error))
            {
                throw new Exception(error);
            }

            List<AddressValuePair> addressValuePairs = new List<AddressValuePair>();
            // The SID's byte-order flag is inverted because AddSettings takes a little-endian
            // flag: a SID that stores the most significant byte first yields false, so values are
            // encoded big-endian.
            AddSettings(addressValuePairs, !_sidDocument.IsMostSignificantByteFirst);
            // All pairs are built into a list before the enumerator is returned.
            return addressValuePairs.GetEnumerator();
        }

        #endregion

        #region Private Methods

        private bool IsCompatibleProgrammingFile(Func<uint, string> getSidIdentifier, out string error)
        {
            // The SID must declare where its identifier is stored; without that address the check
            // fails at once.
            error = (_sidDocument.IdentifierAddress.HasValue == false) ? "The SID does not have an address for the SID identifier" : null;

            if (error == null)
            {
                // The callback receives that address and must return the identifier text found
                // there. The comparison is an exact string match, so an identifier of 42 matches
                // "42" but not " 42".
                string identifier = getSidIdentifier(_sidDocument.IdentifierAddress.Value);
                error = (_sidDocument.Identifier.ToString().Equals(identifier)) ? null :
                    "Programming file SID identifier ("
                    + identifier + ") does not match SID ("
                    + _sidDocument.Identifier + ").";
            }

            return error == null;
        }

        private IParameterDescriptor GetDescriptor(string settingName)
        {
            ParameterName name = new ParameterName(settingName);
            // If the lookup gives null or something that is not an IParameterDescriptor, the
            // method throws.
            IParameterDescriptor descriptor = _sidDocument.ParameterDescriptors[name] as IParameterDescriptor;

            if (descriptor == null)
            {
                throw new Exception("Setting descriptor not found: " + settingName); // this is not ok, throw
            }
            return descriptor;
        }

        private IParameter GetSetting(IParameterDescriptor descriptor)
        {
            // The descriptor's name selects the matching parameter in the file; a setting known to
            // the SID but absent from the file throws.
            IParameter param = _settingsFile.GetIParameter(descriptor.Name);
            if (param == null)
            {
                throw new Exception("Setting not found: " + descriptor.Name.DisplayName); // this is not ok, throw
            }
            return param;
        }

        private void ValidateAndSetValue(IParameter setting, TextValue value)
        {
            IBasicParameter basicSetting = setting as IBasicParameter;
            // Only basic parameters can be set through the setters; any other kind throws.
            if (!(setting is IBasicParameter))
            {
                throw new Exception("Setting is not a supported type: " + setting.Name.DisplayName);//this is not ok, throw
            }

            // The text is checked against the parameter's own rules before writing, so a value it
            // rejects throws instead of being stored.
            if (!basicSetting.IsValidValue(value))
            {
                throw new Exception(String.Format("Value {0} is not valid for setting {1}.", value, setting.Name.DisplayName));
            }
            basicSetting.WriteValue(value, null, null);
        }

        #endregion

        #region Setting Methods

        public void SetValue(string settingName, bool value)
        {
            IParameter setting = GetSetting(GetDescriptor(settingName));
            // Each typed setter formats with the invariant culture so the text does not depend on
            // the machine's locale; a bool becomes "True" or "False".
            ValidateAndSetValue(setting, new TextValue(value.ToString(System.Globalization.CultureInfo.InvariantCulture)));
        }

        public void SetValue(string settingName, Int16 value)
        {
            IParameter setting = GetSetting(GetDescriptor(settingName));
            ValidateAndSetValue(setting, new TextValue(value.ToString(System.Globalization.CultureInfo.InvariantCulture)));
        }

        public void SetValue(string settingName, Int32 value)
        {
            IParameter setting = GetSetting(GetDescriptor(settingName));
            ValidateAndSetValue(setting, new TextValue(value.ToString(System.Globalization.CultureInfo.InvariantCulture)));
        }

        public void SetValue(string settingName, Byte value)
        {
            IParameter setting = GetSetting(GetDescriptor(settingName));
            ValidateAndSetValue(setting, new TextValue(value.ToString(System.Globalization.CultureInfo.InvariantCulture)));
        }

        public void SetValue(string settingName, UInt16 value)
        {
            IParameter setting = GetSetting(GetDescriptor(settingName));
            ValidateAndSetValue(setting, new TextValue(value.ToString(System.Globalization.CultureInfo.InvariantCulture)));
        }

        public void SetValue(string settingName, UInt32 value)
        {
            IParameter setting = GetSetting(GetDescriptor(settingName));
            ValidateAndSetValue(setting, new TextValue(value.ToString(System.Globalization.CultureInfo.InvariantCulture)));
        }

        public void SetValue(string settingName, float value)
        {
            IParameter setting = GetSetting(GetDescriptor(settingName));
            // Floats use the round-trip format so the text parses back to the same float, which
            // default formatting does not guarantee.
            ValidateAndSetValue(setting, new TextValue(value.ToString(RoundTripFormat, System.Globalization.CultureInfo.InvariantCulture)));
        }

        public void SetValue(string settingName, decimal value)
        {
            IParameter setting = GetSetting(GetDescriptor(settingName));
            // The invariant culture always uses a period as the decimal separator.
            ValidateAndSetValue(setting, new TextValue(value.ToString(System.Globalization.CultureInfo.InvariantCulture)));
        }

        public void SetValue(string settingName, System.DateTime value)
        {
            IParameter setting = GetSetting(GetDescriptor(settingName));
            // The invariant culture's general format puts the month before the day and uses a
            // 24-hour time.
            ValidateAndSetValue(setting, new TextValue(value.ToString(System.Globalization.CultureInfo.InvariantCulture)));
        }

        public void SetStringValue(string settingName, string value)
        {
            IParameter setting = GetSetting(GetDescriptor(settingName));
            // Strings pass through unformatted; whether they are acceptable is left to the
            // parameter's IsValidValue.
            ValidateAndSetValue(setting, new TextValue(value));
        }

        public void SetEnumeratedValue(string settingName, string value)
        {
            IParameter setting = GetSetting(GetDescriptor(settingName));
            // Enumerated values are written as the given text, and the same validity check rejects
            // text the parameter does not accept.
            ValidateAndSetValue(setting, new TextValue(value));
        }
        #endregion

        #region Add to PropertySetCollection

        /// <summary>
        /// Gets the settings and adds name value pair tuples to the collection object.
        /// </summary>
        /// <param name="addressValuePairs">The collection to add to.</param>
        /// <param name="isLittleEndian">Flag for byte order used when encoding the values.</param>
        private void AddSettings(ICollection<AddressValuePair> addressValuePairs, bool isLittleEndian)
        {
            // Walks every parameter in the file and dispatches on its kind; parameters of any
            // other kind add no pair.
            foreach (IParameter param in _settingsFile)
            {
                if (param is IBasicParameter)
                {
                    AddBasicParameter((IBasicParameter)param, addressValuePairs, isLittleEndian);
                }
                else if (param is IArrayParameter)
                {
                    AddArrayParameter((IArrayParameter)param, addressValuePairs, isLittleEndian);
                }
                else if (param is LookupTableParameter)
                {
                    AddLookupTableParameter((LookupTableParameter)param, addressValuePairs, isLittleEndian);
                }
            }
        }

        private void AddBasicParameter(IBasicParameter parameter, ICollection<AddressValuePair> addressValuePairs, bool isLittleEndian)
        {
            // Parameters whose descriptor is marked IsDerived add no pair.
            if (parameter.Descriptor.IsDerived)
            {
                return;
            }

            // A setting with no device address is traced and skipped rather than failing the whole
            // merge.
            if (!parameter.Descriptor.Address.HasValue)
            {
                System.Diagnostics.Trace.WriteLine("No address for " + parameter.Name + " in SID.", "Settings.GetMergeEnumerator Error");
                return;
            }

            // A fresh stream for each parameter keeps each pair to that parameter's bytes, encoded
            // by its data-type descriptor in the requested byte order.
            MemoryDataStream dataStream = new MemoryDataStream(isLittleEndian, true);
            parameter.Descriptor.DataTypeDescriptor.WriteValueToStream(parameter.TextValue, dataStream);
            addressValuePairs.Add(new AddressValuePair(parameter.Descriptor.Address.Value, dataStream.EncodedData));
        }

        private void AddLookupTableParameter(LookupTableParameter lookupTableParam, ICollection<AddressValuePair> addressValuePairs, bool isLittleEndian)
        {
            // Only arrays of the table whose descriptor is marked as a setting are merged; the
            // others are left out.
            foreach (IArrayParameter arrayParam in lookupTableParam.Value.Arrays)
            {
                if (arrayParam.Descriptor.IsSetting)
                {
                    AddArrayParameter(arrayParam, addressValuePairs, isLittleEndian);
                }
            }
        }

        /// <summary>
        /// Encodes each array element through the array descriptor's UserToDevice
        /// conversion and adds the encoded data with the array's address.
        /// </summary>
        /// <param name="arrayParam"></param>
        /// <param name="addressValuePairs"></param>
        /// <param name="isLittleEndian"></param>
        private void AddArrayParameter(IArrayParameter arrayParam, ICollection<AddressValuePair> addressValuePairs, bool isLittleEndian)
        {
            // As with basic parameters, an array with no address is traced and skipped.
            if (!arrayParam.Descriptor.Address.HasValue)
            {
                System.Diagnostics.Trace.WriteLine("No address for " + arrayParam.Name + " in SID.", "Settings.GetMergeEnumerator Error");
                return;
            }

            MemoryDataStream dataStream = new MemoryDataStream(isLittleEndian, true);
            // Unlike AddBasicParameter, each element passes through UserToDevice before it is
            // written. All elements go in order into one stream, so three two-byte elements become
            // six bytes starting at the array's address.
            IArrayDescriptor arrayDescriptorDevice = (IArrayDescriptor) arrayParam.Descriptor.DataTypeDescriptor;
            Array.ForEach
                    (
                        arrayParam.TextValue.Elements,
                        delegate(TextValue value)
                        {
                            arrayDescriptorDevice.WriteValueToStream
                                (
                                    arrayDescriptorDevice.UserToDevice(value),
                                    dataStream
                                );
                        }
                    );

            addressValuePairs.Add(new AddressValuePair(arrayParam.Descriptor.Address.Value, dataStream.EncodedData));
        }

        #endregion
    }
}
