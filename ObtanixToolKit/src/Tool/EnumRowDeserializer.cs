/*
 * Reads a saved enumeration row's settings from a SerializationInfo, adapting to the document
 * version in the DocumentSerializationContext, and writes them back with Serialize in the newest
 * key layout. A null context is treated as the newest format. Older documents defer two values.
 * Versions 30 to 56 park the parameter descriptor in the context for OnDeserialized to turn into
 * IsUnitsSetBySid. Versions 30 and below resolve the enumeration only once the whole document has
 * been read.
 */
using System;
using System.Drawing;
using System.Runtime.Serialization;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Serialization;
using Obtanix.ToolKit.Tool.Serialization;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool
{
    public class EnumRowDeserializer : IParameterRowDeserializer
    {
        private Rectangle _bounds;
        private ToolParameterName _toolParameterName;

        /// <summary>
        /// Leaves every value at its default.
        /// </summary>
        public EnumRowDeserializer()
        {}

        public EnumRowDeserializer(SerializationInfo info, DocumentSerializationContext toolContext, Action<Localize.LocalizedEnumeration> enumChanged)
        {
            _bounds = info.Get<Rectangle>("Bounds");

            // Newer streams hold a ToolParameterName under this key. Older ones hold a bare
            // ParameterName, which is paired with a null device name.
            if (!info.TryGet<ToolParameterName>("_paramName", ref _toolParameterName))
            {
                _toolParameterName = new ToolParameterName((DeviceName)null, info.Get<Sid.Descriptors.ParameterName>("_paramName"));
            }
            UpdateContinuously = info.GetBoolean("_updateContinuously");
            VisibleControlType = info.Get<EnumerationRow.ControlType>("VisibleControlType");
            // For example, version 45 takes the middle branch and stores the descriptor, while
            // version 20 reads neither, so IsUnitsSetBySid stays false.
            if (toolContext == null || toolContext.Version >= 57)
            {
                IsUnitsSetBySid = info.GetBoolean("_isUnitsSetBySid");
            }
            else if (toolContext.Version > 29)
            {
                var parameterDescriptor = info.Get<Sid.Descriptors.ParameterDescriptor>("_parameterDescriptor");
                toolContext.StoreTemporary(parameterDescriptor, this, "_parameterDescriptor");
            }

            if (toolContext == null || toolContext.Version > 30)
            { 
                Identifier = info.Get<Localize.LocalizedString>("_identifier");
                Units = info.Get<Localize.LocalizedString>("_units");
                Enumeration = info.Get<Localize.LocalizedEnumeration>("_enumeration");
            }
            else
            {
                // Reached only with a non-null context at version 30 or below, so toolContext is
                // usable here.
                Identifier = new Localize.LocalizedString(info.GetString("_identifierLabel.Text"));
                Units = new Localize.LocalizedString(info.GetString("Units"));
                var enumDescriptor = info.Get<Sid.Descriptors.EnumerationDescriptor>("_enumDescriptor");
                // The enumeration descriptor is mapped to a LocalizedEnumeration only after
                // deserialization finishes. The caller's enumChanged handler is attached only when
                // a mapping is found.
                toolContext.DeserializationFinished += ctx =>
                {
                    Enumeration = Localize.LocalizedEnumeration.Get(enumDescriptor);
                    if (Enumeration != null)
                    {
                        Enumeration.Changed += enumChanged;
                    }
                };
            }
        }

        public void OnDeserialized(DocumentSerializationContext toolContext)
        {
            // Uses the same 30 to 56 window as the constructor, so the temporary is removed only
            // when it was stored. Units "mm" give true; empty units give false.
            if (toolContext != null && toolContext.Version > 29 && toolContext.Version < 57)
            {
                var paramDescr = toolContext.RemoveTemporary<Sid.Descriptors.ParameterDescriptor>(this, "_parameterDescriptor");
                if (paramDescr != null)
                {
                    IsUnitsSetBySid = !string.IsNullOrEmpty(paramDescr.Units);
                }
            }
        }

        #region Properties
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

        public bool UpdateContinuously { get; internal set; }
        public bool IsUnitsSetBySid { get; internal set; }
        public Localize.LocalizedString Identifier { get; internal set; }
        public Localize.LocalizedString Units { get; internal set; }
        public Localize.LocalizedEnumeration Enumeration { get; internal set; }

        public EnumerationRow.ControlType VisibleControlType { get; internal set; }
        #endregion

        #region IParameterRowDeserializer members

        /// <summary>
        /// Writes the newest key set, so a re-saved row is read by the version 57 and later path.
        /// The older "_identifierLabel.Text", "Units" and "_enumDescriptor" keys are not written.
        /// </summary>
        public void Serialize(SerializationInfo info)
        {
            info.AddValue("_paramName", ToolParameterName);
            info.AddValue("_identifier", Identifier);
            info.AddValue("VisibleControlType", VisibleControlType);
            info.AddValue("_units", Units);
            info.AddValue("Bounds", Bounds);
            info.AddValue("_updateContinuously", UpdateContinuously);
            info.AddValue("_enumeration", Enumeration);
            info.AddValue("_isUnitsSetBySid", IsUnitsSetBySid);
        }

        public Point Location { get { return _bounds.Location; } }
        public Size Size { get { return _bounds.Size; } }
        #endregion
    }
}
