using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Text.RegularExpressions;

namespace ObdaFen.Protocols.Dbc
{
    /// <summary>
    /// Represents a .dbc file attribute.
    /// </summary>
    public class DbcAttribute : DependencyObject
    {
        /// <summary>
        /// Regular expression for extracting the attribute name and data from a string in format: BA_ "name" value;
        /// </summary>
        public const string BA_REGEX_FORMAT_NONE_INT = @"BA_[\s]+""(.*)""[\s]+(-?[0-9]+(?:\.[0-9]+)?);";
        /// <summary>
        /// Regular expression for extracting the attribute name and data from a string in format: BA_ "name" "value";
        /// </summary>
        public const string BA_REGEX_FORMAT_NONE_STRING = @"BA_[\s]+""(.*)""[\s]+""(.*)"";";
        /// <summary>
        /// Regular expression for extracting the attribute name, node name, and value from a string in format: BA_ "name" BU_ node value;
        /// </summary>
        public const string BA_REGEX_FORMAT_NODE_INT = @"BA_[\s]+""(.*)""[\s]+BU_[\s]+(.*)[\s]+(-?[0-9]+(?:\.[0-9]+)?);";
        /// <summary>
        /// Regular expression for extracting the attribute name, node name, and value from a string in format: BA_ "name" BU_ node "value";
        /// </summary>
        public const string BA_REGEX_FORMAT_NODE_STRING = @"BA_[\s]+""(.*)""[\s]+BU_[\s]+""(.*)"";";
        /// <summary>
        /// Regular expression for extracting the attribute name, node name, and value from a string in format: BA_ "name" BU_ some_node "value";
        /// </summary>
        public const string BA_REGEX_FORMAT_SPECIFIC_NODE_STRING = @"BA_[\s]+""(.*)""[\s]+BU_[\s]+(.+)[\s]+""(.*)"";";
        /// <summary>
        /// Regular expression for extracting the attribute name, message id, signal name, node name, and value from a string in format: BA_ "name" BO_ id value;
        /// </summary>
        public const string BA_REGEX_FORMAT_MESSAGE_INT_OR_ENUM = @"BA_[\s]+""(.*)""[\s]+BO_[\s]+([0-9]+)[\s]+(-?[0-9]+(?:\.[0-9]+)?);";
        /// <summary>
        /// Regular expression for extracting the attribute name, message id, signal name, node name, and value from a string in format: BA_ "name" SG_ id signal node value;
        /// </summary>
        public const string BA_REGEX_FORMAT_SIGNAL_INT_OR_ENUM = @"BA_[\s]+""(.*)""[\s]+SG_[\s]+([0-9]+)[\s]+(.+)[\s]+(-?[0-9]+(?:\.[0-9]+)?);";
        /// <summary>
        /// Regular expression for extracting the attribute name, message id, signal name, node name, and value from a string in format: BA_ "name" SG_ id signal node value;
        /// </summary>
        public const string BA_REGEX_FORMAT_SIGNAL_STRING = @"BA_[\s]+""(.+)""[\s]+SG_[\s]+([0-9]+)[\s]+(.+)[\s]+""(.*)""[\s]*;";
        /// <summary>
        /// Reference to the defintion of this attribute.
        /// </summary>
        private DbcAttributeDefinition mDefinitionReference = null;
        /// <summary>
        /// Name of the attribute (same as the defintion).
        /// </summary>
        private string mName;
        /// <summary>
        /// Value for the attribute, could be an int or a string value.
        /// </summary>
        private object mValue;
        /// <summary>
        /// Reference to the attributed message.
        /// </summary>
        private DbcMessage mMessageReference;
        /// <summary>
        /// Reference to the attributed signal.
        /// </summary>
        private DbcSignal mSignalReference;
        /// <summary>
        /// Reference to the attributed node
        /// </summary>
        private DbcNode mNodeReference;
        /// <summary>
        /// Reference to the attribute association, could be none, node, message, or signal.
        /// </summary>
        private AttributeAssociation mAssociation;
        /// <summary>
        /// Reference to the attribute type.
        /// </summary>
        private AttributeType mAttributeType;

        /// <summary>
        /// Parses an attribute from a .dbc file string.
        /// </summary>
        /// <param name="text">String containing text to search for an attribute definition in .dbc file format.</param>
        /// <param name="database">Database that contains references to the existing nodes, messages, signals, and attribute defintions.</param>
        /// <returns>Returns the parsed attribute from the provided string or null if no attribute is found. Throws an exception is a format error is encountered.</returns>
        public static DbcAttribute Parse(string text, DbcDatabase database)
        {
            // Ensure the right file type is being parsed.
            if (String.IsNullOrEmpty(text))
                throw new ArgumentException("Cannot parse DbcAttributeDefinition from an empty or nondefined string!");

            // If the string has padding, remove it...
            text = text.Trim();

            // Create temp variables to parse to
            DbcAttributeDefinition definition;
            DbcAttribute attribute;
            DbcNode node;
            DbcMessage message;
            DbcSignal signal;
            string[] contents;
            string name;

            // A pattern match does not guarantee the numbers fit: "3000000000" matches [0-9]+ but
            // int.Parse throws OverflowException for it, and that exception reaches the caller
            // like the FormatException below.
            try
            {
                // Match {BA_ "DEFAULT" value}
                if (Regex.IsMatch(text, BA_REGEX_FORMAT_NONE_INT, RegexOptions.Singleline))
                {
                    // Split contents
                    contents = Regex.Split(text, BA_REGEX_FORMAT_NONE_INT);
                    // This branch keeps the empty pieces, so index 0 is the empty text before the
                    // match: BA_ "BusType" 5; splits to ["", "BusType", "5", ""].
                    name = contents[1];
                    // Attempt to find the definition reference
                    definition = database.AttributeDefinitions.FirstOrDefault(def => def.Name == name && def.AttributionAssociation == AttributeAssociation.None);
                    object value = ParseValue(contents[2]);
                    // Create attribute
                    attribute = new DbcAttribute(name, definition, value, AttributeAssociation.None);
                }
                // Match {BA_ "DEFAULT" value}
                else if (Regex.IsMatch(text, BA_REGEX_FORMAT_NONE_STRING, RegexOptions.Singleline))
                {
                    // Split contents
                    contents = Regex.Match(text, BA_REGEX_FORMAT_NONE_STRING, RegexOptions.Singleline).Groups.Cast<Group>().Skip(1).Select(g => g.Value).ToArray();
                    // The empty pieces before and after the match are not kept, so the name
                    // is at index 0 here and in every branch below.
                    name = contents[0];
                    // Attempt to find the definition reference
                    definition = database.AttributeDefinitions.FirstOrDefault(def => def.Name == name && def.AttributionAssociation == AttributeAssociation.None);
                    // Create attribute
                    attribute = new DbcAttribute(name, definition, contents[1], AttributeAssociation.None);
                }
                // Match {BA_ "attribute" BU_ node node_name value}
                else if (Regex.IsMatch(text, BA_REGEX_FORMAT_NODE_INT, RegexOptions.Singleline))
                {
                    // Split the contents to an array
                    contents = Regex.Split(text, BA_REGEX_FORMAT_NODE_INT).Where(str => !String.IsNullOrWhiteSpace(str)).ToArray();
                    // Order is name, node name, value: BA_ "X" BU_ ECU1 7; gives ["X", "ECU1",
                    // "7"]. If no node has that exact name, the attribute is still returned with a
                    // Node association but is attached to nothing.
                    name = contents[0];
                    // Attempt to acquire node reference
                    node = database.Nodes.FirstOrDefault(nd => nd.Name == contents[1]);
                    // Attempt to acquire definition reference
                    definition = database.AttributeDefinitions.FirstOrDefault(def => def.Name == name && def.AttributionAssociation == AttributeAssociation.Node);
                    // Get value
                    object value = ParseValue(contents[2]);
                    // Create attribute
                    attribute = new DbcAttribute(name, definition, value, AttributeAssociation.Node, node);
                    // Attach attribute to node...
                    if (node != null)
                        node.AddAttribute(attribute);
                }
                // Match {BA_ "attribute" BU_ node_name ""}
                else if (Regex.IsMatch(text, BA_REGEX_FORMAT_NODE_STRING, RegexOptions.Singleline))
                {
                    // Split contents
                    contents = Regex.Match(text, BA_REGEX_FORMAT_NODE_STRING, RegexOptions.Singleline).Groups.Cast<Group>().Skip(1).Select(g => g.Value).ToArray();
                    name = contents[0];
                    // Acquire the defintion reference
                    definition = database.AttributeDefinitions.FirstOrDefault(def => def.Name == name && def.AttributionAssociation == AttributeAssociation.Node);
                    // Find the matching node
                    node = database.Nodes.FirstOrDefault(nd => nd.Name == name);
                    // Create attribute
                    attribute = new DbcAttribute(name, definition, contents[1], AttributeAssociation.Node, node);
                    // Attach attribute to node...
                    if (node != null)
                        node.AddAttribute(attribute);
                }
                // Match {BA_ "attribute" BU_ some_node_name ""}
                else if (Regex.IsMatch(text, BA_REGEX_FORMAT_SPECIFIC_NODE_STRING, RegexOptions.Singleline))
                {
                    // Split contents
                    contents = Regex.Match(text, BA_REGEX_FORMAT_SPECIFIC_NODE_STRING, RegexOptions.Singleline).Groups.Cast<Group>().Skip(1).Select(g => g.Value).ToArray();
                    // BA_ "X" BU_ ECU1 "abc"; gives ["X", "ECU1", "abc"]. This pattern is tried
                    // after NODE_INT, so a node attribute is read as a string only when its value
                    // is quoted.
                    name = contents[0];
                    // Acquire the defintion reference
                    definition = database.AttributeDefinitions.FirstOrDefault(def => def.Name == name && def.AttributionAssociation == AttributeAssociation.Node);
                    // Find the matching node
                    node = database.Nodes.FirstOrDefault(nd => nd.Name == contents[1]);
                    // Create attribute
                    attribute = new DbcAttribute(name, definition, contents[2], AttributeAssociation.Node, node);
                    // Attach attribute to node...
                    if (node != null)
                        node.AddAttribute(attribute);
                }
                // Match {BA_ "attribute" BO_ msg_id value}
                else if (Regex.IsMatch(text, BA_REGEX_FORMAT_MESSAGE_INT_OR_ENUM, RegexOptions.Singleline))
                {
                    // Split contents
                    contents = Regex.Split(text, BA_REGEX_FORMAT_MESSAGE_INT_OR_ENUM).Where(str => !String.IsNullOrWhiteSpace(str)).ToArray();
                    // Grab values
                    name = contents[0];
                    // Get message id. Remove Exended CAN bit...
                    int identifier = (int)(UInt64.Parse(contents[1]) & 0x3FFFFFFF);
                    // Get value
                    object value = ParseValue(contents[2]);
                    // Query message
                    database.Query(identifier, out message);
                    // Acquire the defintion reference
                    definition = database.AttributeDefinitions.FirstOrDefault(def => def.Name == name && def.AttributionAssociation == AttributeAssociation.Message);
                    // Create attribute
                    attribute = new DbcAttribute(name, definition, value, AttributeAssociation.Message, message);
                    // Attach attribute to the message...
                    if (message != null)
                        message.AddAttribute(attribute);
                }
                // Match {BA_ "attribute" SG_ msg_id signal node value}
                else if (Regex.IsMatch(text, BA_REGEX_FORMAT_SIGNAL_INT_OR_ENUM, RegexOptions.Singleline))
                {
                    // Split contents
                    contents = Regex.Split(text, BA_REGEX_FORMAT_SIGNAL_INT_OR_ENUM).Where(str => !String.IsNullOrWhiteSpace(str)).ToArray();
                    // Grab values
                    name = contents[0];
                    // Get message id. Remove Exended CAN bit...
                    int identifier = (int)(UInt64.Parse(contents[1]) & 0x3FFFFFFF);
                    // Order is name, message id, signal name, value: BA_ "X" SG_ 1024 Speed 3;
                    // gives ["X", "1024", "Speed", "3"]. No node name is captured.
                    object attributeValue = ParseValue(contents[3]);
                    // Query the message
                    database.Query(identifier, out message);
                    // Acquire the defintion reference
                    definition = database.AttributeDefinitions.FirstOrDefault(def => def.Name == name && def.AttributionAssociation == AttributeAssociation.Signal);

                    // The lookup uses the masked identifier. 2147484672 (0x80000400) is searched
                    // as 1024 (0x400). The cast to int never overflows because the mask keeps the
                    // value at or below 0x3FFFFFFF.
                    signal = message != null ? message[contents[2]] : null;
                    // Unlike the node and message branches, a signal attribute without a target is
                    // not built. The method returns null, and LoadFile logs that as an ignored
                    // line.
                    if (signal != null)
                    {
                        // Create the attribute
                        attribute = new DbcAttribute(name, definition, attributeValue, AttributeAssociation.Signal, signal);
                        // The signal is the only holder of this attribute. LoadFile caches only
                        // attributes with no association.
                        signal.AddAttribute(attribute);
                    }
                    else
                        return null;
                }
                // Match {BA_ "attribute" SG_ msg_id signal node ""}
                else if (Regex.IsMatch(text, BA_REGEX_FORMAT_SIGNAL_STRING, RegexOptions.Singleline))
                {
                    // BA_ "X" SG_ 1024 Speed "abc"; gives ["X", "1024", "Speed", "abc"]. The value
                    // stays a string, even when its text is numeric.
                    contents = Regex.Match(text, BA_REGEX_FORMAT_SIGNAL_STRING, RegexOptions.Singleline).Groups.Cast<Group>().Skip(1).Select(g => g.Value).ToArray();
                    // Grab values
                    name = contents[0];
                    // Get identifier, erase Extended CAN bit...
                    int identifier = (int)(UInt64.Parse(contents[1]) & 0x3FFFFFFF);
                    // Query the message
                    database.Query(identifier, out message);
                    // Acquire the defintion reference
                    definition = database.AttributeDefinitions.FirstOrDefault(def => def.Name == name && def.AttributionAssociation == AttributeAssociation.Signal);
               
                    // Find the matching signal
                    signal = message != null ? message[contents[2]] : null;
                    // As in the integer branch, a missing message or a missing signal gives null
                    // and no attribute.
                    if (signal != null)
                    {
                        // Create the attribute
                        attribute = new DbcAttribute(name, definition, contents[3], AttributeAssociation.Signal, signal);
                        // Attach to the signal
                        signal.AddAttribute(attribute);
                    }
                    else
                        return null;
                }
                // Invalid format...
                else
                {
                    // LoadFile catches this, logs it as fatal and stops parsing that file.
                    throw new FormatException(String.Format("Invalid format! Parser does not recognize the attribute text format!\n{0}", text));
                }
            }
            catch (Exception x)
            {
                // Failed!
                throw x;
            }

            // Every branch that reaches this point has assigned attribute. The other branches
            // return null or throw.
            return attribute;
        }

        /// <summary>
        /// A value with a fraction is kept as a double, as for a BA_DEF_DEF_ default; any other is an int.
        /// </summary>
        private static object ParseValue(string text)
        {
            return text.Contains(".") ? (object)double.Parse(text, CultureInfo.InvariantCulture) : int.Parse(text);
        }

        /// <summary>
        /// Gets the attribute name.
        /// </summary>
        public string Name { get { return this.mName; } }

        /// <summary>
        /// Gets a reference to the attribute's definition or null if no reference exists.
        /// </summary>
        public DbcAttributeDefinition Definition { get { return this.mDefinitionReference; } }

        /// <summary>
        /// Gets the attribute's association, could be node, message, or signal would be equal to AttributeAssociation.None if no matching defintion is found.
        /// </summary>
        public AttributeAssociation Association { get { return this.mAssociation; } }

        /// <summary>
        /// Gets the attribute type, could be Int, Float, Hex or Enumeration.
        /// </summary>
        public AttributeType AttributeType { get { return this.mAttributeType; } }

        /// <summary>
        /// Gets a reference to the attributed node or null if not attributed to one.
        /// </summary>
        public DbcNode NodeReference { get { return this.mNodeReference; } }

        /// <summary>
        /// Gets a reference to the attributed message or null if not attributed to one.
        /// </summary>
        public DbcMessage MessageReference { get { return this.mMessageReference; } }

        /// <summary>
        /// Gets a reference to the attributed signal or null if not attributed to one.
        /// </summary>
        public DbcSignal SignalReference { get { return this.mSignalReference; } }

        /// <summary>
        /// Gets the value of the attribtue, could be int, float, string, or dbcenum.
        /// </summary>
        public object Value { get { return this.mValue; } }

        /// <summary>
        /// Gets the value of the attribute cast to a string.
        /// </summary>
        public string ValueAsString { get { return (String)this.mValue; } }

        /// <summary>
        /// Gets the value of the attribute as an integer, returns null if value cannot be cast.
        /// </summary>
        public int? ValueAsInt { get { return this.mValue is Int32 ? (Int32?)this.mValue : null; } }

        /// <summary>
        /// Creates a new attribute for a .dbc file.
        /// </summary>
        /// <param name="name">Name of the attribute.</param>
        /// <param name="definition">Defintion that will weight the attribute.</param>
        /// <param name="value">Value of the attribute, could be an int or a string.</param>
        /// <param name="association">Association for the attribute, none if unknown, node, message, or signal.</param>
        public DbcAttribute(string name, DbcAttributeDefinition definition, object value, AttributeAssociation association)
        {
            // The chained constructors run this body first and then set one reference. Because of
            // that, at most one of node, message and signal is ever non-null.
            this.mName = name;
            this.mDefinitionReference = definition;
            this.mValue = value;
            this.mAssociation = association;
            this.mNodeReference = null;
            this.mMessageReference = null;
            this.mSignalReference = null;

            // Try to set attribute type from the found definition...
            if (definition != null)
            {
                // A found definition decides the type even when the runtime type of the value
                // differs, for example an int index under an Enumeration definition.
                this.mAttributeType = definition.AttributeType;
            }
            // If no definition found, try to identify...
            else if (value is int)
            {
                // Without a definition, only two types are inferred. Int values become Int, and
                // anything else, including null, becomes String.
                mAttributeType = AttributeType.Int;
            }
            else
            {
                mAttributeType = AttributeType.String;
            }
        }

        /// <summary>
        /// Creates a new attribute for a .dbc file with a node reference.
        /// </summary>
        /// <param name="name">Name of the attribute.</param>
        /// <param name="definition">Defintion that will weight the attribute.</param>
        /// <param name="value">Value of the attribute, could be an int or a string.</param>
        /// <param name="association">Association for the attribute, none if unknown, node, message, or signal.</param>
        /// <param name="node">Reference to the node.</param>
        public DbcAttribute(string name, DbcAttributeDefinition definition, object value, AttributeAssociation association, DbcNode node) :
            this(name, definition, value, association)
        {
            // Reference node...
            this.mNodeReference = node;
        }

        /// <summary>
        /// Creates a new attribute for a .dbc file with a message reference.
        /// </summary>
        /// <param name="name">Name of the attribute.</param>
        /// <param name="definition">Defintion that will weight the attribute.</param>
        /// <param name="value">Value of the attribute, could be an int or a string.</param>
        /// <param name="association">Association for the attribute, none if unknown, node, message, or signal.</param>
        /// <param name="message">Reference to the message.</param>
        public DbcAttribute(string name, DbcAttributeDefinition definition, object value, AttributeAssociation association, DbcMessage message) :
            this(name, definition, value, association)
        {
            // Reference frame....
            this.mMessageReference = message;
        }
        /// <summary>
        /// Creates a new attribute for a .dbc file with a signal reference.
        /// </summary>
        /// <param name="name">Name of the attribute.</param>
        /// <param name="definition">Defintion that will weight the attribute.</param>
        /// <param name="value">Value of the attribute, could be an int or a string.</param>
        /// <param name="association">Association for the attribute, none if unknown, node, message, or signal.</param>
        /// <param name="signal">Reference to the signal.</param>
        public DbcAttribute(string name, DbcAttributeDefinition definition, object value, AttributeAssociation association, DbcSignal signal) :
            this(name, definition, value, association)
        {
            // Reference signal.....
            this.mSignalReference = signal;
        }

        /// <summary>
        /// Returns the value as a string.
        /// </summary>
        /// <returns>Returns the value of this attribute as a string.</returns>
        public override string ToString()
        {
            // A null value prints as an empty string rather than throwing.
            if (mValue != null)
            {
                if (mDefinitionReference != null)
                {
                    // If the value is an enumerator, we want to try to cast to DbcEnum and retrieve its equivalent string
                    // value instead of the index value (mValue)...
                    if (mDefinitionReference.AttributeType == AttributeType.Enumeration)
                    {
                        // The enumeration labels come from the definition's Value, not from this
                        // attribute. If that Value is not a DbcEnum, the raw index is printed.
                        DbcEnum enumValue = (mDefinitionReference.Value as DbcEnum);
                        // ContainsKey is required because the DbcEnum int indexer returns null for
                        // a missing key. With enum {0=OFF, 1=ON}, value 1 prints "ON" and value 5
                        // prints "5".
                        if (enumValue != null && mValue is int && enumValue.ContainsKey((int)mValue))
                        {
                            return enumValue[(int)mValue];
                        }
                    }
                }

                // Non-enumeration values print through their own ToString: int 5 gives "5".
                return mValue.ToString();
            }
            else
                return String.Empty;
        }
    }
}
