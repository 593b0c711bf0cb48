/*
 * Builds the metadata for one event-status parameter, either from its element in a SID XML file or
 * from a serialization stream, and answers lookups about its attributes, events and commands. On
 * the XML path, the static Parse builds an instance and stores it by name: ParseAttributes reads
 * the name and the handle attributes, ParseSubElements reads the child elements, and
 * InsertPredefinedAttributes finishes the attribute list. On the stream path, the private
 * constructor accepts several older key layouts, and FinishDeserializing must run afterwards to
 * restore event constants and the predefined columns. Constant attributes take their values by
 * position from each event's Constants list, while variable attributes are numbered separately.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Text;
using System.Xml;
using Obtanix.Utility;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// Metadata describing a Obtanix eventstatus.
    /// </summary>
    [Serializable]
    public sealed class EventStatusDescriptor : IParameterDescriptor, ISerializable
    {
        /// <summary>
        /// The name parameter of this instance.
        /// </summary>
        private ParameterName _name;
        /// <summary>
        /// These are the default names for the two commands built from handle-only data, used when
        /// the XML or the stream gives no CommandName or CommandAllName.
        /// </summary>
        private const string LegacyCommandName = "Reset";
        private const string LegacyCommandAllName = "Reset All";

        /// <summary>
        /// Each of the four properties covers one channel: the main value, the state, the command
        /// and the selector. A null selector property means per-event selection is not available,
        /// as IsSelectionSupported reports.
        /// </summary>
        private CommunicationProperties _communicationProperties;
        private CommunicationProperties _stateCommunicationProperties;
        private CommunicationProperties _commandCommunicationProperties;
        private CommunicationProperties _selectorCommunicationProperties;

        /// <summary>
        /// ParseSecurityElement keeps the write level at or above the read level, whichever order
        /// the Security elements come in.
        /// </summary>
        private int _readSecurityLevel;
        private int _writeSecurityLevel;
        private string _description;
        /// <summary>
        /// After InsertPredefinedAttributes, this holds an ID column and possibly an Event column.
        /// The constant attributes, taken in array order, line up one to one with each event's
        /// Constants entries.
        /// </summary>
        private AttributeDescriptor[] _attributes;
        private EventDescriptor[] _eventDescriptors;
        private CommandDescriptor[] _commands;

        /// <summary>
        /// The schema version is read only in ParseAttributeElement, where it is passed to
        /// DataTypeParser. The two XmlNode fields carry the CommandName and CommandAllName
        /// attributes from ParseAttributes to ParseSubElements, which uses them to name the
        /// commands it builds.
        /// </summary>
        private int _schemaVersion;
        private XmlNode _commandNameAttribute;
        private XmlNode _commandAllNameAttribute;

        /// <summary>
        /// Deserialize an instance of EventStatus from XML.
        /// </summary>
        /// <param name="schemaVersion">Schema version of the containing SID file.</param>
        /// <param name="eventStatusNode">The node in the SID XML file that defines
        /// an EventStatus.</param>
        /// <param name="eventStatusDescriptors">A collection of already deserialized 
        /// EventStatus instances.</param>
        /// <param name="enumerationDescriptors">A collection of already deserialized 
        /// enumerations.</param>
        public static void Parse(
            int schemaVersion,
            XmlNode eventStatusNode,
            IDictionary eventStatusDescriptors,
            Hashtable enumerationDescriptors)
        {
            // An empty prefix makes the stored Name just the element's Name attribute, with its
            // dots doubled.
            Parse(schemaVersion, eventStatusNode, eventStatusDescriptors, enumerationDescriptors, string.Empty);
        }

        /// <summary>
        /// A FormatException from the constructor has already been written to Trace there, so it is
        /// dropped here and the dictionary stays unchanged. Other exceptions are not caught,
        /// including the one IDictionary.Add raises for a name that is already a key.
        /// </summary>
        public static void Parse(int schemaVersion,
            XmlNode eventStatusNode,
            IDictionary eventStatusDescriptors,
            Hashtable enumerationDescriptors,
            string namePrefix)
        {
            try
            {
                var eventStatusDescriptor =
                    new EventStatusDescriptor(schemaVersion, eventStatusNode, enumerationDescriptors, namePrefix);
                eventStatusDescriptors.Add(eventStatusDescriptor.Name, eventStatusDescriptor);
            }
            catch (FormatException)
            {
                // This error has been logged already.
                // Just eat it and don't add to the list.
            }
        }

        /// <summary>
        /// This constructor sets only the attributes, as given. It adds no ID or Event column and
        /// leaves every other field at its default.
        /// </summary>
        public EventStatusDescriptor(List<AttributeDescriptor> attributeDescriptorList)
        {
            _attributes = attributeDescriptorList.ToArray();
        }

        /// <summary>
        /// Deserialize an instance of EventStatus from XML.
        /// </summary>
        /// <param name="schemaVersion">The schema version of the SID file.</param>
        /// <param name="eventStatusNode">The node in the SID XML file that defines
        /// an EventStatus.</param>
        /// <param name="enumerationDescriptors">A collection of already deserialized 
        /// enumerations.</param>
        public EventStatusDescriptor(int schemaVersion, XmlNode eventStatusNode,
            Hashtable enumerationDescriptors, string namePrefix )
        {
            // The version is stored before parsing starts because ParseAttributeElement needs it
            // for every Attribute child.
            _schemaVersion = schemaVersion;
            try
            {
                // The order matters. ParseAttributes sets _name, which Trace messages use, and
                // captures the command-name attributes before ParseSubElements builds commands.
                // InsertPredefinedAttributes needs both the events and the attributes already in
                // place.
                ParseAttributes(eventStatusNode, namePrefix);
                ParseSubElements(eventStatusNode, enumerationDescriptors);
                InsertPredefinedAttributes();
            }
            catch (FormatException e)
            {
                // The message is traced with the descriptor name. The exception is then thrown
                // again so that the static Parse can leave this descriptor out.
                Trace(e.Message);

                throw e;
            }
        }

        /// <summary>
        /// Initializes a new instance of the EventStatus class from serialized data. Do not call.
        /// </summary>
        /// <param name="info"> Serialized data.</param>
        /// <param name="context"> Serialization context.</param>
        private EventStatusDescriptor(
            SerializationInfo info,
            StreamingContext context)
        {
            // In every layout the name, the security levels, the description and the event array
            // are required. The other fields come from whichever key set the stream holds.
            _name = (ParameterName)info.GetValue("_name", typeof (ParameterName));

            // Newer streams store whole CommunicationProperties objects. Older ones store only the
            // numeric handles, which are wrapped here with the two other constructor arguments
            // null.
            if (info.Exists("_communicationProperties"))
            {
                _communicationProperties = (CommunicationProperties)info.GetValue("_communicationProperties", typeof(CommunicationProperties));
                _stateCommunicationProperties = (CommunicationProperties)info.GetValue("_stateCommunicationProperties", typeof(CommunicationProperties));
            }
            else
            {
                _communicationProperties=new CommunicationProperties(info.GetUInt32("_handle"),null,null);
                _stateCommunicationProperties=new CommunicationProperties(info.GetUInt32("_stateHandle"), null, null);
            }
            _readSecurityLevel = info.GetInt32("_readSecurityLevel");
            _writeSecurityLevel = info.GetInt32("_writeSecurityLevel");
            _description = info.GetString("_description");

			// Three stream layouts are handled: one with no _attributes that uses the reset-handle
			// names, one with _attributes and plain handles, and the current one with
			// communication-property objects. When _attributes is missing, _attributes stays null
			// here and InsertPredefinedAttributes starts it empty.
			if( info.Exists("_attributes") )
            {
                // The presence of _commandCommunicationProperties marks the current layout, the
                // one GetObjectData writes.
                if (info.Exists("_commandCommunicationProperties"))
                {
                    _attributes = (AttributeDescriptor[])info.GetValue("_attributes", typeof(AttributeDescriptor[]));
                    _commandCommunicationProperties = (CommunicationProperties)info.GetValue("_commandCommunicationProperties", typeof(CommunicationProperties));
                    _selectorCommunicationProperties = (CommunicationProperties)info.GetValue("_selectorCommunicationProperties", typeof(CommunicationProperties));
                }
                else
                {
                    _attributes = (AttributeDescriptor[])info.GetValue("_attributes", typeof(AttributeDescriptor[]));
                    _commandCommunicationProperties=new CommunicationProperties(info.GetUInt32("_commandHandle"),null,null);
                    _selectorCommunicationProperties = new CommunicationProperties(info.GetUInt32("_selectorHandle"), null, null);
                }
			}
            else
            {
                // The oldest layout uses the reset-prefixed handle keys, and both properties are
                // always created here.
                _commandCommunicationProperties = new CommunicationProperties(info.GetUInt32("_resetCommandHandle"), null, null);
                _selectorCommunicationProperties = new CommunicationProperties(info.GetUInt32("_resetSelectorHandle"), null, null);
            }

            // In the two older layouts the command property is always non-null at this point, so
            // those streams always end up with commands built from the handles.
            if (info.Exists("_commands"))
            {
                _commands = (CommandDescriptor[])info.GetValue("_commands", typeof (CommandDescriptor[]));
            }
            else if (_commandCommunicationProperties != null)
            {
                // This mirrors ParseSubElements. With a selector, a per-event command that uses
                // the selector comes first; an all-events command always follows. For example, a
                // stream with a selector handle and no _commandName gives ["Reset" with AlwaysUse,
                // "Reset All" with Legacy], both with the legacy invoke value and a boolean data
                // type.
                var commands = new List<CommandDescriptor>();
                if (_selectorCommunicationProperties != null)
                {
                    commands.Add(new CommandDescriptor(CommandDescriptor.LegacyInvokeValue,
                        info.Exists("_commandName") ? info.GetString("_commandName") : LegacyCommandName,
                        CommandDescriptor.SelectorType.AlwaysUse, true ));
                }
                commands.Add(new CommandDescriptor(CommandDescriptor.LegacyInvokeValue,
                    info.Exists("_commandAllName") ? info.GetString("_commandAllName") : LegacyCommandAllName,
                    CommandDescriptor.SelectorType.Legacy, true));
                _commands = commands.ToArray();
            }
            // There is no fallback for the events. Each EventDescriptor reads its own old or new
            // keys in its own serialization constructor.
            _eventDescriptors = (EventDescriptor[])info.GetValue("_eventDescriptors", typeof(EventDescriptor[]));
        }

        /// <summary>
        /// Resolve any references after deserialization and set up arrays for fast access.
        /// </summary>
        /// <param name="context">Streaming context deserialization state.</param>
        public void FinishDeserializing(StreamingContext context)
        {
            // The events must finish first, because a restored legacy name adds a leading
            // constant, and InsertPredefinedAttributes compares constant counts against the first
            // event. For example, an event with LegacyName "Overheat" and constants ["3"], under
            // one constant attribute, becomes ["Overheat","3"]; an Event column is then added, and
            // validation sees 2 and 2.
            foreach (var eventDescriptor in _eventDescriptors)
            {
                eventDescriptor.FinishDeserializing(context);
            }

            // For streams without _attributes, this call turns the null array into an empty one
            // before adding the columns.
            InsertPredefinedAttributes();
        }

        /// <summary>
        /// Populate a SerializationInfo instance with data.
        /// </summary>
        /// <param name="info">The SerializationInfo instance to populate.</param>
        /// <param name="context">The serialization context describing the destination.</param>
        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public void GetObjectData(
            SerializationInfo info,
            StreamingContext context)
        {
            // Only the current layout is ever written, so a round trip takes the first branch of
            // every check in the private constructor. The ID and Event columns written here are
            // found by name on reload and are not added twice.
            info.AddValue("_name", _name);
            info.AddValue("_communicationProperties", _communicationProperties);
            info.AddValue("_stateCommunicationProperties", _stateCommunicationProperties);
            info.AddValue("_commandCommunicationProperties", _commandCommunicationProperties);
            info.AddValue("_selectorCommunicationProperties", _selectorCommunicationProperties);

            info.AddValue("_readSecurityLevel", _readSecurityLevel);
            info.AddValue("_writeSecurityLevel", _writeSecurityLevel);
            info.AddValue("_description", _description);
            info.AddValue("_attributes", _attributes);
            info.AddValue("_eventDescriptors", _eventDescriptors);
            info.AddValue("_commands", _commands);
        }

        /// <summary>
        /// Name of the SID component metadata instance.
        /// </summary>
        /// <remarks>
        /// This field is the unique identifier of this metadata and must be 
        /// the same as the name in the Sid XML file! Use it to cross-reference metadata instances.
        /// </remarks>
        public ParameterName Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public bool SupportsTextSearch
        {
            // This descriptor always reports that it has no text search.
            get { return false; }
        }

        public CommunicationProperties CommunicationProperties
        {
            get { return _communicationProperties; }
            set { _communicationProperties = value; }
        }

        public CommunicationProperties StateCommunicationProperties
        {
            get { return _stateCommunicationProperties; }
        }

        public CommunicationProperties CommandCommunicationProperties
        {
            get { return _commandCommunicationProperties; }
        }

        public CommunicationProperties SelectorCommunicationProperties
        {
            get { return _selectorCommunicationProperties; }
        }

        /// <summary>
        /// Selection depends only on whether a selector property was parsed or restored.
        /// </summary>
        public bool IsSelectionSupported { get { return _selectorCommunicationProperties!=null; } }

        /// <summary>
        /// Gets the Security level of this instance.
        /// </summary>
        /// <remarks>Security level of the EventStatus.
        /// </remarks>
        public int ReadSecurityLevel
        {
            get { return _readSecurityLevel; }
        }

        /// <summary>
        /// Gets the Security level of this instance.
        /// </summary>
        /// <remarks>Security level of the EventStatus.
        /// </remarks>
        public int WriteSecurityLevel
        {
            get { return _writeSecurityLevel; }
        }

        public string Description
        {
            get { return _description; }
        }

        public bool IsHidden { get { return false; } }

        public AttributeDescriptor[] Attributes
        {
            get { return _attributes; }
        }

        public EventDescriptor[] Events
        {
            get { return _eventDescriptors; }
        }

        public CommandDescriptor[] Commands
        {
            get { return _commands; }
        }

        /// <summary>
        /// Every field takes part in the check. The three arrays are compared element by element
        /// through ArrayEquals, which also requires the same array type and the same length.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == this)
                return true;
            var other = obj as EventStatusDescriptor;
            return other != null && 
                Equals(_name ,other._name) &&
                Equals(_communicationProperties, other._communicationProperties) &&
                Equals(_stateCommunicationProperties, other._stateCommunicationProperties) &&
                Equals(_commandCommunicationProperties, other._commandCommunicationProperties) &&
                Equals(_selectorCommunicationProperties, other._selectorCommunicationProperties) &&
                _readSecurityLevel == other._readSecurityLevel && 
                _writeSecurityLevel == other._writeSecurityLevel &&
                string.Equals(_description, other._description) && 
                ArrayEquals(_commands, other._commands) &&
                ArrayEquals(_attributes, other._attributes ) && 
                ArrayEquals(_eventDescriptors, other._eventDescriptors);
        }

        public override int GetHashCode()
        {
            // Only the name is hashed. That is enough for consistency, because equal instances
            // always have equal names.
            return _name.GetHashCode();
        }

        /// <summary>
        /// The position of the requested attribute among the constant attributes alone is the index
        /// into the event's Constants. For example, with attributes [ID var, Event const, Severity
        /// const, Value var], Severity gives index 1 and so Constants[1]. The method returns null
        /// for a variable attribute or an unknown name.
        /// </summary>
        public TextValue ConstantAttributeValue(int eventIdentifier, IEventAttributeDescriptor attribute)
        {
            int constantsIndex = 0;
            foreach (var attributeDescriptor in _attributes)
            {
                if (!attributeDescriptor.IsConstant) continue;
                if (attributeDescriptor.Name.Equals(attribute.Name))
                {
                    return GetConstantValue(eventIdentifier, constantsIndex);
                }
                ++constantsIndex;
            }
            return null;
        }

        /// <summary>
        /// This is a linear search over events by Identifier. It returns null when no event has
        /// that identifier and builds a new TextValue on each hit.
        /// </summary>
        private TextValue GetConstantValue(int eventIdentifier, int index)
        {
            foreach (var eventDescriptor in _eventDescriptors)
            {
                if (eventDescriptor.Identifier.Equals(eventIdentifier))
                {
                    return new TextValue((eventDescriptor.Constants[index]));
                }
            }
            return null;
        }

        /// <summary>
        /// This counts only non-constant attributes. With [ID var, Event const, Severity const,
        /// Value var], ID gives 0 and Value gives 1. It returns -1 when the attribute is constant
        /// or not found.
        /// </summary>
        public int IndexOfVariableAttribute(IEventAttributeDescriptor attribute)
        {
            int variableIndex = 0;
            foreach (var attributeDescriptor in _attributes)
            {
                if (attributeDescriptor.IsConstant) continue;
                if (attributeDescriptor.Name.Equals(attribute.Name))
                {
                    return variableIndex;
                }
                ++variableIndex;
            }
            return -1;
        }

        /// <summary>
        /// The result is the number of Constants entries that every event must have, as
        /// ValidateConstantAttributes enforces.
        /// </summary>
        private int GetConstantAttributeCount()
        {
            int count = 0;
            foreach (var attributeDescriptor in _attributes)
            {
                if (attributeDescriptor.IsConstant) ++count ;
            }
            return count;
        }

        /// <summary>
        /// Each command carries an invoke value, a display name and a rule for how Execute uses the
        /// selector.
        /// </summary>
        [Serializable]
        public class CommandDescriptor
        {
            /// <summary>
            /// The legacy invoke value is given to every command built from handle-only data. The
            /// selector value 0 is what Execute passes for a Legacy command instead of an event id.
            /// </summary>
            internal const byte LegacyInvokeValue = 0x01;
            internal const int LegacyCommandAllSelector = 0;

            /// <summary>
            /// In Execute, Legacy makes one call with selector 0, NeverUse calls beginCommand once,
            /// and AlwaysUse makes one call per event id.
            /// </summary>
            public enum SelectorType
            {
                Legacy,
                AlwaysUse,
                NeverUse,
            }

            private readonly byte _invokeValue;
            private readonly string _name;
            private readonly bool _isLegacy;
            /// <summary>
            /// This default applies only to the XML constructor when the element has no Selector
            /// attribute. The other constructors always overwrite it.
            /// </summary>
            private readonly SelectorType _selectorType = SelectorType.AlwaysUse;

            public CommandDescriptor(byte invokeValue, string name, SelectorType selectorType)
            {
                _invokeValue = invokeValue;
                _name = name;
                _selectorType = selectorType;
            }

            /// <summary>
            /// isLegacy is set only through this overload. It changes only DataTypeDescriptor and
            /// is not part of Equals.
            /// </summary>
            public CommandDescriptor(byte invokeValue, string name, SelectorType selectorType, bool isLegacy)
                : this(invokeValue, name, selectorType)
            {
                _isLegacy = isLegacy;
            }

            /// <summary>
            /// Only Name, InvokeValue and Selector are accepted, and any other attribute throws
            /// FormatException. A Selector of "NotUsed" maps to NeverUse, and every other Selector
            /// value maps to Legacy.
            /// </summary>
            public CommandDescriptor(XmlNode commandElement)
            {
                foreach (XmlAttribute attribute in commandElement.Attributes)
                {
                    if (attribute.Name.Equals("Name"))
                    {
                        _name = attribute.Value;
                    }
                    else if (attribute.Name.Equals("InvokeValue"))
                    {
                        _invokeValue = XmlConvert.ToByte(attribute.Value);
                    }
                    else if (attribute.Name.Equals("Selector"))
                    {
                        _selectorType = attribute.Value.Equals("NotUsed")
                            ? SelectorType.NeverUse
                            : SelectorType.Legacy;
                    }
                    else
                    {
                        throw new FormatException(string.Format("Unexpected attribute ({0})", attribute.Name));
                    }
                }
                // Both a missing InvokeValue and an explicit 0 leave _invokeValue at 0, so both
                // are rejected here along with a blank name.
                if ( string.IsNullOrWhiteSpace(_name) || _invokeValue == 0)
                {
                    throw new FormatException("Missing attribute in Command");
                }
                // Together with the previous check, this limits the value to 1 through 127. For
                // example, "200" parses as a byte but is rejected here.
                if (_invokeValue > 0x7F)
                {
                    throw new FormatException("Invoke value is too large");
                }
            }

            public string Name
            {
                get { return _name; }
            }

            public TextValue InvokeValue
            {
                // The value is returned as decimal text; the legacy value gives "1".
                get { return new TextValue(_invokeValue.ToString()); }
            }

            public IDataTypeDescriptor DataTypeDescriptor
            {
                // A new descriptor instance is created on every read: a boolean one for commands
                // built from handles, and an unsigned integer one for commands read from Command
                // elements.
                get
                {
                    if (_isLegacy)
                    {
                        return new BooleanDescriptor(8);
                    }
                    return new IntegerDescriptor(8, false);
                }
            }

            public bool IsCommandAll
            {
                // Both Legacy and NeverUse count as all-events commands, because neither uses
                // individual event ids.
                get { return _selectorType != SelectorType.AlwaysUse;}
            }

            public void Execute(
                Action<CommandDescriptor, int> command, 
                Action<CommandDescriptor> beginCommand, 
                int[] eventIds)
            {
                // With Legacy, eventIds is ignored and one call is made with
                // LegacyCommandAllSelector.
                if (_selectorType == SelectorType.Legacy)
                {
                    command.Invoke(this, LegacyCommandAllSelector);
                }
                else if (_selectorType == SelectorType.NeverUse)
                {
                    // With NeverUse, only beginCommand runs, and command is never invoked.
                    beginCommand.Invoke(this);
                }
                else
                {
                    // With AlwaysUse, command runs once per id in the given order, and an empty
                    // array makes no calls.
                    foreach (var eventId in eventIds)
                    {
                        command.Invoke(this, eventId);
                    }
                }
            }

            public override bool Equals(object obj)
            {
                var other = obj as CommandDescriptor;
                if (other == null) return false;
                // Name, invoke value and selector type decide equality, while _isLegacy is
                // ignored.
                return string.Equals(_name, other._name) &&
                    _invokeValue == other._invokeValue &&
                    _selectorType == other._selectorType;
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }
        }

        /// <summary>
        /// Metadata describing a Obtanix EventStatus Attribute.
        /// </summary>
        [Serializable]
        public class AttributeDescriptor : ISerializable, IEventAttributeDescriptor
        {
            /// <summary>
            /// The constant flag decides whether an attribute's value comes from event constants
            /// (ConstantAttributeValue) or has a variable position (IndexOfVariableAttribute).
            /// </summary>
            private string _name;
            private IDataTypeDescriptor _dataTypeDescriptor;
            private string _description;
            private bool _isConstant;

            /// <summary>
            /// The empty constructor serves ParseAttributeElement and the predefined-column
            /// inserts, which fill the properties afterwards.
            /// </summary>
            public AttributeDescriptor()
            {
                
            }

            /// <summary>
            /// Gets or sets the unescaped display name of the component. 
            /// </summary>
            public string Name
            {
                get { return _name; }
                set { _name = value; }
            }

            /// <summary>
            /// Gets or sets the descriptive textual description of the component.
            /// </summary>
            public string Description
            {
                get { return _description; }
                set { _description = value; }
            }

            /// <summary>
            /// Gets or sets the metadata describing the components of this data type.
            /// </summary>
            public IDataTypeDescriptor DataTypeDescriptor
            {
                get { return _dataTypeDescriptor; }
                set { _dataTypeDescriptor = value; }
            }

            /// <summary>
            /// Gets or sets whether the attribute is constant.
            /// </summary>
            public bool IsConstant
            {
                get { return _isConstant; }
                set { _isConstant = value; }
            }

            /// <summary>
            /// Initializes a new instance of the AttributeDescriptor class from serialized
            /// data.
            /// </summary>
            /// <param name="info">Serialized data.</param>
            /// <param name="context">Serialization context.</param>
            protected AttributeDescriptor(
                SerializationInfo info,
                StreamingContext context)
            {
                try
                {
                    // Name may have been written as a plain string or as a ParameterName. The cast
                    // failure sends the second form to the catch, which keeps its escaped name.
                    _name = (string)info.GetValue("Name", typeof (string));
                }
                catch (InvalidCastException)
                {
                    // support deserialization of v4.0R7 and earlier format SID files.
                    var parameterName = (ParameterName)info.GetValue("Name", typeof(ParameterName));
                    _name = parameterName.EscapedName;
                }
                // Streams without _isConstant leave the flag false, so each such attribute counts
                // as variable.
                if (info.Exists("_isConstant"))
                {
                    _isConstant = info.GetBoolean("_isConstant");
                }
                // The value is read as object and cast to the interface, so any concrete data type
                // descriptor can be restored.
                _dataTypeDescriptor = (IDataTypeDescriptor) info.GetValue("DataTypeDescriptor", typeof (object));
                _description = info.GetString("Description");
            }

            /// <summary>
            /// Populate a SerializationInfo instance with data.
            /// </summary>
            /// <param name="info">The SerializationInfo instance to populate.</param>
            /// <param name="context">The serialization context describing the destination.</param>
            [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
            public void GetObjectData(
                SerializationInfo info,
                StreamingContext context)
            {
                // The name is always written as a string, so reloading this data takes the first
                // branch of the serialization constructor.
                info.AddValue("Name", _name);
                info.AddValue("DataTypeDescriptor", _dataTypeDescriptor);
                info.AddValue("Description", _description);
                info.AddValue("_isConstant", _isConstant);
                
            }

            public override bool Equals(object obj)
            {
                var other = obj as AttributeDescriptor;
                if (other == null) return false;
                // This compares the data type descriptors with their own Equals, together with
                // name, description and constant flag.
                return string.Equals(_name, other._name) &&
                    _dataTypeDescriptor.Equals(other._dataTypeDescriptor) &&
                    string.Equals(_description, other._description) &&
                    _isConstant == other._isConstant;
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }
        }

        [Serializable]
        public class EventDescriptor : ISerializable
        {
            /// <summary>
            /// The constants are ordered strings that line up with the constant attributes of the
            /// owning descriptor. LegacyName is never written by GetObjectData.
            /// </summary>
            private int _identifier;
            private readonly List<string> _constants = new List<string>();
            private readonly string _description;

            [NonSerialized]
            internal string LegacyName;

            /// <summary>
            /// The given constants are copied into the list in order.
            /// </summary>
            internal EventDescriptor(int identifier, string[] constants, string description)
            {
                _identifier = identifier;
                _description = description;
                _constants.AddRange(constants);
            }

            /// <summary>
            /// Identifier is required, and a Name attribute is kept as LegacyName. Any other
            /// attribute throws FormatException.
            /// </summary>
            public EventDescriptor(XmlNode eventElement)
            {
                XmlNode identifierAttribute = null;
                // Support old file format
                string nameAttributeText = null;

                foreach (XmlAttribute attribute in eventElement.Attributes)
                {
                    if (attribute.Name.Equals("Identifier"))
                    {
                        identifierAttribute = attribute;
                    }
                    else if (attribute.Name.Equals("Name"))
                    {
                        // support for v4.0R7 and earlier file format
                        nameAttributeText = attribute.Value;
                    }
                    else
                    {
                        throw new FormatException(string.Format("Unexpected attribute ({0})", attribute.Name));
                    }
                }

                if (identifierAttribute == null)
                {
                    throw new FormatException("missing event identifier");
                }
                // Text that is not a valid integer makes XmlConvert throw a FormatException.
                _identifier = XmlConvert.ToInt32(identifierAttribute.Value);

                // Child elements are appended in document order. For example, <Constants>1
                // 2</Constants> followed by <Constant>High temp</Constant> gives ["1","2","High
                // temp"]. Any other child, including an XML comment node, throws.
                foreach (XmlNode element in eventElement.ChildNodes)
                {
                    if (element.Name.Equals("Constants"))
                    {
                        // The split is on single spaces, so each constant here contains no space,
                        // and doubled spaces produce empty entries.
                        _constants.AddRange(element.InnerText.Split(' '));
                    }
                    else if (element.Name.Equals("Constant"))
                    {
                        // A single Constant element keeps its whole text, spaces included.
                        _constants.Add(element.InnerText);
                    }
                    else if (element.Name.Equals("Description"))
                    {
                        _description = element.InnerText;
                    }
                    else
                    {
                        throw new FormatException(string.Format("Unsupported Element ({0}) in Event ({1})",
                                                                element.Name, _identifier));
                    }
                }

                LegacyName = nameAttributeText;
                // The legacy name becomes the first constant, which is later matched to the Event
                // column.
                InsertLegacyNameConstant();
            }

            /// <summary>
            /// Initializes a new instance of the EventDescriptor class from serialized data. Do not call.
            /// </summary>
            /// <param name="info"> Serialized data.</param>
            /// <param name="context"> Serialization context.</param>
            protected EventDescriptor(SerializationInfo info, StreamingContext context)
            {
                // Old and new streams use different key names, so each helper below scans all
                // entries rather than asking for one key. Identifier and constants are required,
                // description defaults to empty, and LegacyName is null when no Name key exists.
                _identifier = DeserializedIdentifier(info);
                _constants = DeserializedConstants(info);
                _description = DeserializedDescription(info);
                LegacyName = DeserializedLegacyEventName(info);
            }

            private static int DeserializedIdentifier(SerializationInfo info)
            {
                var e = info.GetEnumerator();
                while (e.MoveNext())
                {
                    var element = e.Current;
                    if (element.Name.Equals("_identifier") || element.Name.Equals("Identifier"))
                    {
                        return (int)element.Value;
                    }
                }
                throw new SerializationException("missing event identifier");
            }

            private static List<string> DeserializedConstants(SerializationInfo info)
            {
                var e = info.GetEnumerator();
                while (e.MoveNext())
                {
                    var element = e.Current;
                    if (element.Name.Equals("_constants") || element.Name.Equals("Constants"))
                    {
                        // The stored array is copied into a new list, which
                        // InsertLegacyNameConstant may later prepend to.
                        return new List<string>(((string[])element.Value));
                    }
                }
                throw new SerializationException("missing event constants");
            }

            private static string DeserializedDescription(SerializationInfo info)
            {
                var e = info.GetEnumerator();
                while (e.MoveNext())
                {
                    var element = e.Current;
                    if (element.Name.Equals("_description") || element.Name.Equals("Description"))
                    {
                        return (string)element.Value;
                    }
                }
                return String.Empty;
            }

            private static string DeserializedLegacyEventName(SerializationInfo info)
            {
                var e = info.GetEnumerator();
                while (e.MoveNext())
                {
                    var element = e.Current;
                    if (element.Name.Equals("Name"))
                    {
                        // A stored null name becomes the empty string, so FinishDeserializing will
                        // still insert a leading empty constant.
                        if (element.Value == null)
                        {
                            return string.Empty;
                        }
                        if (element.Value is ParameterName)
                        {
                            // Old streams may hold a ParameterName here, and its escaped form is
                            // used as the constant text.
                            return ((ParameterName)element.Value ).EscapedName;
                        }
                        return ((string)element.Value);
                    }
                }
                return null;
            }

            /// <summary>
            /// Resolve any references after deserialization and set up arrays for fast access.
            /// </summary>
            /// <param name="context">Streaming context deserialization state.</param>
            public void FinishDeserializing(StreamingContext context)
            {
                // This must run before the owning descriptor's InsertPredefinedAttributes, which
                // depends on the constant count.
                InsertLegacyNameConstant();
            }

            /// <summary>
            /// Populate a SerializationInfo instance with data.
            /// </summary>
            /// <param name="info">The SerializationInfo instance to populate.</param>
            /// <param name="context">The serialization context describing the destination.</param>
            [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
            public void GetObjectData(
                SerializationInfo info,
                StreamingContext context)
            {
                // No Name is written, and the constants already include any inserted legacy name.
                // On reload LegacyName is null, so nothing is inserted a second time.
                info.AddValue("_identifier", _identifier);
                info.AddValue("_constants", _constants.ToArray());
                info.AddValue("Description", _description);
            }

            public int Identifier { get { return _identifier; } }

            /// <summary>
            /// Each read returns a new array copy, so changes to it do not reach the descriptor.
            /// </summary>
            public string[] Constants { get { return _constants.ToArray(); } }

            public string Description { get { return _description; } }

            public override bool Equals(object obj)
            {
                var other = obj as EventDescriptor;
                if (other == null) return false;
                // Constants are compared element by element through ArrayEquals on fresh copies.
                return Identifier == other.Identifier  && 
                    String.Equals(Description,other.Description) &&
                    ArrayEquals(Constants, other.Constants);
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }

            private void InsertLegacyNameConstant()
            {
                // Repeated calls are harmless: the name is inserted only when it is not already
                // the first constant. For example, "Overheat" with ["1"] becomes ["Overheat","1"],
                // and a second call leaves that unchanged.
                if (LegacyName == null) return;
                if (_constants.Count == 0 || !_constants[0].Equals(LegacyName))
                {
                    _constants.Insert(0, LegacyName);
                }
            }
        }

        /// <summary>
        /// Unlike the nested descriptors, this traces unknown attributes and goes on instead of
        /// throwing. Only Name is required.
        /// </summary>
        private void ParseAttributes(XmlNode eventStatusNode, string namePrefix)
        {
            XmlNode nameAttribute = null;
            XmlNode handleAttribute = null;
            XmlNode stateHandleAttribute = null;
            XmlNode resetCommandHandleAttribute = null;
            XmlNode resetSelectorHandleAttribute = null;

            foreach (XmlAttribute attribute in eventStatusNode.Attributes)
            {
                if (attribute.Name.Equals("Name"))
                {
                    nameAttribute = attribute;
                }
                else if (attribute.Name.Equals("Handle"))
                {
                    handleAttribute = attribute;
                }
                else if (attribute.Name.Equals("StateHandle"))
                {
                    stateHandleAttribute = attribute;
                }
                else if (attribute.Name.Equals("ResetCommandHandle") || attribute.Name.Equals("CommandHandle"))
                {
                    // The old and new spellings fill the same slot, and the later attribute in the
                    // element wins.
                    resetCommandHandleAttribute = attribute;
                }
                else if (attribute.Name.Equals("ResetSelectorHandle") || attribute.Name.Equals("SelectorHandle"))
                {
                    resetSelectorHandleAttribute = attribute;
                }
                else if (attribute.Name.Equals("CommandName"))
                {
                    _commandNameAttribute = attribute;
                }
                else if (attribute.Name.Equals("CommandAllName"))
                {
                    _commandAllNameAttribute = attribute;
                }
                else
                {
                    Trace(String.Format("Unexpected attribute ({0})", attribute.Name));
                }
            }

            if (nameAttribute == null)

            {
                throw new FormatException("Missing attributes");
            }
            
            string localName = nameAttribute.Value;
            // Only the local name has its dots doubled; the prefix is used as given. For example,
            // "Pump.A" with prefix "Line1." gives "Line1.Pump..A".
            localName = localName.Replace(".", "..");
            _name = new ParameterName(namePrefix + localName);

            // The handle-attribute form is read only when Handle is present, and the selector
            // handle is optional. Properties from child elements are parsed later and replace
            // these.
            if (handleAttribute != null)
            {
                _communicationProperties = new CommunicationProperties(XmlConvert.ToUInt32(handleAttribute.Value), null, null);
                _stateCommunicationProperties = new CommunicationProperties(XmlConvert.ToUInt32(stateHandleAttribute.Value), null, null);
                _commandCommunicationProperties = new CommunicationProperties(XmlConvert.ToUInt32(resetCommandHandleAttribute.Value), null, null);
                if (resetSelectorHandleAttribute != null)
                {
                    _selectorCommunicationProperties = new CommunicationProperties(XmlConvert.ToUInt32(resetSelectorHandleAttribute.Value), null, null);
                }
            }

        }

        /// <summary>
        /// Each child is dispatched by name, and unknown children are traced but not rejected.
        /// Repeated elements overwrite earlier ones, except Attribute and Event, which accumulate.
        /// </summary>
        private void ParseSubElements(XmlNode eventStatusNode, Hashtable enumerationDescriptors)
        {
            var eventNodes = new List<EventDescriptor>();
            var attributes = new List<AttributeDescriptor>();
            foreach (XmlNode node in eventStatusNode.ChildNodes)
            {
                if (node.Name.Equals("Attribute"))
                {
                    ParseAttributeElement(node, attributes, enumerationDescriptors);
                    continue;
                }

                if (node.Name.Equals("Event"))
                {
                    eventNodes.Add(new EventDescriptor(node));
                    continue;
                }

                if (node.Name.Equals("Security"))
                {
                    ParseSecurityElement(node);
                    continue;
                }

                if (node.Name.Equals("Description"))
                {
                    _description = node.InnerText;
                    continue;
                }

                if (node.Name.Equals("CommunicationProperties"))
                {
                    _communicationProperties = CommunicationProperties.Parse(node);
                    continue;
                }

                if (node.Name.Equals("StateCommunicationProperties"))
                {
                    _stateCommunicationProperties = CommunicationProperties.Parse(node);
                    continue;
                }

                if (node.Name.Equals("CommandCommunicationProperties"))
                {
                    _commandCommunicationProperties = CommunicationProperties.Parse(node);
                    continue;
                }

                if (node.Name.Equals("SelectorCommunicationProperties"))
                {
                    _selectorCommunicationProperties = CommunicationProperties.Parse(node);
                    continue;
                }

                if (node.Name.Equals("Commands"))
                {
                    ParseCommandsElement(node);
                    continue;
                }

                Trace(string.Format("Unsupported Element ({0})", node.Name));
            }

            // At least one Event and one Attribute are required. This is checked before the ID and
            // Event columns are added, so the predefined columns alone do not count.
            if (eventNodes.Count < 1 || attributes.Count < 1)
            {
                throw new FormatException("Missing Event/Attribute elements");
            }

            // The main and state properties may come from Handle attributes or from elements, but
            // one of the two sources must supply each.
            if (_communicationProperties == null)
            {
                throw new FormatException("Missing CommunicationProperties element");
            }

            if (_stateCommunicationProperties == null)
            {
                throw new FormatException("Missing StateCommunicationProperties elements");
            }

            _eventDescriptors = eventNodes.ToArray();
            // Taken after the loop, so an Attribute placed after the last Event is included too.
            _attributes = attributes.ToArray();

            // Commands are built here only when a command channel is known and no Commands element
            // set _commands. For example, command and selector handles with CommandName="Clear"
            // give ["Clear" with AlwaysUse, "Reset All" with Legacy].
            if (_commandCommunicationProperties != null && _commands == null)
            {
                var commands = new List<CommandDescriptor>();
                if (_selectorCommunicationProperties != null)
                {
                    commands.Add(new CommandDescriptor(CommandDescriptor.LegacyInvokeValue,
                        _commandNameAttribute == null ? LegacyCommandName : _commandNameAttribute.Value,
                        CommandDescriptor.SelectorType.AlwaysUse, true ));
                }
                commands.Add(new CommandDescriptor(CommandDescriptor.LegacyInvokeValue,
                    _commandAllNameAttribute == null ? LegacyCommandAllName : _commandAllNameAttribute.Value,
                    CommandDescriptor.SelectorType.Legacy, true));
                _commands = commands.ToArray();

            }
        }

        /// <summary>
        /// CommunicationProperties children replace any command or selector properties set by
        /// earlier attributes or elements. Error children are skipped, and any error from a Command
        /// element stops the whole parse.
        /// </summary>
        private void ParseCommandsElement(XmlNode commandsNode)
        {
            var commands = new List<CommandDescriptor>();
            foreach (XmlNode node in commandsNode.ChildNodes)
            {
                if (node.Name.Equals("CommunicationProperties"))
                {
                    _commandCommunicationProperties = CommunicationProperties.Parse(node);
                }
                else if (node.Name.Equals("SelectorCommunicationProperties"))
                {
                    _selectorCommunicationProperties = CommunicationProperties.Parse(node);
                }
                else if (node.Name.Equals("Command"))
                {
                    commands.Add(new CommandDescriptor(node));
                }
                else if (node.Name.Equals("Error"))
                {
                    // Ignore
                }
                else
                {
                    Trace(string.Format("Unsupported Element ({0})", node.Name));
                }
            }

            // The command channel may come from this element or from anything parsed before it,
            // but one must exist.
            if (_commandCommunicationProperties == null)
            {
                throw new FormatException("Missing Commands CommunicationProperties element");
            }
            if (commands.Count == 0)
            {
                throw new FormatException("Missing Command element");
            }

            // A non-null _commands stops ParseSubElements from building legacy commands.
            _commands = commands.ToArray();
        }

        /// <summary>
        /// Name and IsConst are required. The first child node is always taken as the data type,
        /// and later children may only be Description.
        /// </summary>
        private void ParseAttributeElement(XmlNode attributeElement, IList attributes, Hashtable enumerationDescriptors)
        {
            XmlNode nameAttribute = null;
            XmlNode isConst = null;

            foreach (XmlAttribute attribute in attributeElement.Attributes)
            {
                if (attribute.Name.Equals("Name"))
                {
                    nameAttribute = attribute;
                }
                else if (attribute.Name.Equals("IsConst"))
                {
                    isConst = attribute;
                }
                else
                {
                    Trace(string.Format("Unexpected attribute ({0}) in Attribute", attribute.Name));
                }
            }

            if (nameAttribute == null || isConst == null)
            {
                throw new FormatException("Missing attributes in Attribute");
            }

            var attributeDescriptor = new AttributeDescriptor();
            attributeDescriptor.Name = nameAttribute.Value;

            if (attributeElement.ChildNodes.Count < 1)
            {
                throw new FormatException(string.Format("Missing data type element in Attribute ({0})",
                    attributeDescriptor.Name));
            }

            // A null result from the data type parser is treated as an invalid type and reported
            // with the child's name.
            attributeDescriptor.DataTypeDescriptor = new DataTypeParser(_schemaVersion, enumerationDescriptors)
                .ParseDataType(attributeElement.FirstChild, true);
            if (attributeDescriptor.DataTypeDescriptor == null)
            {
                throw new FormatException(string.Format("Invalid data type ({0}) in Attribute ({1})",
                    attributeElement.FirstChild.Name, attributeDescriptor.Name));
            }

            foreach (XmlNode node in attributeElement.ChildNodes)
            {
                // The first child was already used as the data type, so it is skipped here even if
                // it is named Description.
                if (node == attributeElement.FirstChild)
                {
                    continue;
                }

                else if (node.Name.Equals("Description"))
                {
                    attributeDescriptor.Description = node.InnerText;
                    continue;
                }

                Trace(string.Format("Unsupported Element ({0}) in Attribute ({1})", node.Name, attributeDescriptor.Name));
            }

            // The value is lowercased before parsing, so "True" and "TRUE" are both accepted as
            // true. This is read last, after the data type has already been checked.
            attributeDescriptor.IsConstant = XmlConvert.ToBoolean(isConst.Value.ToLower());
            attributes.Add(attributeDescriptor);
        }

        /// <summary>
        /// A missing Level leaves 0, and a missing Operation leaves an empty string, which reaches
        /// the default case and is only traced.
        /// </summary>
        private void ParseSecurityElement(XmlNode securityNode)
        {
            string operation = string.Empty;
            int level = 0;

            foreach (XmlAttribute attribute in securityNode.Attributes)
            {
                if (attribute.Name.Equals("Operation"))
                {
                    operation = attribute.Value;
                }
                else if (attribute.Name.Equals("Level"))
                {
                    level = XmlConvert.ToInt32(attribute.Value);
                }
                else
                {
                    Trace(String.Format("Unexpected security attribute ({0})", attribute.Name));
                }
            }

            switch (operation)
            {
                case "Read":
                    // Reading never raises the write level above what a later Write element could
                    // lower. For example, Write 2 then Read 5 ends with read 5 and write 5.
                    _readSecurityLevel = level;
                    _writeSecurityLevel = Math.Max(_readSecurityLevel, _writeSecurityLevel);
                    return;
                case "Write":
                    // The write level is clamped to at least the read level. For example, Read 5
                    // then Write 2 ends with write 5.
                    _writeSecurityLevel = Math.Max(_readSecurityLevel, level);
                    return;
                default:
                    Trace(String.Format("Unsupported Security Operation ({0})", operation));
                    break;
            }
        }

        private void Trace(string message)
        {
            // The descriptor name is included in the message. Before ParseAttributes sets the
            // name, that part formats as empty.
            System.Diagnostics.Trace.WriteLine(string.Format("{0} in EventStatus ({1}) in SID file.", message, _name), "SID Parser");
        }

        private static bool ArrayEquals(IList a1, IList a2)
        {
            // Two nulls, or the same instance, count as equal.
            if (ReferenceEquals(a1 ,a2)) return true;
            // The runtime types must match, so a string[] never equals a List<string> even with
            // the same items.
            if (a1 == null || a2 == null || a1.GetType() != a2.GetType() || a1.Count != a2.Count) return false;

            for (int i = 0; i < a1.Count; ++i)
            {
                if (!Equals(a1[i],a2[i]))
                {
                    return false;
                }
            }
            return true;
        }

        private void InsertPredefinedAttributes()
        {
            // Only the stream path reaches this with a null array, in the oldest layout.
            if (_attributes == null)
            {
                _attributes = new AttributeDescriptor[0];
            }
            var attributes = new List<AttributeDescriptor>(_attributes);
            InsertIdColumn(attributes);
            // Only the first event is compared: when it has more constants than there are constant
            // attributes, an Event column is added. For example, [Severity const] with constants
            // ["Overheat","2"] becomes [ID, Event, Severity] after both inserts, giving 2
            // constants.
            if (GetConstantAttributeCount() < _eventDescriptors[0].Constants.Length)
            {
                InsertEventColumn(attributes);
            }
            _attributes = attributes.ToArray();
            // This runs after the columns are inserted, so their constant flags count toward the
            // check.
            ValidateConstantAttributes();
        }

        void InsertIdColumn(List<AttributeDescriptor> attributes)
        {
            // The ID column is added only when no attribute is already named ID. It is variable,
            // so inserting it shifts every later variable index by one.
            if (attributes.Find(attribute => attribute.Name.Equals("ID")) == null)
            {
                var attributeDescriptor = new AttributeDescriptor
                {
                    Name = "ID", 
                    IsConstant = false,
                    DataTypeDescriptor = new IntegerDescriptor(16, true)
                };
                attributes.Insert(0, attributeDescriptor);
            }
        }

        void InsertEventColumn(List<AttributeDescriptor> attributes)
        {
            // The Event column is constant and takes index 1, right after ID. That makes it the
            // first constant attribute, so it reads Constants[0], where the legacy name is placed.
            if (attributes.Find(attribute => attribute.Name.Equals("Event")) == null)
            {
                var attributeDescriptor = new AttributeDescriptor
                {
                    Name = "Event", 
                    IsConstant = true,
                    DataTypeDescriptor = StringDescriptor.CreateWithNullInMaxSize(Encoding.Unicode, Int32.MaxValue)
                };
                attributes.Insert(1, attributeDescriptor);
            }
        }

        void ValidateConstantAttributes()
        {
            int constantsCount = GetConstantAttributeCount();
            foreach (var eventDescriptor in _eventDescriptors)
            {
                // Every event must have exactly as many constants as there are constant
                // attributes. On the XML path this error is traced and the descriptor is dropped,
                // and on the stream path it escapes from FinishDeserializing.
                if (eventDescriptor.Constants.Length != constantsCount)
                {
                    var message = string.Format("Incorrect Constants count in Event ({0})", eventDescriptor.Identifier);
                    Trace(message);
                    throw new FormatException(message);
                }
            }
        }
    }
}
