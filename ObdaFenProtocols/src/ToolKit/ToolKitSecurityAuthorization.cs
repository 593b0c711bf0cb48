using System;
using System.Collections.Generic;
using System.Xml;

namespace ObdaFen.Protocols.ToolKit
{
    /// <summary>
    /// Class for representing a ToolKit security authorization protocol.
    /// </summary>
    public sealed class ToolKitSecurityAuthorization
    {
        /// <summary>
        /// Reads <see cref="ToolKitSecurityAuthorization"/> data from a valid XML reader.
        /// </summary>
        /// <param name="reader">The valid <see cref="XmlReader"/>.</param>
        /// <returns>Returns the read <see cref="ToolKitSecurityAuthorization"/>.</returns>
        /// <exception cref="XmlException">Throws a <see cref="XmlException"/> if the valid parse of the <see cref="XmlReader"/> fails.</exception>
        public static ToolKitSecurityAuthorization ReadFromXml(XmlReader reader)
        {
            var number = default(int);
            var name = default(string);
            // Levels keep document order and duplicates; a repeated Number is added again rather
            // than merged.
            var levels = new List<KeyValuePair<int, string>>();

            // Continue to get Authorization sub tree.
            using (var subReader = reader.ReadSubtree())
            {
                subReader.Read();

                // Verify node is Authorization.
                if (subReader.NodeType != XmlNodeType.Element || subReader.Name != "Authorization")
                {
                    throw new XmlException(String.Format("Invalid element node for {0} type.", "ToolKitSecurityAuthorization"));
                }

                // Start processing child nodes.
                while (subReader.Read())
                {
                    // Check for content.
                    if (subReader.NodeType == XmlNodeType.EndElement)
                    {
                        // End tags of Levels and Level are allowed, so Level may be written with
                        // or without content.
                        if (subReader.Name == "Levels" || subReader.Name == "Level")
                        {
                            continue;
                        }
                        else if (subReader.Name == "Authorization")
                        {
                            break;
                        }

                        throw new XmlException(String.Format("Invalid child node for {0} type.", "ToolKitSecurityAuthorization"));
                    }

                    // Check for elements within Authorization node.
                    if (subReader.NodeType == XmlNodeType.Element && subReader.Name == "Levels")
                    {
                        // Expected node, do nothing.
                    }
                    else if (subReader.NodeType == XmlNodeType.Element && subReader.Name == "Level")
                    {
                        // Hit one of the supported items, read child node.
                        if (!Int32.TryParse(subReader.GetAttribute("Number"), out number))
                        {
                            // Number must parse as a 32-bit integer; any such value is accepted.
                            throw new XmlException("Invalid number attribute in Level element.");
                        }

                        name = subReader.GetAttribute("Name");
                        if (String.IsNullOrEmpty(name))
                        {
                            throw new XmlException("Invalid name attribute in Level element.");
                        }

                        // Level elements are accepted whether or not they sit inside Levels,
                        // because nesting is not tracked.
                        levels.Add(new KeyValuePair<int, string>(number, name));
                    }
                    else
                    {
                        // Unknown child node.
                        throw new XmlException(String.Format("Invalid child node for {0} type.", "ToolKitSecurityAuthorization"));
                    }
                }
            }

            // Return new object.
            return new ToolKitSecurityAuthorization(levels);
        }

        /// <summary>
        /// Gets the list of levels of the security authorization.
        /// </summary>
        public IEnumerable<KeyValuePair<int, string>> Levels { get; private set; }

        /// <summary>
        /// Creates a new instance of the ToolKitSecurityAuthorization class.
        /// </summary>
        public ToolKitSecurityAuthorization(IEnumerable<KeyValuePair<int, string>> levels)
        {
            Levels = levels;
        }
    }
}
