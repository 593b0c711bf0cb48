/*
 * Turns a SID file's CommandSecurityLevels element into a list of command descriptors, each
 * holding a decoded command name and an unsigned level. The static parser walks the child nodes in
 * document order and hands each Command element to the constructor, which reads its attributes and
 * throws an XmlException for any element lacking Name or Level. Other child nodes and attributes
 * are only traced under the "SID Parser" category.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// Describes the properties of a descriptor of Command Security Leveld from the SID file.
    /// </summary>
    public class CommandSecurityLevelDescriptor
    {
        #region Constructors

        /// <summary>
        /// Each Command element adds one descriptor, in document order; an XmlException from the
        /// constructor is not caught here and leaves this method.
        /// </summary>
        public static List<CommandSecurityLevelDescriptor> ParseCommandSecurityLevels(XmlNode commandSecurityLevelsNode)
        {
            var commandSecurityLevels = new List<CommandSecurityLevelDescriptor>();
            try
            {
                foreach (XmlNode commandNode in commandSecurityLevelsNode.ChildNodes)
                {
                    if (commandNode.Name.Equals("Command"))
                    {
                        commandSecurityLevels.Add(new CommandSecurityLevelDescriptor(commandNode));
                    }
                    else
                    {
                        Trace.WriteLine(
                            string.Format(
                                "Unexpected child node ({0}) in CommandSecurityLevels in SID file.",
                                commandNode.Name), "SID Parser");
                    }
                }
            }
            catch (FormatException fe)
            {
                // A FormatException, such as a non-numeric Level, ends the loop, so the list
                // returned holds only the commands parsed before it.
                Trace.WriteLine("FormatException in CommandSecurityLevels: " + fe.Message);
            }
            
            return commandSecurityLevels;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="commandNode">The Xml node describing the command.</param>
        public CommandSecurityLevelDescriptor(XmlNode commandNode)
        {
            // Level is a uint that defaults to zero, so its value alone can't tell a missing
            // attribute from Level="0"; this flag records that it was present.
            bool foundLevelAttribute = false;
            
            foreach (XmlNode attributeNode in commandNode.Attributes)
            {
                // Name
                if (attributeNode.Name.Equals("Name"))
                {
                    // Escaped names are decoded, e.g. "Set_x0020_Mode" becomes "Set Mode".
                    Name = XmlConvert.DecodeName(attributeNode.Value);
                }
                // Security Level
                else if (attributeNode.Name.Equals("Level"))
                {
                    Level = XmlConvert.ToUInt32(attributeNode.Value);
                    foundLevelAttribute = true;
                }
                else
                {
                    // Name is still null here when the unexpected attribute comes before Name, so
                    // an empty string is used in the message.
                    Trace.WriteLine(
                        string.Format(
                            "Unexpected attribute ({0}) in CommandSecurityLevelDescriptor {1} in SID file.", 
                            attributeNode.Name, 
                            Name == null ? string.Empty : Name),
                        "SID Parser");
                }
            }
            // An empty Name attribute decodes to an empty string, not null, so it passes this
            // check.
            if (Name == null)
            {
                throw new XmlException("Missing required attribute(s)");
            }
            if (!foundLevelAttribute)
            {
                throw new XmlException("Missing required attribute(s)");
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// Name for command's level.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets the command security level.
        /// </summary>
        public uint Level { get; }

        #endregion

        #region Overrides

        /// <summary>
        /// Gets the name of the command.
        /// </summary>
        /// <returns>The name of the command.</returns>
        public override string ToString()
        {
            return Name;
        }

        #endregion
    }
}
