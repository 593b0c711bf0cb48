// XCP-on-CAN master of the LECM Aux platform: connects to the control through the Kvaser CAN connection of ObdaFen.Core and reads/writes XCP variables.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using canlibCLSNET;
using ObdaFen;
using ObdaFen.Core.CAN;
using ObdaFen.Core.XCP;
using ObdaFen.Core.XCP.CAN;
using ObdaFen.Protocols.Xcp;
using ObdaFen.Protocols.Xcp.Interfaces;
using XCPSecurityPrivilege = ObdaFen.Core.XCP.XCPSecurityPrivilege;

namespace LECMAuxPlatform.Core.ViewModels
{
    public sealed class CANIdentifier : INotifyPropertyChanged
    {
        private int mIdentifier;
        private bool mIsExtended;

        public CANIdentifier(int identifier, bool isExtended)
        {
            mIdentifier = identifier;
            mIsExtended = isExtended;
        }

        public int Identifier { get { return mIdentifier; } set { mIdentifier = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Identifier")); } }
        public bool IsExtended { get { return mIsExtended; } set { mIsExtended = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsExtended")); } }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}

namespace LECMAuxPlatform.Core.Models
{
    using LECMAuxPlatform.Core.ViewModels;

    public sealed class XCPCANConfigurations
    {
        public bool UseDefaultIdentifiers { get; set; } = true;
        public CANIdentifier CommandId { get; } = new CANIdentifier(0, false);
        public CANIdentifier ResponseId { get; } = new CANIdentifier(0, false);
    }

    public sealed class XCPConnectionInfo
    {
        public string ApplicationIdentifier { get; internal set; }
        public string ExpectedApplicationIdentifier { get; internal set; }

        public bool IsApplicationIdentifierConflicted
        {
            get { return !string.IsNullOrEmpty(ExpectedApplicationIdentifier) && !string.Equals(ApplicationIdentifier, ExpectedApplicationIdentifier, StringComparison.OrdinalIgnoreCase); }
        }
    }

    public sealed class LECMAuxXCPConnection : INotifyPropertyChanged
    {
        private const byte PID_RES = 0xFF;
        private const int TIMEOUT_MS = 500;

        private XCPConcurrentCANConnection mCAN;
        private CANChannel mChannel;
        private readonly BlockingCollection<byte[]> mResponses = new BlockingCollection<byte[]>();
        private readonly object mCommandLock = new object();
        private XCPMasterConnectionState mConnectionState;
        private bool mIsLittleEndian = true;
        private int mCommandIdentifier;
        private bool mCommandIsExtended;

        public XCPMasterConnectionState ConnectionState
        {
            get { return mConnectionState; }
            private set
            {
                mConnectionState = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ConnectionState"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsConnected"));
            }
        }

        public bool IsConnected { get { return mConnectionState == XCPMasterConnectionState.Connected; } }
        public XCPCANConfigurations CANConfigurations { get; } = new XCPCANConfigurations();
        public XCPConnectionInfo ConnectionInfo { get; } = new XCPConnectionInfo();
        public XCPSecurityDll SecurityDll { get; set; }
        public string SecurityPassword { get; set; }
        public ASAPDeviceInstanceViewModel Device { get; set; }

        public event EventHandler<XCPConnectionLossEventArgs> ConnectionLost;
        public event PropertyChangedEventHandler PropertyChanged;

        private XCPConcurrentCANConnection CAN
        {
            get
            {
                if (mCAN == null)
                {
                    AutoResetEvent daq = new AutoResetEvent(false);
                    mCAN = new XCPConcurrentCANConnection(0, 0, OnResponse, x => { }, x => { }, ref daq, false);
                }
                return mCAN;
            }
        }

        /// <summary>Names of the CAN channels the driver reports.</summary>
        public IEnumerable<string> AvailableChannels { get { return CAN.Select(x => x.Name).ToArray(); } }

        public bool Connect(string channel, CANBaudRate baudRate, bool initializeAccess)
        {
            Disconnect();
            if (!CAN.GetCANChannel(channel, out mChannel) || mChannel == null)
                return false;
            // The database's identifiers mark an extended identifier with bit 31, as ASAM XCP on CAN does.
            uint master = Device?.XCPOnCAN?.MasterID ?? 0, slave = Device?.XCPOnCAN?.SlaveID ?? 0;
            mCommandIdentifier = CANConfigurations.UseDefaultIdentifiers ? (int)(master & 0x7FFFFFFF) : CANConfigurations.CommandId.Identifier;
            mCommandIsExtended = CANConfigurations.UseDefaultIdentifiers ? (master & 0x80000000) != 0 : CANConfigurations.CommandId.IsExtended;
            CAN.SlaveToMasterID = CANConfigurations.UseDefaultIdentifiers ? (int)(slave & 0x7FFFFFFF) : CANConfigurations.ResponseId.Identifier;
            ConnectionState = XCPMasterConnectionState.Connecting;
            CAN.OpenConnection(mChannel, ToCanlibBitrate(baudRate), !initializeAccess);
            CAN.ReceiveRXMessages(true);
            byte[] response;
            if (!Command(new byte[] { 0xFF, 0x00 }, out response) || response.Length < 8)
            {
                Disconnect();
                return false;
            }
            mIsLittleEndian = (response[2] & 0x01) == 0;
            ConnectionInfo.ApplicationIdentifier = ReadApplicationIdentifier();
            ConnectionInfo.ExpectedApplicationIdentifier = Device?.Parent?.Name;
            if (SecurityDll != null)
            {
                Unlock(XCPSecurityPrivilege.Cal);
                Unlock(XCPSecurityPrivilege.Daq);
            }
            ConnectionState = XCPMasterConnectionState.Connected;
            return true;
        }

        public void Disconnect()
        {
            if (mChannel != null)
            {
                if (IsConnected)
                {
                    byte[] response;
                    Command(new byte[] { 0xFE }, out response);
                }
                CAN.ReceiveRXMessages(false);
                CAN.CloseConnection(mChannel);
                mChannel = null;
            }
            if (mConnectionState != XCPMasterConnectionState.Disconnected)
                ConnectionState = XCPMasterConnectionState.Disconnected;
        }

        public bool Upload(IXCPVariable variable, out XCPUploadResult result)
        {
            byte[] buffer;
            if (variable == null || variable.ECUAddress == null || variable.Converter == null)
            {
                result = new XCPUploadResult(variable, "Variable has no address.");
                return false;
            }
            if (!ReadMemory(variable.ECUAddress.Value, variable.ECUAddressExtension ?? 0, variable.Converter.TotalNumberOfBytes, out buffer))
            {
                result = new XCPUploadResult(variable, "Upload failed.");
                return false;
            }
            result = new XCPUploadResult(variable, variable.Converter.ConvertFromMemory(buffer, 0, mIsLittleEndian));
            return true;
        }

        public Task<IEnumerable<XCPUploadResult>> Upload(IEnumerable<IXCPVariable> variables)
        {
            return Task.Run<IEnumerable<XCPUploadResult>>(() => variables.Select(v =>
            {
                XCPUploadResult result;
                Upload(v, out result);
                return result;
            }).ToArray());
        }

        public bool Download(IXCPVariable variable, IConvertible value, out XCPDownloadResult result)
        {
            result = null;
            if (variable == null || variable.ECUAddress == null || variable.Converter == null || !IsConnected)
                return false;
            byte[] buffer = new byte[variable.Converter.TotalNumberOfBytes];
            variable.Converter.ConvertToMemory(value, buffer, 0, mIsLittleEndian);
            return WriteMemory(variable.ECUAddress.Value, variable.ECUAddressExtension ?? 0, buffer);
        }

        private void OnResponse(CANMessageData message)
        {
            mResponses.Add(message.Payload);
        }

        /// <summary>Sends one command and waits for its response; a negative response or a timeout fails.</summary>
        private bool Command(byte[] command, out byte[] response)
        {
            lock (mCommandLock)
            {
                while (mResponses.TryTake(out response)) { }
                if (!CAN.SendCANMessage(mChannel, mCommandIdentifier, command, command.Length, mCommandIsExtended ? Canlib.canMSG_EXT : Canlib.canMSG_STD) || !mResponses.TryTake(out response, TIMEOUT_MS))
                {
                    response = null;
                    if (IsConnected)
                    {
                        ConnectionState = XCPMasterConnectionState.Disconnected;
                        ConnectionLost?.Invoke(this, new XCPConnectionLossEventArgs());
                    }
                    return false;
                }
                return response.Length > 0 && response[0] == PID_RES;
            }
        }

        private byte[] Address(byte command, int count, int extension, int address)
        {
            byte[] addressBytes = BitConverter.GetBytes(address);
            if (!mIsLittleEndian)
                Array.Reverse(addressBytes);
            return new byte[] { command, (byte)count, 0, (byte)extension, addressBytes[0], addressBytes[1], addressBytes[2], addressBytes[3] };
        }

        private bool ReadMemory(int address, int extension, int count, out byte[] buffer)
        {
            buffer = new byte[count];
            byte[] response;
            for (int offset = 0; offset < count; offset += 7)
            {
                int n = Math.Min(7, count - offset);
                if (!Command(Address(0xF4, n, extension, address + offset), out response) || response.Length < n + 1)
                    return false;
                Array.Copy(response, 1, buffer, offset, n);
            }
            return true;
        }

        private bool WriteMemory(int address, int extension, byte[] data)
        {
            byte[] response;
            if (!Command(Address(0xF6, 0, extension, address), out response))
                return false;
            for (int offset = 0; offset < data.Length; offset += 6)
            {
                int n = Math.Min(6, data.Length - offset);
                byte[] command = new byte[2 + n];
                command[0] = 0xF0;
                command[1] = (byte)n;
                Array.Copy(data, offset, command, 2, n);
                if (!Command(command, out response))
                    return false;
            }
            return true;
        }

        /// <summary>GET_ID of the ASAM-MC2 file name, then the name itself read from the MTA the slave set.</summary>
        private string ReadApplicationIdentifier()
        {
            byte[] response;
            if (!Command(new byte[] { 0xFA, 0x01 }, out response) || response.Length < 8)
                return null;
            int length = mIsLittleEndian ? BitConverter.ToInt32(response, 4) : (response[4] << 24) | (response[5] << 16) | (response[6] << 8) | response[7];
            List<byte> name = new List<byte>();
            while (name.Count < length)
            {
                int n = Math.Min(7, length - name.Count);
                if (!Command(new byte[] { 0xF5, (byte)n }, out response) || response.Length < n + 1)
                    return null;
                name.AddRange(response.Skip(1).Take(n));
            }
            return System.Text.Encoding.ASCII.GetString(name.ToArray());
        }

        /// <summary>GET_SEED, key from the security library (or the password), UNLOCK.</summary>
        private bool Unlock(XCPSecurityPrivilege privilege)
        {
            byte[] response;
            if (!Command(new byte[] { 0xF8, 0x00, (byte)privilege }, out response) || response.Length < 2)
                return false;
            if (response[1] == 0)
                return true;
            byte[] seed = response.Skip(2).Take(response[1]).ToArray();
            byte[] key;
            string error;
            // A password selects the library's password-based key at ObdaFen.Core's default security level 8, as its XCP drivers do.
            if (!(string.IsNullOrEmpty(SecurityPassword) ? SecurityDll.CalculateKeyFromSeed(privilege, seed, out key, out error)
                : SecurityDll.CalculateKeyFromPassword(privilege, seed, 8, SecurityPassword, out key, out error)))
                return false;
            for (int offset = 0; offset < key.Length; offset += 6)
            {
                int n = Math.Min(6, key.Length - offset);
                byte[] command = new byte[2 + n];
                command[0] = 0xF7;
                command[1] = (byte)(key.Length - offset);
                Array.Copy(key, offset, command, 2, n);
                if (!Command(command, out response))
                    return false;
            }
            return true;
        }

        private static int ToCanlibBitrate(CANBaudRate baudRate)
        {
            switch (baudRate)
            {
                case CANBaudRate.Baud125K: return Canlib.canBITRATE_125K;
                case CANBaudRate.Baud250K: return Canlib.canBITRATE_250K;
                case CANBaudRate.Baud1000K: return Canlib.canBITRATE_1M;
                default: return Canlib.canBITRATE_500K;
            }
        }
    }
}
