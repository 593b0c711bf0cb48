using System;
using System.Xml;

namespace ObdaFen.Protocols.ToolKit
{
    /// <summary>
    /// Class for representing ToolKit security protocols.
    /// </summary>
    public sealed class ToolKitSecurityProtocols
    {
        /// <summary>
        /// Reads <see cref="ToolKitSecurityProtocols"/> data from a valid XML reader.
        /// </summary>
        /// <param name="reader">The valid <see cref="XmlReader"/>.</param>
        /// <returns>Returns the read <see cref="ToolKitSecurityProtocols"/>.</returns>
        /// <exception cref="XmlException">Throws a <see cref="XmlException"/> if the valid parse of the <see cref="XmlReader"/> fails.</exception>
        public static ToolKitSecurityProtocols ReadFromXml(XmlReader reader)
        {
            // Both parts are optional and stay null when absent; a repeated element replaces the
            // earlier one.
            ToolKitSecurityAuthorization authorization = null;
            ToolKitSecurityAuthentication authentication = null;

            // Continue to get SecurityProtocols sub tree.
            using (var subReader = reader.ReadSubtree())
            {
                subReader.Read();

                // Verify node is SecurityProtocols.
                if (subReader.NodeType != XmlNodeType.Element || subReader.Name != "SecurityProtocols")
                {
                    throw new XmlException(String.Format("Invalid element node for {0} type.", "ToolKitSecurityProtocols"));
                }

                // Start processing child nodes.
                while (subReader.Read())
                {
                    // Check for closing tags.
                    if (subReader.NodeType == XmlNodeType.EndElement)
                    {
                        // Apart from the root's own end tag, only end tags of the two known
                        // children are allowed.
                        if (subReader.Name == "Authorization" || subReader.Name == "Authentication")
                        {
                            continue;
                        }
                        else if (subReader.Name == "SecurityProtocols")
                        {
                            break;
                        }

                        throw new XmlException(String.Format("Invalid child node for {0} type.", "ToolKitSecurityProtocols"));
                    }

                    // Check for elements within SecurityProtocols.
                    if (subReader.NodeType != XmlNodeType.Element || (subReader.Name != "Authorization" && subReader.Name != "Authentication"))
                    {
                        // Any non-element node, or an element with another name, fails the parse.
                        throw new XmlException(String.Format("Invalid child node for {0} type.", "ToolKitSecurityProtocols"));
                    }

                    // Read in child elements for any contained sub-item.
                    if (subReader.Name == "Authorization")
                    {
                        // The child parser works on its own subtree reader, so it consumes the
                        // whole child element.
                        authorization = ToolKitSecurityAuthorization.ReadFromXml(subReader);
                    }
                    else
                    {
                        authentication = ToolKitSecurityAuthentication.ReadFromXml(subReader);
                    }
                }
            }

            // Return new object.
            return new ToolKitSecurityProtocols(authorization, authentication);
        }

        /// <summary>
        /// Gets the authorization protocol of the security protocols.
        /// </summary>
        public ToolKitSecurityAuthorization Authorizaton { get; private set; }

        /// <summary>
        /// Gets the authentication protocol of the security protocols.
        /// </summary>
        public ToolKitSecurityAuthentication Authentication { get; private set; }

        /// <summary>
        /// Creates a new instance of the ToolKitSecurityProtocols class.
        /// </summary>
        public ToolKitSecurityProtocols(ToolKitSecurityAuthorization authorization, ToolKitSecurityAuthentication authentication)
        {
            Authorizaton = authorization;
            Authentication = authentication;
        }
    }
}
