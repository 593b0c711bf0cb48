/*
 * Holds the XCP timing limits and the seed-and-key library path read from a SID file's XML. The
 * constructor fills every timing with a default. ParseCommunicationProperties then overwrites
 * timings from the attributes of its node, and ParseSeedKeyDll sets the library path. The timing
 * setters are private, so only the constructor and the parse method can change them.
 */
namespace Obtanix.Sid
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Xml;

    public class XcpApplicationProtocolConfiguration
    {
        /// <summary>
        /// Shared 2 s default for every timing except program start, which uses the 10 s value
        /// below. These static fields are only read in the constructor, so changing them affects
        /// only instances built afterwards.
        /// </summary>
        internal static TimeSpan DefaultTimeout = TimeSpan.FromSeconds(2);
        internal static TimeSpan DefaultProgramStartTimeout = TimeSpan.FromSeconds(10);

        public XcpApplicationProtocolConfiguration()
        {
            MaxResponseTime = DefaultTimeout;
            // MaxBuildChecksumTime and MaxConnectTime are not set by ParseCommunicationProperties,
            // so they always keep these defaults.
            MaxBuildChecksumTime = DefaultTimeout;
            MaxProgramStartTime = DefaultProgramStartTimeout;
            MaxProgramClearTime = DefaultTimeout;
            MaxProgramTime = DefaultTimeout;
            MaxConnectTime = DefaultTimeout;
            MinBusyDelay = DefaultTimeout;
        }

        public TimeSpan MaxResponseTime { get; private set; }

        public TimeSpan MaxBuildChecksumTime { get; private set; }

        public TimeSpan MaxProgramStartTime { get; private set; }

        public TimeSpan MaxProgramClearTime { get; private set; }

        public TimeSpan MaxProgramTime { get; private set; }

        public TimeSpan MaxConnectTime { get; private set; }

        public TimeSpan MinBusyDelay { get; private set; }

        public string SeedAndKeyFunctionDllPath { get; set; }

        public bool ContainsSecurityDllPath
        {
            get { return !string.IsNullOrEmpty(SeedAndKeyFunctionDllPath); }
        }


        /// <summary>
        /// Each attribute value is a whole number of milliseconds converted with XmlConvert, which
        /// throws on malformed text. Names are matched case-sensitively, and unknown names are only
        /// traced. T1 and T7 are required: if either is missing, a FormatException is thrown after
        /// the loop, once the values that were found have already been applied.
        /// </summary>
        public void ParseCommunicationProperties(XmlNode xcpCommunicationPropertiesNode)
        {
            bool foundT1 = false;
            bool foundT7 = false;

            foreach (XmlNode node in xcpCommunicationPropertiesNode.Attributes)
            {
                if (node.Name.Equals("MaxResponseMilliSecT1"))
                {
                    MaxResponseTime = TimeSpan.FromMilliseconds(XmlConvert.ToInt32(node.Value));
                    foundT1 = true;
                }
                else if (node.Name.Equals("MinBusyDelayMilliSecT7"))
                {
                    // Parsed as unsigned, so a negative T7 throws, unlike the signed timings.
                    MinBusyDelay = TimeSpan.FromMilliseconds(XmlConvert.ToUInt32(node.Value));
                    foundT7 = true;
                }
                else if (node.Name.Equals("MaxProgramStartMilliSecT3"))
                {
                    MaxProgramStartTime = TimeSpan.FromMilliseconds(XmlConvert.ToInt32(node.Value));
                }
                else if (node.Name.Equals("MaxProgramClearMilliSecT4"))
                {
                    MaxProgramClearTime = TimeSpan.FromMilliseconds(XmlConvert.ToInt32(node.Value));
                }
                else if (node.Name.Equals("MaxProgramMilliSecT5"))
                {
                    MaxProgramTime = TimeSpan.FromMilliseconds(XmlConvert.ToInt32(node.Value));
                }
                else
                {
                    Trace.WriteLine(string.Format("Unexpected attribute ({0}) in XCP CommunicationProperties in SID file.", node.Name), "SID Parser");
                }
            }

            if (!foundT1 || !foundT7)
            {
                throw new FormatException("Missing required xcp communication properties");
            }
        }

        /// <summary>
        /// Takes the first attribute, in document order, named SecurityKeyLibrary or Name and
        /// combines its value with the SID file's directory. Path.Combine returns the value
        /// unchanged when it is an absolute path. Throws FormatException when no path is set
        /// afterwards.
        /// </summary>
        public void ParseSeedKeyDll(XmlNode xcpElementNode, string fileDirectory)
        {
            foreach (XmlNode node in xcpElementNode.Attributes)
            {
                if (node.Name.Equals("SecurityKeyLibrary") || node.Name.Equals("Name"))
                {
                    SeedAndKeyFunctionDllPath = Path.Combine(fileDirectory, node.Value);
                    break;
                }
            }

            if (string.IsNullOrEmpty(SeedAndKeyFunctionDllPath))
            {
                throw new FormatException("Missing required SecurityKeyLibrary attribute in XCP Security");
            }
        }

    }
}
