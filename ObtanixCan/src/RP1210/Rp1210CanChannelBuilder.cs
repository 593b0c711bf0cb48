/*
 * Discovers RP1210 adapters from Windows INI files and produces one builder per device or per
 * channel. RP121032.ini in the Windows folder lists API names. Each API needs its own .ini in the
 * Windows folder and a .dll of the same name in the system folder, or it is skipped. From that
 * .ini it gathers the vendor name, the CAN formats, and the device IDs and speeds of every
 * protocol whose ProtocolString is exactly "CAN". Builders only store these values; CreateChannel
 * passes them to a new Rp1210CanChannel, which loads the DLL and connects.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.ComponentModel;

namespace Obtanix.Can.RP1210
{
    public class Rp1210CanChannelBuilder : ICanChannelBuilder
    {
        private readonly int _deviceID;
        private readonly int _channel;
        private readonly List<string> _baudRates;
        private readonly List<string> _CANFormats;
        private readonly string _DLL;
        /// <summary>
        /// Display name built during discovery, for example the vendor name, device description,
        /// "Device 3" and, on multi-channel devices, "Chan 1".
        /// </summary>
        private readonly string _canChannelIdentifier;
        private readonly ISynchronizeInvoke _synchronizingObject;

        // Code from http://msdn.microsoft.com/en-us/library/1t2218zy(VS.80).aspx
        [DllImport("kernel32", CharSet = CharSet.Ansi, SetLastError = false, EntryPoint = "GetPrivateProfileString")]
        private static extern int GetPrivateProfileString(string section,
                string key, string def, StringBuilder retVal,
                int size, string filePath);

        /// <summary>
        /// Only stores the values; nothing is validated or loaded until CreateChannel runs.
        /// </summary>
        public Rp1210CanChannelBuilder(int deviceID, int channel, string DLL, string canChannelIdentifier, List<string> baudRates, List<string> CANFormats, ISynchronizeInvoke synchronizingObject)
        {
            _canChannelIdentifier = canChannelIdentifier;
            _synchronizingObject = synchronizingObject;
            _deviceID = deviceID;
            _channel = channel;
            _DLL = DLL;
            _baudRates = baudRates;
            _CANFormats = CANFormats;
        }

        // Code from http://msdn.microsoft.com/en-us/library/1t2218zy(VS.80).aspx
        /// <summary>
        /// This subroutine reads the data from an INI file.  It's one of the preferred methods of config file reading
        /// 1. Easy enough to use, but has more overhead.  Generally only good for small quick and dirty files
        /// </summary>
        /// <param name="Section"></param>
        /// <param name="Key"></param>
        /// <param name="path"></param>
        public static string IniReadValue(string Section, string Key, string path)
        {
            StringBuilder temp = new StringBuilder(1024);
            GetPrivateProfileString(Section, Key, "", temp, temp.Capacity, path);
            return temp.ToString();
        }

        public static ICanChannelBuilder[] CreateChannelBuilders(ISynchronizeInvoke synchronizingObject)
        {
            System.Collections.Generic.List<ICanChannelBuilder> canChannelBuilders = new System.Collections.Generic.List<ICanChannelBuilder>();
            try
            {
                string dllSysPath = System.Environment.SystemDirectory;
                string windowsDirectory = System.Environment.GetFolderPath(Environment.SpecialFolder.Windows);
                string path = windowsDirectory + Path.DirectorySeparatorChar + "RP121032.ini";
                if (File.Exists(path))
                {
                    // Entries are split on commas, empty ones are dropped and the rest are
                    // trimmed, so "A, B,," yields A and B.
                    foreach (string api in IniReadValue("RP1210Support", "APIImplementations", path).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Trim()).ToList())
                    {
                        string apiIniPath = windowsDirectory + Path.DirectorySeparatorChar + api + ".ini";
                        string dll = dllSysPath + Path.DirectorySeparatorChar + api + ".dll";
                        if (File.Exists(apiIniPath) && File.Exists(dll))
                        {
                            string vendName = IniReadValue("VendorInformation", "Name", apiIniPath).Trim();
                            List<string> CANFormats = IniReadValue("VendorInformation", "CANFormatsSupported", apiIniPath).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Trim()).ToList();
                            List<string> Protocols = IniReadValue("VendorInformation", "Protocols", apiIniPath).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Trim()).ToList();
                            // HashSets keep IDs and speeds that repeat across protocols only once.
                            // Every device of one API gets the same speed list and the same
                            // CANFormats list instance.
                            HashSet<string> Devices = new HashSet<string>();
                            HashSet<string> BaudRates = new HashSet<string>();
                            foreach (string protocol in Protocols)
                            {
                                // This compares the raw INI value without trimming, so only
                                // protocols whose string is exactly "CAN" contribute devices and
                                // speeds.
                                if (IniReadValue("ProtocolInformation" + protocol, "ProtocolString", apiIniPath) == "CAN")
                                {
                                    Devices.UnionWith(IniReadValue("ProtocolInformation" + protocol, "Devices", apiIniPath).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Trim()));
                                    BaudRates.UnionWith(IniReadValue("ProtocolInformation" + protocol, "ProtocolSpeed", apiIniPath).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Trim()));
                                }
                            }
                            foreach (string deviceID in Devices)
                            {
                                string multiChannelCount = IniReadValue("DeviceInformation" + deviceID, "MultiCANChannels", apiIniPath).Trim();
                                string deviceDescription = IniReadValue("DeviceInformation" + deviceID, "DeviceDescription", apiIniPath).Trim();
                                int numChannel = 0;
                                // A numeric MultiCANChannels n yields channels 1..n, so "2" gives
                                // Chan 1 and Chan 2. A missing or non-numeric value yields one
                                // builder with channel 0, which the channel leaves out of its
                                // protocol string.
                                if (Int32.TryParse(multiChannelCount, out numChannel))
                                {
                                    for (int i = 0; i < numChannel; i++)
                                    {
                                        // Convert.ToInt16 throws on a non-numeric device ID; the
                                        // catch below then ends the whole scan.
                                        canChannelBuilders.Add(new Rp1210CanChannelBuilder(Convert.ToInt16(deviceID), i + 1, dll, (vendName + " " + deviceDescription + " Device " + deviceID + " Chan " + (i + 1)), BaudRates.ToList<string>(), CANFormats, synchronizingObject));
                                    }
                                }
                                else
                                {
                                    canChannelBuilders.Add(new Rp1210CanChannelBuilder(Convert.ToInt16(deviceID), 0, dll, (vendName + " " + deviceDescription + " Device " + deviceID), BaudRates.ToList<string>(), CANFormats, synchronizingObject));
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception stops enumeration, but the builders collected before it are still
                // returned.
                Trace.WriteLine(ex);
                // It's not a fatal error if something goes wrong while trying to enumerate RP1210 Interfaces
            }

            return canChannelBuilders.ToArray();
        }

        /// <summary>Creates an <see cref="Rp1210CanChannel"/>.</summary>
        public ICanChannel CreateChannel(ICanApplicationProtocolFactory applicationProtocolFactory, BaudRateMode baudRate)
        {
            // Every call builds a new channel, which loads the DLL and connects a new RP1210
            // client.
            return new Rp1210CanChannel(applicationProtocolFactory, _deviceID, _channel, _DLL, _baudRates, _CANFormats, baudRate, _synchronizingObject);
        }

        public string CanChannelIdentifier
        {
            get { return _canChannelIdentifier; }
        }
    }
}
