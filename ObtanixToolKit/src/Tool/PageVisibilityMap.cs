/*
 * Holds, for one parameter, a table from each possible value text to whether a page is shown, plus
 * an else entry for enumerations and a value-unavailable entry. A map is built fresh from a
 * descriptor, rebuilt from an older map when the descriptor changes, or restored from a stored
 * document. A restored map has its legacy keys renamed once the document has finished loading.
 * GetVisibleValue and ValueUnavailableValue read the table.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Obtanix.DataAccess.Serialization;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.Tool
{
    [Serializable]
    public class PageVisibilityMap : ISerializable
    {
        #region Constants

        /// <summary>
        /// Filled with the stale value text, the parameter name and the page display name, in that
        /// order, by the rebuilding constructor.
        /// </summary>
        private const string SpecificationChangedDataTypeChangedMessage =
            "The parameter value {0} no longer exists for {1}. " +
            "Page visibility configuration has been modified for page {2}.";

        // For migrated maps
        private const string LegacyValueUnavailableIdentifier = "VisCtrlInactive";
        private const string LegacyElseIdentifier = "Else";

        /// <summary>
        /// These are the key names that DeserializationFinished renames the legacy keys to.
        /// </summary>
        private const string ValueUnavailableIdentifier = "<Value Unavailable>";
        public const string ElseIdentifier = "<Else>";

        #endregion

        /// <summary>
        /// Every entry starts visible. For a Boolean parameter the keys are the texts of true and
        /// false, with no else entry. For an enumeration with elements A and B the keys are A, B,
        /// the else key and the unavailable key, all true. Any other data type throws
        /// ArgumentException.
        /// </summary>
        public PageVisibilityMap(ParameterDescriptor parameterDescriptor)
        {
            ParameterDescriptor = parameterDescriptor;
            ValueMap = new Dictionary<string, bool>();

            if (!((ParameterDescriptor.DataTypeDescriptor is EnumeratedIntegerDescriptor) || (ParameterDescriptor.DataTypeDescriptor is BooleanDescriptor)))
            {
                throw new ArgumentException("The data type for the parameter is not supported.");
            }

            if (ParameterDescriptor.DataTypeDescriptor is BooleanDescriptor)
            {
                ValueMap.Add(true.ToString(), true);
                ValueMap.Add(false.ToString(), true);
            }
            else
            {
                foreach (var enumerationElement in ((EnumeratedIntegerDescriptor)(ParameterDescriptor.DataTypeDescriptor)).Enumeration.Elements)
                {
                    // Dictionary.Add throws ArgumentException if two elements give the same text.
                    ValueMap.Add(enumerationElement.ToString(), true);
                }
                ValueMap.Add(ElseIdentifier, true);
            }

            // Map always contains unavailable value in addition to the others
            ValueMap.Add(ValueUnavailableIdentifier, true);
        }

        /// <summary>
        /// Starts from a default map for the new descriptor, then copies each setting whose key
        /// still exists, while new keys stay visible. A key missing from the new descriptor is
        /// dropped, and it is reported only when a report sink is given, using the page name from
        /// the PagesViewModel service.
        /// </summary>
        public PageVisibilityMap(ParameterDescriptor parameterDescriptor, PageVisibilityMap originalMap, IUserMessages specificationChangedReport, IServiceProvider serviceProvider, Guid pageGuid)
            : this(parameterDescriptor)
        {
            foreach (var key in originalMap.ValueMap.Keys)
            {
                if (ValueMap.ContainsKey(key))
                {
                    // If the original enum value is still there, use that value.
                    ValueMap[key] = originalMap.ValueMap[key];
                }
                else if (specificationChangedReport != null)
                {
                    // If it is no longer there, report it.
                    var pageViewModel = (PagesViewModel)serviceProvider.GetService(typeof(PagesViewModel));
                    specificationChangedReport.AddMessage(String.Format(
                        SpecificationChangedDataTypeChangedMessage,
                        key,
                        parameterDescriptor.Name.ToString(),
                        pageViewModel.GetPage(pageGuid).DisplayName));
                }
            }
        }

        /// <summary>
        /// Reads the same keys GetObjectData writes, so the two must stay in step for stored
        /// documents to load. Legacy keys are migrated only after the whole document is
        /// deserialized, and only when the context carries a DocumentSerializationContext.
        /// </summary>
        public PageVisibilityMap(SerializationInfo info, StreamingContext context)
        {
            var serializationContext = context.Context as DocumentSerializationContext;
            if (serializationContext != null)
            {
                serializationContext.DeserializationFinished += DeserializationFinished;
            }

            ParameterDescriptor = (ParameterDescriptor)info.GetValue("<ParameterDescriptor>k__BackingField", typeof(ParameterDescriptor));
            ValueMap = (Dictionary<string, bool>)info.GetValue("<ValueMap>k__BackingField", typeof(Dictionary<string, bool>));
        }

        #region ISerializable Members

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("<ParameterDescriptor>k__BackingField", ParameterDescriptor);
            info.AddValue("<ValueMap>k__BackingField", ValueMap);
        }

        #endregion

        /// <summary>
        /// Moves each legacy entry's visibility to its current key and removes the old key; maps
        /// without legacy keys are left as they are.
        /// </summary>
        private void DeserializationFinished(DocumentSerializationContext context)
        {
            // Migrate dictionary entries from older maps.
            if (ValueMap.ContainsKey(LegacyValueUnavailableIdentifier))
            {
                ValueMap.Add(ValueUnavailableIdentifier, ValueMap[LegacyValueUnavailableIdentifier]);
                ValueMap.Remove(LegacyValueUnavailableIdentifier);
            }
            if (ValueMap.ContainsKey(LegacyElseIdentifier))
            {
                ValueMap.Add(ElseIdentifier, ValueMap[LegacyElseIdentifier]);
                ValueMap.Remove(LegacyElseIdentifier);
            }
        }

        public ParameterDescriptor ParameterDescriptor { get; private set; }

        public Dictionary<string, bool> ValueMap { get; private set; }

        /// <summary>
        /// Reads the unavailable entry directly, so a map without it throws KeyNotFoundException.
        /// </summary>
        public bool ValueUnavailableValue
        {
            get
            {
                return ValueMap[ValueUnavailableIdentifier];
            }
        }

        /// <summary>
        /// An exact text match wins, then the else entry: an enumeration map asked for C with no C
        /// key returns the else setting. Boolean maps have no else entry, so an unknown text throws
        /// ArgumentException.
        /// </summary>
        public bool GetVisibleValue(string value)
        {
            // Find the mapped visibility value.

            if (ValueMap.ContainsKey(value))
            {
                return ValueMap[value];
            }
            else
            {
                if (ValueMap.ContainsKey(ElseIdentifier))
                {
                    return ValueMap[ElseIdentifier];
                }
                else
                {
                    throw new ArgumentException("Value was not found in value map");
                }
            }
        }
    }
}
