/*
 * Reads a text row's saved settings from SerializationInfo, converting older document layouts on
 * the way, and writes them back under the current keys. The constructor reads each setting by key
 * and picks a branch from toolContext.Version, and a null context is treated as the newest format
 * throughout. Two old layouts can't be finished inside the constructor: the version 13 format
 * converter is applied when the context raises DeserializationFinished, and for versions 29 to 56
 * a parameter descriptor is stashed with StoreTemporary and only consumed by OnDeserialized.
 * OnDeserialized must therefore run after the constructor, with the same context.
 */
using System.Drawing;
using System.Runtime.Serialization;

using Obtanix.DataAccess;
using Obtanix.DataAccess.Serialization;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool.Serialization;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool
{
    public class TextRowDeserializer : IParameterRowDeserializer
    {
        /// <summary>
        /// Backs Bounds, Location and Size; kept as a field so the constructor can patch only its
        /// height.
        /// </summary>
        private Rectangle _bounds;
        private ToolParameterName _toolParameterName;

        public TextRowDeserializer() {}

        /// <summary>
        /// Each version check below treats a null toolContext as the newest layout, so every key is
        /// read directly.
        /// </summary>
        public TextRowDeserializer(SerializationInfo info,
            DocumentSerializationContext toolContext)
        {
            _bounds = info.Get<Rectangle>("Bounds");

            IsBooleanDataType = info.GetBoolean("_isBooleanDataType");
            // Files older than version 17 get a fixed height of 26, while their width and location
            // are kept.
            if (toolContext != null && toolContext.Version < 17)
            {
                _bounds.Height = 26;
            }
            // Gives the property a value before the deferred converter at 268 runs. Boolean rows
            // from version 13 or older keep this default, because that lambda skips them.
            NumberFormat = new NumberFormat();
            if (toolContext == null || toolContext.Version > 13)
            {
                NumberFormat = info.Get<NumberFormat>("_numberFormat");
            }
            else
            {
                var formatConverter = info.Get<Version13FormatClassConverter>("_format");
                // The converter is captured now and applied once the whole document has been read;
                // IsBooleanDataType is already set at 255.
                toolContext.DeserializationFinished += c => {if (!IsBooleanDataType) NumberFormat = formatConverter.NumberFormat; };
            }

            // The key holds either a ToolParameterName or a bare ParameterName; the second is
            // wrapped with a null first argument.
            if (!info.TryGet("_paramName", ref _toolParameterName) )
            {
                _toolParameterName = new ToolParameterName(null, info.Get<ParameterName>("_paramName"));
            }

            UpdateContinuously = info.GetBoolean("_updateContinuously");
            TabIndex = info.GetInt32("TabIndex");
            
            if (toolContext == null || toolContext.Version > 26)
            {
                ShowUpDownButtons = info.Get<SpinEditTextBox.ShowButtons>("_spinEditTextBox.ShowUpDownButtons");
                FastUpdateIncrement = info.GetUInt32("_spinEditTextBox.FastUpdateIncrement");
                SlowUpdateIncrement = info.GetUInt32("_spinEditTextBox.SlowUpdateIncrement");
            }
            else
            {
                // Up to version 26 this was a bool: true maps to Both and false to None. Both
                // increments then take the fixed defaults 10 and 1.
                var oldFormat = info.GetBoolean("_spinEditTextBox.ShowUpDownButtons");
                ShowUpDownButtons = oldFormat ? SpinEditTextBox.ShowButtons.Both : SpinEditTextBox.ShowButtons.None;
                FastUpdateIncrement = 10;
                SlowUpdateIncrement = 1;
            }

            // Version 57 and later read both values directly, versions 29 to 56 stash the
            // descriptor for OnDeserialized, and version 28 and older leave them at null and
            // false.
            if (toolContext == null || toolContext.Version >= 57)
            {
                MaximumPercentageChange = info.Get<uint?>("_maximumPercentageChange");
                IsUnitsSetBySid = info.GetBoolean("_isUnitsSetBySid");
            }
            else if (toolContext.Version > 28)
            {
                var descriptor = info.Get<ParameterDescriptor>(@"_descriptor");
                // Stored under this instance and "_descriptor"; OnDeserialized removes it with the
                // same pair.
                toolContext.StoreTemporary(descriptor, this, "_descriptor");
            }

            if (toolContext == null || toolContext.Version > 30)
            {
                Identifier = info.Get<LocalizedString>("_identifier");
                Units = info.Get<LocalizedString>("_units");
            }
            else
            {
                // Up to version 30 only the plain label text was saved, so it is wrapped in a
                // LocalizedString.
                Identifier = new LocalizedString(info.GetString("_identifierLabel.Text"));
                Units = new LocalizedString(info.GetString("_unitsLabel.Text"));
            }

            // Rows saved before version 36 have no enumeration and get the null enumeration
            // instead.
            if (toolContext == null || toolContext.Version >= 36)
                Enumeration = info.Get<LocalizedEnumeration>("_enumeration");
            else
                Enumeration = LocalizedEnumeration.NullLocalizedEnumeration;

            IsReadOnly = info.GetBoolean("_isReadOnly");
        }

        /// <summary>
        /// The version window matches the else-if branch at 295; outside it, or when no descriptor
        /// was stashed, nothing changes.
        /// </summary>
        public void OnDeserialized(DocumentSerializationContext toolContext)
        {
            // If this file is before version 57, attempt to populate MaximumPercentage and IsUnitswSetBySid from the descriptor.
            if (toolContext != null && toolContext.Version < 57 && toolContext.Version > 28)
            {
                var descriptor = toolContext.RemoveTemporary<ParameterDescriptor>(this, "_descriptor");
                if (descriptor != null)
                {
                    // A data type that is not numeric yields null, which leaves the row with no
                    // percentage limit.
                    MaximumPercentageChange = (descriptor.DataTypeDescriptor as INumericDescriptor)
                        ?.MaximumPercentageChange;
                    IsUnitsSetBySid = !string.IsNullOrEmpty(descriptor.Units);
                }
            }
        }

        /// <summary>
        /// Writes all the keys the newest branches of the constructor read, so the row is always
        /// saved in the current layout.
        /// </summary>
        public void Serialize(SerializationInfo info)
        {
            info.AddValue("_paramName", ToolParameterName);
            info.AddValue("_units", Units);
            info.AddValue("_isUnitsSetBySid", IsUnitsSetBySid);
            info.AddValue("_identifier", Identifier);
            info.AddValue("_updateContinuously", UpdateContinuously);
            info.AddValue("Bounds", Bounds);
            info.AddValue("TabIndex", TabIndex);
            info.AddValue("_numberFormat", NumberFormat);
            info.AddValue("_maximumPercentageChange", MaximumPercentageChange);
            info.AddValue("_isBooleanDataType", IsBooleanDataType);
            info.AddValue("_isReadOnly", IsReadOnly);
            info.AddValue("_spinEditTextBox.ShowUpDownButtons", ShowUpDownButtons);
            info.AddValue("_spinEditTextBox.FastUpdateIncrement", FastUpdateIncrement);
            info.AddValue("_spinEditTextBox.SlowUpdateIncrement", SlowUpdateIncrement);
            info.AddValue("_enumeration", Enumeration);
        }

        public Rectangle Bounds
        {
            get { return _bounds; }
            internal set { _bounds = value; }
        }

        public ToolParameterName ToolParameterName
        {
            get { return _toolParameterName; }
            internal set { _toolParameterName = value; }
        }

        public NumberFormat NumberFormat { get; internal set; }

        public bool IsBooleanDataType { get; internal set; }

        public bool UpdateContinuously { get; internal set; }

        public int TabIndex { get; internal set; }

        public uint SlowUpdateIncrement { get; internal set; }

        public uint FastUpdateIncrement { get; internal set; }

        public uint? MaximumPercentageChange { get; internal set; }

        public bool IsUnitsSetBySid { get; internal set; }

        public LocalizedString Identifier { get; internal set; }

        public LocalizedString Units { get; internal set; }

        public LocalizedEnumeration Enumeration { get; internal set; }

        public bool IsReadOnly { get; internal set; }

        public SpinEditTextBox.ShowButtons ShowUpDownButtons { get; internal set; }

        public Point Location {
            get { return _bounds.Location; }
        }

        public Size Size {
            get { return _bounds.Size; }
        }
    }
}
