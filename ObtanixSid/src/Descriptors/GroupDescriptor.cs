using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// A group of parameters
    /// </summary>
    [Serializable]
    public class GroupDescriptor
    {
        /// <summary>
        /// Must be non-null after XML parsing, or the constructor throws.
        /// </summary>
        private string _name;
        /// <summary>
        /// With no Type attribute, or an unknown one, this stays at the enum default, Settings.
        /// </summary>
        private GroupType _type;

        /// <summary>
        /// Parses the specified group node, and adds the resulting <see cref="GroupDescriptor"/> to
        /// the provided dictionary.
        /// </summary>
        /// <param name="groupNode">The Group element.</param>
        /// <param name="groupDescriptors">The group descriptors dictionary.</param>
        public static void Parse(XmlNode groupNode, IDictionary groupDescriptors)
        {
            try
            {
                GroupDescriptor groupDescriptor = new GroupDescriptor(groupNode);
                // A duplicate name throws from IDictionary.Add. Unlike FunctionDescriptor.Parse,
                // the FormatException is rethrown here, so a bad group stops the whole parse.
                groupDescriptors.Add(groupDescriptor.Name, groupDescriptor);
            }
            catch (FormatException e)
            {
                System.Diagnostics.Trace.WriteLine("FormatException in FunctionDescriptor: " + e.Message);
                throw;
            }
        }

        /// <summary>
        /// The list is shared by reference with ParameterNames and with the list passed to the
        /// second constructor.
        /// </summary>
        private List<ParameterName> _paramNames = new List<ParameterName>();

        /// <summary>
        /// Identifies the type of group
        /// </summary>
        [Serializable]
        public enum GroupType
        {
            /// <summary>
            /// Group of settings that are expected to be applied via an apply command.
            /// </summary>
            Settings,
            /// <summary>
            /// Group put together outside the SID, such as the parameters a tool's components use.
            /// </summary>
            External
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GroupDescriptor"/> class based on the Group element from the SID description file.
        /// </summary>
        /// <param name="groupNode">The Group element.</param>
        public GroupDescriptor(XmlNode groupNode)
        {
            // Attributes are read before the child elements, so _name is known when traces about
            // children are written.
            foreach (XmlNode attribute in groupNode.Attributes)
            {
                if (attribute.Name.Equals("Name"))
                {
                    _name = attribute.Value;
                }
                else if (attribute.Name.Equals("Type"))
                {
                    if (attribute.Value.Equals("Settings"))
                    {
                        _type = GroupType.Settings;
                    }
                    else
                    {
                        // The trace shows the attribute name, not the rejected value.
                        System.Diagnostics.Trace.WriteLine(string.Format("Unexpected attribute value ({0}) in Group ({1}) in SID file.", attribute.Name, _name), "SID Parser");
                    }
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine(string.Format("Unexpected attribute ({0}) in Group ({1}) in SID file.", attribute.Name, _name), "SID Parser");
                }
            }
            if (_name == null )
            {
                System.Diagnostics.Trace.WriteLine("Missing name attribute in Group definition in SID file.", "SID Parser");
                throw new FormatException("Missing name attribute in Group definition in SID file.");
            }

            foreach (XmlNode node in groupNode.ChildNodes)
            {
                if (node.Name.Equals("Parameter"))
                {
                    ParseParameter(node);
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine(string.Format("Unsupported element ({0}) found in Group Definition ({1}) in SID file.", node.Name, _name), "SID Parser");
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GroupDescriptor"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="type">The type.</param>
        /// <param name="paramNames">The parameter names to include in the group.</param>
        public GroupDescriptor(string name, GroupType type, List<ParameterName> paramNames)
        {
            _name = name;
            // The list is not copied. A null list makes IncludesParameter throw.
            _paramNames = paramNames;
            _type = type;
        }

        /// <summary>
        /// Gets or sets a user selectable name for this Group.  It will display in the selection list in Service Tool.
        /// </summary>
        /// <value>The name.</value>
        [Description("A user will select this name from a list for group operations")]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// Gets or sets the type of group.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        [Description("The service tool will use this type to determine what operations are possible on this group.")]
        public GroupType Type
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
            }
        }

        /// <summary>
        /// Gets the names of the parameters that belong to this group.
        /// </summary>
        /// <value>
        /// The parameter names.
        /// </value>
        [Browsable(false)]
        public List<ParameterName> ParameterNames
        {
            get { return _paramNames; }
        }

        /// <summary>
        /// Determines whether the specified parameter is included in this group.
        /// </summary>
        /// <param name="paramName">Name of the parameter.</param>
        /// <returns>
        /// 	<c>true</c> if the specified parameter is a member of this group; otherwise, <c>false</c>.
        /// </returns>
        public bool IncludesParameter(ParameterName paramName)
        {
            // Membership depends on how ParameterName defines equality.
            return _paramNames.Contains(paramName);
        }

        /// <summary>
        /// Returns the name to display for the group instead of the object reference.
        /// </summary>
        /// <returns>Name of the group</returns>
        public override string ToString()
        {
            return _name;
        }


        /// <summary>
        /// Gets the hashcode for this object.
        /// </summary>
        /// <returns>The object's hashcode.</returns>
        public override int GetHashCode()
        {
            // Equals is not overridden, so identity-based hashing matches identity equality.
            return base.GetHashCode();
        }

        private void ParseParameter(XmlNode parameterNode)
        {
            string parameterName = parameterNode.InnerText;
            // InnerText is never null for an element, so an empty <Parameter/> is added with an
            // empty name rather than skipped.
            if (parameterName == null)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("Missing parameter name in Parameter definition in Group ({0}) in SID file.", _name), "SID Parser");
                return;
            }

            _paramNames.Add(new ParameterName(parameterName));
        }
    }
}
