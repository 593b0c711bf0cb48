/*
 * Turns one security XML node from a SID file into the Servlink and XCP authentication types it
 * declares, plus optional security levels, a data-access descriptor and command security levels.
 * The constructor dispatches on the node name: a SecurityProtocols container is walked child by
 * child, while the single-protocol node names set one type directly. Inside the container,
 * Authorization fills SecurityLevels, Servlink and Authentication set the Servlink type, and XCP
 * or KeyLibrary children hand the node to the XCP configuration to record a seed-key library.
 * Password checks read SecurityLevels filled earlier in the same walk, so child order in the file
 * matters.
 */
using Obtanix.Sid.Descriptors;

namespace Obtanix.Sid
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Xml;

    /// <summary>
    /// Describes which Servlink and XCP authentication a SID file declares, plus its security
    /// levels.
    /// </summary>
    public class SecurityDescriptor
    {
        /// <summary>
        /// None is the first member, so it is the default value, and an authentication property
        /// never assigned reads as None. In the shown code SeedKey is only ever assigned to
        /// XcpAuthenticationType, and the other members only to ServlinkAuthenticationType.
        /// </summary>
        public enum AuthenticationTypes
        {
            None,
            DataAccess,
            Password,
            Accounts,
            SeedKey
        }

        /// <summary>
        /// Parsing errors such as FormatException, XmlException or those from the descriptor
        /// constructors are not caught here and propagate to the caller. The optional command
        /// security list defaults to null.
        /// </summary>
        public SecurityDescriptor(int schemaVersion,
                                  XmlNode securityNode,
                                  string sidDirectory,
                                  XcpApplicationProtocolConfiguration xcpApplicationProtocolConfiguration,
                                  bool nullTerminateMaxLengthStrings,
                                  List<CommandSecurityLevelDescriptor> commandSecuirtyLevelDescriptors = null)
        {
            // Stored before parsing so that a CommandSecurityLevels element inside a Servlink
            // child can replace the list passed in.
            CommandSecurityLevelDescriptors = commandSecuirtyLevelDescriptors;
            // XcpAuthenticationType is not set here and stays at its default None unless a
            // seed-key node is found.
            ServlinkAuthenticationType = AuthenticationTypes.None;
            // Node names are compared with ordinal, case-sensitive string equality, so a
            // differently cased name falls through every branch and leaves both types as None.
            if (securityNode.Name.Equals("SecurityProtocols"))
            {
                ParseSecurityProtocolNode(schemaVersion, securityNode, sidDirectory, xcpApplicationProtocolConfiguration, nullTerminateMaxLengthStrings);
            }
            else if (securityNode.Name.Equals("SecurityProtocol") ||
                     securityNode.Name.Equals("SecurityProtocol-ServlinkMsg")) // Legacy Format
            {
                // In this form the Level children sit directly under the node, and unlike the
                // Password paths in the container format, an empty level list is not rejected
                // here.
                ParseLevels(securityNode);
                ServlinkAuthenticationType = AuthenticationTypes.Password;
            }
            else if (securityNode.Name.Equals("SecurityProtocol-ServlinkDA"))
            {
                // The data-access descriptor is built from the whole protocol node rather than
                // from a child element.
                ServlinkDASecurityDescriptor = new ServlinkDASecurityDescriptor(schemaVersion, securityNode, nullTerminateMaxLengthStrings);
                ServlinkAuthenticationType = AuthenticationTypes.DataAccess;
            }
            else if (securityNode.Name.Equals("SecurityProtocol-AccountBased"))
            {
                // Other node names leave both authentication types as None, so neither security
                // kind is reported as supported.
                ServlinkAuthenticationType = AuthenticationTypes.Accounts;
            }
            else if (securityNode.Name.Equals("SecurityProtocol-Seed-Key"))
            {
                XcpAuthenticationType = AuthenticationTypes.SeedKey;
                // Requires a non-null XCP configuration; the other branches do not use it.
                xcpApplicationProtocolConfiguration.ParseSeedKeyDll(securityNode, sidDirectory);
            }
        }

        /// <summary>
        /// The XCP configuration must be non-null even when no XCP child exists, because the
        /// validity check after the loop always reads its ContainsSecurityDllPath.
        /// </summary>
        private void ParseSecurityProtocolNode(int schemaVersion,
                                               XmlNode securityProtocolsNode,
                                               string sidDirectory,
                                               XcpApplicationProtocolConfiguration xcpApplicationProtocolConfiguration,
                                               bool nullTerminateMaxLengthStrings)
        {
            // Children are handled in document order, so a later Authentication or Servlink child
            // overwrites the Servlink type set by an earlier one.
            foreach (XmlNode securityProtocolNode in securityProtocolsNode.ChildNodes)
            {
                // Text nodes and comments are visited too; their names (such as "#comment") reach
                // the default branch and are only logged.
                switch (securityProtocolNode.Name)
                {
                    case "Authorization":
                        {
                            ParseAuthorization(securityProtocolNode);
                            break;
                        }
                    case "Servlink":
                        {
                            ParseServlinkSecurity(securityProtocolNode, schemaVersion, nullTerminateMaxLengthStrings);
                            break;
                        }
                    case "XCP":
                        {
                            // The configuration is asked to load the library first; if that
                            // throws, XcpAuthenticationType is left unchanged.
                            xcpApplicationProtocolConfiguration.ParseSeedKeyDll(securityProtocolNode, sidDirectory);
                            XcpAuthenticationType = AuthenticationTypes.SeedKey;
                            break;
                        }
                    case "Authentication":
                        {
                            ParseAuthenticationNode(securityProtocolNode, schemaVersion, xcpApplicationProtocolConfiguration, sidDirectory, nullTerminateMaxLengthStrings);
                            break;
                        }
                    default:
                        {
                            Trace.WriteLine(String.Format("Unexpected node ({0}) in Security Protocol definition in SID file.", securityProtocolNode.Name), "SID Parser");
                            break;
                        }
                }
            }

            // At least Servlink authentication or an XCP security DLL must have been declared,
            // otherwise the whole section is invalid.
            if ((ServlinkAuthenticationType == AuthenticationTypes.None) && !xcpApplicationProtocolConfiguration.ContainsSecurityDllPath)
            {
                throw new FormatException("Invalid SecurityProtocols definition.");
            }
        }

        public AuthenticationTypes ServlinkAuthenticationType { get; private set; }

        public AuthenticationTypes XcpAuthenticationType { get; private set; }

        public ServlinkDASecurityDescriptor ServlinkDASecurityDescriptor { get; private set; }

        /// <summary>
        /// Null until a Levels element or a legacy password node has been parsed; each parse
        /// replaces the whole array.
        /// </summary>
        public SecurityLevelDescriptor[] SecurityLevels { get; private set; }

        /// <summary>
        /// May be null when no list was passed in and no CommandSecurityLevels element was read.
        /// </summary>
        public List<CommandSecurityLevelDescriptor> CommandSecurityLevelDescriptors { get; private set; }

        public bool SupportsServlinkSecurity
        {
            get
            {
                // Derived on every read, so it reflects whichever Servlink type was assigned last.
                return ServlinkAuthenticationType != AuthenticationTypes.None;
            }
        }

        public bool SupportsXcpSecurity
        {
            get
            {
                // True only after an XCP, KeyLibrary or seed-key node set SeedKey.
                return XcpAuthenticationType != AuthenticationTypes.None;
            }
        }

        /// <summary>
        /// V3.0
        /// </summary>
        private void ParseAuthorization(XmlNode authorizationNode)
        {
            // Returning right after the first Levels child means any later Levels children are
            // ignored, and nothing after it is logged either.
            foreach (XmlNode authorizationChildNode in authorizationNode.ChildNodes)
            {
                // Only the first Levels child is parsed; anything before it is logged, and no
                // Levels at all is an error.
                if (authorizationChildNode.Name.Equals("Levels"))
                {
                    ParseLevels(authorizationChildNode);
                    return;
                }
                Trace.WriteLine(String.Format("Unexpected node ({0}) in Security Protocol definition in SID file.", authorizationChildNode.Name), "SID Parser");
            }
            throw new FormatException("Invalid SecurityProtocols Authorization definition.");
        }

        /// <summary>
        /// For v2.0 and 3.0
        /// </summary>
        private void ParseLevels(XmlNode multiLevelNode)
        {
            // Levels are kept in document order, and duplicate numbers or names are accepted as
            // they stand.
            List<SecurityLevelDescriptor> securityLevels = new List<SecurityLevelDescriptor>();
            foreach (XmlNode child in multiLevelNode.ChildNodes)
            {
                if (child.Name.Equals("Level"))
                {
                    securityLevels.Add(ParseLevelDescriptor(child));
                }
                else
                {
                    Trace.WriteLine(String.Format("Unexpected node ({0}) in Security Protocol definition in SID file.", child.Name), "SID Parser");
                }
            }

            // Replaces any earlier levels; an empty Levels element yields an empty array, which
            // Password later rejects.
            SecurityLevels = securityLevels.ToArray();
        }

        /// <summary>
        /// For v2.0 and 3.0
        /// </summary>
        private SecurityLevelDescriptor ParseLevelDescriptor(XmlNode levelNode)
        {
            // Defaults used when an attribute is absent: a null name and number 0.
            string name = null;
            int number = 0;
            bool numberFound = false;
            foreach (XmlNode attributeNode in levelNode.Attributes)
            {
                if (attributeNode.Name.Equals("Name"))
                {
                    name = attributeNode.Value;
                }
                else if (attributeNode.Name.Equals("Number"))
                {
                    // XmlConvert.ToInt32 throws on non-integer text or values outside the int
                    // range, which aborts the whole security parse.
                    number = XmlConvert.ToInt32(attributeNode.Value);
                    numberFound = true;
                }
                else
                {
                    Trace.WriteLine(String.Format("Unexpected attribute ({0}) in Security Protocol Level definition in SID file.", attributeNode.Name), "SID Parser");
                }
                }
            // Missing attributes are only logged; the level is still created with number 0 and/or
            // a null name.
            if (name == null || !numberFound)
            {
                Trace.WriteLine("Missing Security Protocol Level attribute(s) in Security Protocol element in SID file.", "SID Parser");
            }

            // For example, a Level with Name "Service" but no Number yields a descriptor with
            // number 0 and name "Service".
            return new SecurityLevelDescriptor(number, name);
        }

        private void ParseServlinkSecurity(XmlNode servlinkSecurityNode, int schemaVersion, bool nullTerminateMaxLengthStrings)
        {
            // The first Accounts, DataAccess or Password child decides the type and ends parsing,
            // so CommandSecurityLevels must come before it to be read.
            foreach (XmlNode servlinkSecurityChildNode in servlinkSecurityNode.ChildNodes)
            {
                // Accounts needs no further data, so the child's content is not read.
                if (servlinkSecurityChildNode.Name.Equals("Accounts"))
                {
                    ServlinkAuthenticationType = AuthenticationTypes.Accounts;
                    return;
                }
                
                if (servlinkSecurityChildNode.Name.Equals("DataAccess"))
                {
                    // The DataAccess child, not the Servlink node, is handed to the descriptor, so
                    // its contents define the data-access settings.
                    ServlinkDASecurityDescriptor = new ServlinkDASecurityDescriptor(schemaVersion, servlinkSecurityChildNode, nullTerminateMaxLengthStrings);
                    ServlinkAuthenticationType = AuthenticationTypes.DataAccess;
                    return;
                }
                
                if (servlinkSecurityChildNode.Name.Equals("Password"))
                {
                    // Password needs the Authorization levels, so Authorization must appear before
                    // Servlink in the file.
                    ValidateSecurityLevels();
                    ServlinkAuthenticationType = AuthenticationTypes.Password;
                    return;
                }

                if (servlinkSecurityChildNode.Name.Equals("CommandSecurityLevels"))
                {
                    // Replaces any list passed to the constructor; a second CommandSecurityLevels
                    // child before the authentication child would replace this one again.
                    CommandSecurityLevelDescriptors = CommandSecurityLevelDescriptor.ParseCommandSecurityLevels(servlinkSecurityChildNode);
                    continue;
                }

                Trace.WriteLine(String.Format("Unexpected node ({0}) in Servlink Security Protocol definition in SID file.", servlinkSecurityChildNode.Name), "SID Parser");
            }

            // Reached when no authentication child was found, even if command security levels were
            // parsed.
            throw new FormatException("Invalid Servlink Security Protocol definition.");
        }

        /// <summary>
        /// Guards the Password paths: a Password child before any Authorization, or after an
        /// Authorization whose Levels held no Level children (length 0), throws.
        /// </summary>
        private void ValidateSecurityLevels()
        {
            if (SecurityLevels == null || SecurityLevels.Length < 1)
            {
                throw new FormatException("Missing or invalid security 'Levels' definition.");
            }
        }

        private void ParseAuthenticationNode(XmlNode authenticationNode, int schemaVersion, XcpApplicationProtocolConfiguration xcpApplicationProtocolConfiguration, string sidDirectory, bool nullTerminateMaxLengthStrings)
        {
            // Each child is applied in turn, so one Authentication node can set both a Servlink
            // type and an XCP key library, and the last Servlink-type child wins.
            foreach (XmlNode authenticationChildNode in authenticationNode.ChildNodes)
            {
                ParseAuthenticationType(authenticationChildNode, schemaVersion, xcpApplicationProtocolConfiguration, sidDirectory, nullTerminateMaxLengthStrings);
            }
        }

        private void ParseAuthenticationType(XmlNode authenticationTypeNode, int schemaVersion, XcpApplicationProtocolConfiguration xcpApplicationProtocolConfiguration, string sidDirectory, bool nullTerminateMaxLengthStrings)
        {
            // Here every child, including comment nodes, must match a case; a "#comment" child
            // reaches the default branch and throws.
            switch (authenticationTypeNode.Name)
            {
                case "Accounts":
                {
                    ServlinkAuthenticationType = AuthenticationTypes.Accounts;
                    return;
                }
                case "Password":
                {
                    // Same ordering rule: levels must already be parsed from an earlier
                    // Authorization node.
                    ValidateSecurityLevels();
                    ServlinkAuthenticationType = AuthenticationTypes.Password;
                    return;
                }
                case "DataAccess":
                {
                    ServlinkDASecurityDescriptor = new ServlinkDASecurityDescriptor(schemaVersion, authenticationTypeNode, nullTerminateMaxLengthStrings);
                    ServlinkAuthenticationType = AuthenticationTypes.DataAccess;
                    return;
                }
                case "KeyLibrary":
                {
                    // As in the XCP case, the type is set only after the configuration accepts the
                    // library node.
                    xcpApplicationProtocolConfiguration.ParseSeedKeyDll(authenticationTypeNode, sidDirectory);
                    XcpAuthenticationType = AuthenticationTypes.SeedKey;
                    return;
                }
                default:
                {
                    // Unlike other sections, an unknown authentication type is fatal rather than
                    // just logged.
                    throw new FormatException(String.Format("Unexpected authentication type {0} in SID file.", authenticationTypeNode.Name));
                }
            }
        }
    }
}
