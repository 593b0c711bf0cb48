/*
 * Builds a permissive definition from the attributes of an XML node: a required Parameter name, an
 * optional disabled message and an optional enabler function name. Parse turns a missing Parameter
 * into a null result with a trace message instead of an exception. Code in the same assembly can
 * later clear the enabler reference.
 */
using System;
using System.Diagnostics;
using System.Xml;

namespace Obtanix.Sid.Descriptors
{
    [Serializable]
    public class PermissiveDescriptor
    {
        /// <summary>
        /// Only FormatException is turned into null here; other exception types from the
        /// constructor are not caught.
        /// </summary>
        public static PermissiveDescriptor Parse(XmlNode permissiveNode)
        {
            PermissiveDescriptor permissiveDescriptor = null;
            try
            {
                permissiveDescriptor = new PermissiveDescriptor(permissiveNode);
            }
            catch (FormatException exception)
            {
                Trace.WriteLine("FormatException in PermissiveDescriptor: " + exception.Message);
                return null;
            }
            return permissiveDescriptor;
        }

        /// <summary>
        /// Attributes are handled in document order. MessageFormat is ignored, and other unknown
        /// attributes are only traced, so the trace can show a null parameter if Parameter has not
        /// been read yet. Only a missing Parameter throws.
        /// </summary>
        private PermissiveDescriptor(XmlNode permissiveNode)
        {
            foreach (XmlNode node in permissiveNode.Attributes)
            {
                if (node.Name.Equals("Parameter"))
                {
                    PermissiveParameter = new ParameterName(node.Value);
                }
                else if (node.Name.Equals("DisabledMessage"))
                {
                    DisabledMessage = node.Value;
                }
                else if (node.Name.Equals("MessageFormat"))
                {
                    continue;
                }
                else if (node.Name.Equals("EnablerFunction"))
                {
                    EnablerFunction = new ParameterName(node.Value);
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine(
                        String.Format("Unexpected attribute ({0}) in permissive ({1}) in SID file.", node.Name, PermissiveParameter),
                        "SID Parser");
                }
            }

            if (PermissiveParameter == null)
            {
                throw new FormatException("Missing Parameter reference in permissive definition.");
            }
        }

        public ParameterName PermissiveParameter
        {
            get;
        }

        public String DisabledMessage
        {
            get;
        }

        public ParameterName EnablerFunction
        {
            get;
            private set;
        }

        internal void RemoveEnablerFunctionReference()
        {
            EnablerFunction = null;
        }
    }
}
