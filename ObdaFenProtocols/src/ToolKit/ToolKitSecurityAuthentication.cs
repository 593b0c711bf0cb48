using System;
using System.Xml;

namespace ObdaFen.Protocols.ToolKit
{
    /// <summary>
    /// Class for representing a ToolKit security authentication protocol.
    /// </summary>
    public sealed class ToolKitSecurityAuthentication
    {
        /// <summary>
        /// Reads <see cref="ToolKitSecurityAuthentication"/> data from a valid XML reader.
        /// </summary>
        /// <param name="reader">The valid <see cref="XmlReader"/>.</param>
        /// <returns>Returns the read <see cref="ToolKitSecurityAuthentication"/>.</returns>
        /// <exception cref="XmlException">Throws a <see cref="XmlException"/> if the valid parse of the <see cref="XmlReader"/> fails.</exception>
        public static ToolKitSecurityAuthentication ReadFromXml(XmlReader reader)
        {
            // Stays null when no KeyLibrary child appears, which HasKeyLibrary reports as false.
            var keyLibrary = default(string);

            // Continue to get Authentication sub tree.
            using (var subReader = reader.ReadSubtree())
            {
                subReader.Read();

                // Verify node is Authentication.
                if (subReader.NodeType != XmlNodeType.Element || subReader.Name != "Authentication")
                {
                    throw new XmlException(String.Format("Invalid element node for {0} type.", "ToolKitSecurityAuthentication"));
                }

                // Start processing child nodes.
                while (subReader.Read())
                {
                    // Check for content.
                    if (subReader.NodeType == XmlNodeType.EndElement)
                    {
                        // Only the root's end tag is allowed, so KeyLibrary has to be a
                        // self-closing element; an explicit KeyLibrary end tag throws.
                        if (subReader.Name == "Authentication")
                        {
                            break;
                        }
                        throw new XmlException(String.Format("Invalid child node for {0} type.", "ToolKitSecurityAuthentication"));
                    }

                    // Only elements are expected within Authentication node.
                    if (subReader.NodeType != XmlNodeType.Element)
                    {
                        // Whitespace, text and comment nodes also throw here when the reader
                        // reports them.
                        throw new XmlException(String.Format("Invalid child node for {0} type.", "ToolKitSecurityAuthentication"));
                    }

                    // Check for elements within Authentication node.
                    if (subReader.Name == "KeyLibrary")
                    {
                        // Name is required and non-empty; a later KeyLibrary replaces the earlier
                        // one.
                        keyLibrary = subReader.GetAttribute("Name");
                        if (String.IsNullOrEmpty(keyLibrary))
                        {
                            throw new XmlException("Invalid name attribute in KeyLibrary element.");
                        }
                    }
                    else
                    {
                        // Unknown child node.
                        throw new XmlException(String.Format("Invalid child node for {0} type.", "ToolKitSecurityAuthentication"));
                    }
                }
            }

            // Return new object.
            return new ToolKitSecurityAuthentication(keyLibrary);
        }

        /// <summary>
        /// Gets whether the instance has a key library.
        /// </summary>
        public bool HasKeyLibrary
        {
            get
            {
                // Null and empty both count as no key library.
                return !string.IsNullOrEmpty(KeyLibrary);
            }
        }

        /// <summary>
        /// Gets the key library of the security authentication.
        /// </summary>
        public string KeyLibrary { get; private set; }

        /// <summary>
        /// Creates a new instance of the ToolKitSecurityAuthentication class.
        /// </summary>
        public ToolKitSecurityAuthentication(string keyLibrary)
        {
            KeyLibrary = keyLibrary;
        }
    }
}
