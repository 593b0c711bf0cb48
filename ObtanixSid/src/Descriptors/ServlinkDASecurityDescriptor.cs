/*
 * Holds the three parameter descriptors, for password, level and random number, that a security
 * exchange in a SID file uses. The XML constructor matches each child element name against the
 * three constants and parses that element through DataItemParser into a throwaway table, keeping
 * the first descriptor produced. Unknown children are only traced. All three must be present, or
 * an XmlException is thrown. The second constructor assigns them directly, and the properties stay
 * settable afterwards.
 */
using System.Collections;
using System.Diagnostics;
using System.Xml;

namespace Obtanix.Sid.Descriptors
{
    public class ServlinkDASecurityDescriptor
    {
        /// <summary>
        /// Element names are compared exactly, so case matters.
        /// </summary>
        public const string PasswordParameterName = "PasswordDataItem";
        public const string LevelParameterName = "LevelDataItem";
        public const string RandomNumberParameterName = "RandomDataItem";

        public ServlinkDASecurityDescriptor(int schemaVersion, XmlNode securityNode, bool nullTerminateMaxLengthStrings)
        {
            foreach (XmlNode childNode in securityNode.ChildNodes)
            {
                if (childNode.Name.Equals(PasswordParameterName))
                {
                    // A repeated element overwrites the descriptor parsed earlier.
                    PasswordDescriptor = ParseDescriptor(schemaVersion, childNode, nullTerminateMaxLengthStrings);
                }
                else if (childNode.Name.Equals(LevelParameterName))
                {
                    LevelDescriptor = ParseDescriptor(schemaVersion, childNode, nullTerminateMaxLengthStrings);
                }
                else if (childNode.Name.Equals(RandomNumberParameterName))
                {
                    RandomNumberDescriptor = ParseDescriptor(schemaVersion, childNode, nullTerminateMaxLengthStrings);
                }
                else
                {
                    Trace.WriteLine(string.Format("Unexpected child node ({0}) in ServlinkDASecurity in SID file.",
                            childNode.Name), "SID Parser");
                }
            }

            // This check throws XmlException rather than FormatException, so callers catching only
            // FormatException won't handle a missing element.
            if (PasswordDescriptor == null || LevelDescriptor == null || RandomNumberDescriptor == null)
            {
                throw new XmlException("Invalid security protocol type.");
            }
        }

        public ServlinkDASecurityDescriptor(ParameterDescriptor passwordDescriptor, ParameterDescriptor levelDescriptor,
            ParameterDescriptor randomNumberDescriptor)
        {
            PasswordDescriptor = passwordDescriptor;
            LevelDescriptor = levelDescriptor;
            RandomNumberDescriptor = randomNumberDescriptor;
        }

        /// <summary>
        /// Parses one data item element and returns a descriptor from the table it fills.
        /// </summary>
        private ParameterDescriptor ParseDescriptor(int schemaVersion, XmlNode dataItemNode,
            bool nullTerminateMaxLengthStrings)
        {
            Hashtable parameterDescriptors = new Hashtable();
            // nullTerminateMaxLengthStrings goes through as DataItemParser's last argument, where
            // the function descriptors pass true.
            DataItemParser dataItemParser = new DataItemParser(schemaVersion, dataItemNode, null, parameterDescriptors,
                null, nullTerminateMaxLengthStrings);
            dataItemParser.ParseDataItem();
            IEnumerator iterator = parameterDescriptors.Values.GetEnumerator();
            // If the element produced no descriptor, MoveNext returns false and reading Current
            // throws InvalidOperationException. If it produced several, Hashtable order decides
            // which one is returned.
            iterator.MoveNext();
            return (ParameterDescriptor)iterator.Current;
        }

        public ParameterDescriptor PasswordDescriptor { get; set; }

        public ParameterDescriptor LevelDescriptor { get; set; }

        public ParameterDescriptor RandomNumberDescriptor { get; set; }
    }
}
