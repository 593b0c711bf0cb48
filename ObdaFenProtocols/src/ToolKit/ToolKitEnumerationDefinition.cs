/*
 * Turns an "Enumeration" XML element into a lookup from integer values to display names, carrying
 * the element's Name and an Else label for values not in the table. ReadFromXml reads only the
 * element's subtree. It checks the element and its two required attributes, then gathers each
 * child "Element" Value/Name pair into parallel lists. Those lists go to the list-based
 * constructor. Both the parser and the constructors drop repeated values, so the first name given
 * for a value is the one kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace ObdaFen.Protocols.ToolKit
{
    public sealed class ToolKitEnumerationDefinition : Dictionary<int, string>
    {
        /// <summary>
        /// Only the parameterless constructor uses this fallback label; the other constructors
        /// chain to it and then replace it with the caller's else value.
        /// </summary>
        const string DEFAULT_ELSE = "Unknown";

        public static ToolKitEnumerationDefinition ReadFromXml(XmlReader reader)
        {
            // ReadSubtree confines reading to this element and its descendants, so the loop below
            // cannot run past the closing tag into sibling nodes; the following Read positions on
            // the element itself.
            reader = reader.ReadSubtree();
            reader.Read();

            // validate the current node
            if (reader.NodeType != XmlNodeType.Element || reader.Name != "Enumeration")
            {
                throw new XmlException(String.Format("Invalid element node for {0} type.", typeof(ToolKitEnumerationDefinition).Name));
            }

            // read attributes
            string name = reader.GetAttribute("Name");
            string elseValue = reader.GetAttribute("Else");

            // validate attributes
            if (String.IsNullOrEmpty(name))
            {
                throw new XmlException("Missing or invalid Name attribute of Enumeration node");
            }

            if (String.IsNullOrEmpty(elseValue))
            {
                throw new XmlException("Missing or invalid Else attribute of Enumeration node");
            }

            // read children elements
            List<int> values            = new List<int>();
            List<string> names          = new List<string>();

            // End tags of "Element" are skipped and the "Enumeration" end tag stops the loop. Any
            // other end tag, or any start node not named "Element", throws, so text or foreign
            // children are rejected.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement)
                {
                    if (reader.Name == "Element")
                    {
                        continue;   // skip the end element of the child
                    }
                    else if (reader.Name == "Enumeration")
                    {
                        break;      // end of element was reached, exit loop.
                    }

                    // invalid end element for the enumeration (only "Element" and "Enumeration" are valid end elements)
                    throw new XmlException(String.Format("Invalid child node for {0} type.", typeof(ToolKitEnumerationDefinition).Name));
                }
                else if (reader.NodeType != XmlNodeType.Element || reader.Name != "Element")
                {
                    // invalid node type for a child item (only "Element" nodes are valid children
                    throw new XmlException(String.Format("Invalid child node for {0} type.", typeof(ToolKitEnumerationDefinition).Name));
                }

                string eName                    = reader.GetAttribute("Name");
                int eValue;

                if (String.IsNullOrEmpty(eName))
                {
                    throw new XmlException("Missing or invalid Name attribute of Element node");
                }
                // TryParse fails both when the attribute is absent (null) and when it is not an
                // integer, so either case is reported as the same error.
                if (!int.TryParse(reader.GetAttribute("Value"), out eValue))
                {
                    throw new XmlException("Missing or invalid Value attribute of Element node");
                }

                // Repeated values keep the first name: Value 3 named "A" and then "B" stores only
                // "A". Repeated names with different values are all kept.
                if (!values.Contains(eValue))
                {
                    values                      .Add(eValue);
                    names                       .Add(eName);
                }
            }

            return new ToolKitEnumerationDefinition(name, elseValue, values, names);
        }

        public string Name
        {
            get;
            private set;
        }

        public string Else
        {
            get;
            private set;
        }

        /// <summary>
        /// Gives an empty Name and the default Else; both other constructors run this first.
        /// </summary>
        public ToolKitEnumerationDefinition()
        {
            this.Name                               = String.Empty;
            this.Else                               = ToolKitEnumerationDefinition.DEFAULT_ELSE;
        }

        /// <summary>
        /// A null sequence yields an empty table; for each key only the first tuple is added.
        /// </summary>
        public ToolKitEnumerationDefinition(string name, string elseValue, IEnumerable<Tuple<int, string>> elements = null) : this()
        {
            this.Name                               = name;
            this.Else                               = elseValue;

            if (elements != null)
            {
                foreach (Tuple<int, string> element in elements)
                {
                    if (!this.ContainsKey(element.Item1))
                    {
                        this.Add(element.Item1, element.Item2);
                    }
                }
            }
        }

        public ToolKitEnumerationDefinition(string name, string elseValue, IEnumerable<int> values = null, IEnumerable<string> names = null) : this()
        {
            this.Name                               = name;
            this.Else                               = elseValue;

            // Nothing is added unless both sequences are present and equally long; for example,
            // three values with two names give an empty table rather than an error.
            if (values != null && names != null && values.Count() == names.Count())
            {
                for (int i = 0; i < values.Count(); ++i)
                {
                    if (!this.ContainsKey(values.ElementAt(i)))
                    {
                        this.Add(values.ElementAt(i), names.ElementAt(i));
                    }
                }
            }
        }
    }
}
