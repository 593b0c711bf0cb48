using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;

namespace ObdaFen.Protocols.Dbc
{
    #region Dbc Extensions
    public static class DbcAttributeExtensions
    {
        /// <summary>
        /// BU_, BO_ and SG_ map to node, message and signal. Anything else, including empty text,
        /// gives None.
        /// </summary>
        public static AttributeAssociation AttributeAssociationFromString(this string text)
        {
            // Trimmed first because the lazy capture before the quoted name can carry spaces.
            text = text.Trim();
            if (text == "BU_")
            {
                return AttributeAssociation.Node;
            }
            else if (text == "BO_")
            {
                return AttributeAssociation.Message;
            }
            else if (text == "SG_")
            {
                return AttributeAssociation.Signal;
            }
            return AttributeAssociation.None;
        }
    }
    #endregion

    public class DbcAttributeDefinition : DependencyObject
    {
        #region Regex Patterns
        /// <summary>
        /// Regular expression pattern for parsing a BA_DEF_ INT attribute definition entry.
        /// </summary>
        public const string BA_DEF_REGEX_FORMAT_INT = @"BA_DEF_ (.*?) ""(.*)"" INT (-?[0-9]+) (-?[0-9]+);";

        /// <summary>
        /// Regular expression pattern for parsing a BA_DEF_ STRING attribute definition entry.
        /// </summary>
        public const string BA_DEF_REGEX_FORMAT_STRING = @"BA_DEF_ (.*?) ""(.*)"" STRING[\s]*;";

        /// <summary>
        /// Regular expression pattern for parsing a BA_DEF_ ENUM attribute definition entry.
        /// </summary>
        public const string BA_DEF_REGEX_FORMAT_ENUM = @"BA_DEF_ (.*?) ""(.*)""[\s]*ENUM[\s]*("".*""[,;])+";

        /// <summary>
        /// Regular expression pattern for parsing a BA_DEF_DEF_ INT attribute definition entry.
        /// </summary>
        public const string BA_DEF_DEF_REGEX_FORMAT_INT = @"BA_DEF_DEF_[\s]*""(.*)""[\s]*(-?[0-9]+(?:\.[0-9]+)?);";

        /// <summary>
        /// Regular expression pattern for parsing a BA_DEF_DEF_ STRING or ENUM attribute definition entry.
        /// </summary>
        public const string BA_DEF_DEF_REGEX_FORMAT_STRING_OR_ENUM = @"BA_DEF_DEF_[\s]*""(.*)""[\s]*""(.*)""[\s]*;";

        #endregion
        #region Private Fields

        private DbcDatabase mDatabase;

        #endregion
        #region Static Dependency Property Definition
        // The string dependency property allows UI binding inside WPF
        public static readonly DependencyProperty NameProperty =
            DependencyProperty.Register("Name", typeof(string), typeof(DbcAttributeDefinition), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Each registered default applies until the constructor or a binding sets a local value.
        /// </summary>
        public static readonly DependencyProperty AttributeTypeProperty =
            DependencyProperty.Register("AttributeType", typeof(AttributeType), typeof(DbcAttributeDefinition), new PropertyMetadata(AttributeType.String));



        public static readonly DependencyProperty AttributeAssociationProperty =
            DependencyProperty.Register("AttributeAssociation", typeof(AttributeAssociation), typeof(DbcAttributeDefinition), new PropertyMetadata(AttributeAssociation.None));

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(object), typeof(DbcAttributeDefinition), new PropertyMetadata(null));

        public static readonly DependencyProperty DefaultValueProperty =
            DependencyProperty.Register("DefaultValue", typeof(object), typeof(DbcAttributeDefinition), new PropertyMetadata(null));

        #endregion
        #region Public Static Methods
        /// <summary>
        /// Creates a DbcAttributeDefinition instance by parsing a string.
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static DbcAttributeDefinition Parse(DbcDatabase database, string text)
        {
            // Null and empty text throw ArgumentException. Whitespace-only text passes this check,
            // is trimmed to empty, matches nothing and ends in FormatException.
            if (string.IsNullOrEmpty(text))
            {
                throw new ArgumentException("Cannot parse DbcAttributeDefinition from an empty or nondefined string!");
            }

            text = text.Trim();

            string[] splitStrings;
            AttributeAssociation association;
            // Regex.Split keeps captured groups in its result, so index 0 is the text before the
            // match and the groups follow. BA_DEF_ BO_ "CycleTime" INT 0 1000; splits into "",
            // BO_, CycleTime, 0, 1000, "".
            if (Regex.IsMatch(text, BA_DEF_REGEX_FORMAT_INT, RegexOptions.Singleline))
            {
                splitStrings = Regex.Split(text, BA_DEF_REGEX_FORMAT_INT);
                association = splitStrings[1].AttributeAssociationFromString();

                // Signed whole numbers match. Bounds past the int range throw
                // OverflowException.
                int minimum = int.Parse(splitStrings[3]);
                int maximum = int.Parse(splitStrings[4]);

                // For INT, Value holds the {minimum, maximum} pair of the definition, not an
                // attribute value.
                return new DbcAttributeDefinition(database, splitStrings[2], AttributeType.Int, association, new int[] { minimum, maximum });
            }
            else if (Regex.IsMatch(text, BA_DEF_REGEX_FORMAT_STRING, RegexOptions.Singleline))
            {
                splitStrings = Regex.Split(text, BA_DEF_REGEX_FORMAT_STRING);
                association = splitStrings[1].AttributeAssociationFromString();
                // STRING definitions carry no range, so Value stays null.
                return new DbcAttributeDefinition(database, splitStrings[2], AttributeType.String, association);
            }
            else if (Regex.IsMatch(text, BA_DEF_REGEX_FORMAT_ENUM, RegexOptions.Singleline))
            {
                splitStrings = Regex.Split(text, BA_DEF_REGEX_FORMAT_ENUM);
                association = splitStrings[1].AttributeAssociationFromString();
                // The whole value list comes from one capture. Quotes become spaces, the outer
                // spaces and semicolon are trimmed, and the rest is split on commas. "Off","On";
                // becomes "Off " and " On".
                return new DbcAttributeDefinition(database, splitStrings[2], AttributeType.Enumeration, association, new DbcEnum(splitStrings[3].Replace('"', ' ').Trim(new char[] { ' ', ';' }).Split(new char[] { ',' })));
            }
            else
            {
                throw new FormatException(string.Format("Invalid format! Parser does not recognize the attribute definition text format!\n{0}", text));
            }
        }


        /// <summary>
        /// Parses the BA_DEF_DEF_ entries that specify defaults for attributes without explicit
        /// definitions. These attributes where not written into the save dbc file.
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static KeyValuePair<string, object> ParseDefaultAttribute(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                throw new ArgumentException("Cannot parse default DbcAttributeDefinition from an empty or nondefined string!");
            }

            text = text.Trim();

            string[] splitStrings;
            // INT is tried first. A quoted number such as "5" does not match it and comes back as
            // the string 5.
            if (Regex.IsMatch(text, BA_DEF_DEF_REGEX_FORMAT_INT, RegexOptions.Singleline))
            {
                splitStrings = Regex.Split(text, BA_DEF_DEF_REGEX_FORMAT_INT);
                // Example: BA_DEF_DEF_ "CycleTime" 100; gives (CycleTime, 100) with the value
                // boxed as int.
                return new KeyValuePair<string, object>(splitStrings[1], splitStrings[2].Contains(".") ? (object)double.Parse(splitStrings[2], CultureInfo.InvariantCulture) : int.Parse(splitStrings[2]));
            }
            else if (Regex.IsMatch(text, BA_DEF_DEF_REGEX_FORMAT_STRING_OR_ENUM, RegexOptions.Singleline))
            {
                splitStrings = Regex.Split(text, BA_DEF_DEF_REGEX_FORMAT_STRING_OR_ENUM);
                // Example: BA_DEF_DEF_ "Mode" "Off"; gives (Mode, Off). Enumeration defaults stay
                // as text. An empty "" default gives an empty string.
                return new KeyValuePair<string, object>(splitStrings[1], splitStrings[2].Trim(new char[] { ' ', '"' }));
            }
            else
            {
                throw new FormatException(string.Format("Invalid format! Parser does not recognize the attribute definition default value text format!\n{0}", text));
            }
        }
        #endregion
        #region Public Properties

        /// <summary>
        /// Gets or sets the database this attribute definition belongs to.
        /// </summary>
        public DbcDatabase Database
        {
            get
            {
                return mDatabase;
            }
            set
            {
                // Plain field: a change here raises no notification, unlike the dependency
                // properties below.
                this.mDatabase = value;
            }
        }

        /// <summary>
        /// Gets or sets the attribute name.
        /// </summary>
        public string Name
        {
            get
            {
                return (string)GetValue(NameProperty);
            }
            set
            {
                SetValue(NameProperty, value);
            }
        }



        /// <summary>
        /// Gets or sets the attribute data type.
        /// </summary>
        public AttributeType AttributeType
        {
            get
            {
                return (AttributeType)GetValue(AttributeTypeProperty);
            }
            set
            {
                SetValue(AttributeTypeProperty, value);
            }
        }


        /// <summary>
        /// Gets or sets the attributes association.
        /// </summary>
        public AttributeAssociation AttributionAssociation
        {
            get
            {
                return (AttributeAssociation)GetValue(AttributeAssociationProperty);
            }
            set
            {
                SetValue(AttributeAssociationProperty, value);
            }
        }


        /// <summary>
        /// Gets or sets the attribute value by associating this instance to
        /// the CAN message.
        /// </summary>
        public object Value
        {
            get
            {
                return GetValue(ValueProperty);
            }
            set
            {
                SetValue(ValueProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the default value of this attribute.
        /// </summary>
        public object DefaultValue
        {
            get
            {
                return GetValue(DefaultValueProperty);
            }
            set
            {
                SetValue(DefaultValueProperty, value);
            }
        } 
        #endregion
        #region Constructor Methods
        /// <summary>
        /// As a DependencyObject, the instance is tied to the thread that creates it, and reading
        /// or setting its properties from another thread throws. Parsing therefore belongs on the
        /// thread that will bind the results.
        /// </summary>
        public DbcAttributeDefinition(DbcDatabase database, string name, AttributeType type, AttributeAssociation association, object value = null)
        {
            mDatabase = database;
            // Set through the dependency properties, so these become local values over the
            // registered defaults.
            Name = name;
            AttributeType = type;
            AttributionAssociation = association;
            Value = value;
        }
        #endregion
    }
}
