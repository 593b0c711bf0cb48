// Connection view models of the LECM Aux platform: the control's CAN/XCP connection, its database, device, security library and monitored channels.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using LECMAuxPlatform.Core.Enumerations;
using LECMAuxPlatform.Core.Models;
using ObdaFen.Common.Commands;
using ObdaFen.Core.CAN;
using ObdaFen.Core.XCP;
using ObdaFen.Core.XCP.CAN;
using ObdaFen.Protocols.Xcp;

namespace LECMAuxPlatform.Core.ViewModels
{
    public sealed class CylinderViewModel
    {
        public CylinderViewModel(int number, bool isValid)
        {
            Number = number;
            IsValid = isValid;
        }

        public int Number { get; private set; }
        public bool IsValid { get; private set; }
        public string Name { get { return string.Format("Cylinder {0}", Number); } }
    }

    public sealed class KnockWindowViewModel
    {
        public KnockWindowViewModel(KnockWindowSelect knockWindow) { KnockWindow = knockWindow; }

        public KnockWindowSelect KnockWindow { get; private set; }

        /// <summary>The window number written to the control's window select; Off is 0.</summary>
        public int Index { get { return (int)KnockWindow; } }
        public string Name { get { return KnockWindow.ToString(); } }
    }

    public sealed class XCPSecurityLibraryViewModel
    {
        public XCPSecurityLibraryViewModel(XCPSecurityDll dll) { Dll = dll; }

        public XCPSecurityDll Dll { get; private set; }
        public string FilePath { get { return Dll.SecurityFileInfo?.FullName; } }
        public bool SupportsPasswordBasedSecurity { get { return Dll.SupportsPasswordBasedSecurity; } }
        public bool SupportsSeedKeySecurity { get { return Dll.SupportsSeedKeySecurity; } }
        public bool SupportsCalPag { get { return Dll.SupportsCalPag; } }
        public bool SupportsDaq { get { return Dll.SupportsDaq; } }
    }

    /// <summary>
    /// A further CAN channel that listens to the control's shared memory regions. Its settings are kept
    /// as "channel;baud rate;enabled".
    /// </summary>
    public sealed class SharedMemoryRegionCANConnectionViewModel
    {
        public SharedMemoryRegionCANConnectionViewModel(string channel) { Channel = channel; BaudRate = CANBaudRate.Baud500K; }

        public string Channel { get; private set; }
        public CANBaudRate BaudRate { get; set; }
        public bool IsEnabled { get; set; }

        public string SaveConfigurationsToString()
        {
            return string.Join(";", Channel, BaudRate, IsEnabled);
        }

        public bool TryRestoreSettingsFromConfigurationString(string configuration)
        {
            string[] parts = (configuration ?? string.Empty).Split(';');
            CANBaudRate baudRate;
            bool isEnabled;
            if (parts.Length != 3 || parts[0] != Channel || !Enum.TryParse(parts[1], out baudRate) || !bool.TryParse(parts[2], out isEnabled))
                return false;
            BaudRate = baudRate;
            IsEnabled = isEnabled;
            return true;
        }
    }

    public sealed class LECMAuxCANConnectionViewModel : INotifyPropertyChanged
    {
        private ASAPDatabaseViewModel mDatabase;
        private XCPSecurityLibraryViewModel mSecurityLibrary;
        private ASAPDeviceInstanceViewModel mDevice;
        private LECMConnectionState mState;
        private string mChannel;
        private List<SharedMemoryRegionCANConnectionViewModel> mMonitorConnections;

        public LECMAuxCANConnectionViewModel()
        {
            Connection = new LECMAuxXCPConnection();
            Model = new LECMAuxModel();
            BaudRate = CANBaudRate.Baud500K;
            InitializeAccess = true;
            Connection.PropertyChanged += OnConnectionPropertyChanged;
            ConnectCommand = new RelayCommand(ExecuteConnect, CanExecuteConnect);
            DisconnectCommand = new RelayCommand(x => Connection.Disconnect(), x => Connection.ConnectionState != XCPMasterConnectionState.Disconnected);
        }

        public LECMAuxXCPConnection Connection { get; private set; }
        public LECMAuxModel Model { get; private set; }
        public ICommand ConnectCommand { get; private set; }
        public ICommand DisconnectCommand { get; private set; }
        /// <summary>The driver's channels, asked for when first needed.</summary>
        public IEnumerable<string> AvailableChannels { get { return Connection.AvailableChannels; } }
        /// <summary>The channel to connect on; the driver's first channel until one is chosen.</summary>
        public string Channel
        {
            get { return mChannel ?? (mChannel = AvailableChannels.FirstOrDefault()); }
            set { mChannel = value; }
        }
        public CANBaudRate BaudRate { get; set; }
        public bool InitializeAccess { get; set; }
        public IEnumerable<SharedMemoryRegionCANConnectionViewModel> MonitorConnections
        {
            get { return mMonitorConnections ?? (mMonitorConnections = AvailableChannels.Select(x => new SharedMemoryRegionCANConnectionViewModel(x)).ToList()); }
        }

        public LECMConnectionState State
        {
            get { return mState; }
            private set
            {
                mState = value;
                StateChanged?.Invoke(this, EventArgs.Empty);
                UpdateProperty("State");
            }
        }

        public ASAPDatabaseViewModel Database
        {
            get { return mDatabase; }
            set
            {
                mDatabase = value;
                Device = null;
                UpdateProperty("Database");
                UpdateProperty("Devices");
            }
        }

        public XCPSecurityLibraryViewModel SecurityLibrary
        {
            get { return mSecurityLibrary; }
            set
            {
                mSecurityLibrary = value;
                Connection.SecurityDll = value?.Dll;
                UpdateProperty("SecurityLibrary");
            }
        }

        /// <summary>The XCP-on-CAN instances of every device of the database.</summary>
        public IEnumerable<ASAPDeviceInstanceViewModel> Devices
        {
            get { return mDatabase == null ? Enumerable.Empty<ASAPDeviceInstanceViewModel>() : mDatabase.Devices.SelectMany(x => x.Instances).Where(x => x.XCPOnCAN != null).ToArray(); }
        }

        public ASAPDeviceInstanceViewModel Device
        {
            get { return mDevice; }
            set
            {
                mDevice = value;
                Connection.Device = value;
                Model.Bind(value?.Parent?.Device);
                DataInterfaceChanged?.Invoke(this, EventArgs.Empty);
                UpdateProperty("Device");
            }
        }

        public EngineConfigurationDataInterface EngineConfigurationDataInterface { get { return Model.EngineConfigurationDataInterface; } }
        public EncoderDataInterface EncoderDataInterface { get { return Model.EncoderDataInterface; } }
        public RTCDCDataInterface RTCDCDataInterface { get { return Model.RTCDCDataInterface; } }
        public RTCDCDemoDataInterface RTCDCDemoDataInterface { get { return Model.RTCDCDemoDataInterface; } }
        public KnockDataInterface KnockDataInterface { get { return Model.KnockDataInterface; } }
        public KnockReferenceDataInterface KnockReferenceDataInterface { get { return Model.KnockReferenceDataInterface; } }
        public KnockConfigurationDataInterface KnockConfigurationDataInterface { get { return Model.KnockConfigurationDataInterface; } }
        public IEnumerable<RTCDCCylinderCyclicRegionDataInterface> RTCDCCylinderCyclicDataInterfaces { get { return Model.RTCDCCylinderCyclicDataInterfaces; } }
        public IEnumerable<KnockCylinderIntensityRegionDataInterface> KnockRatioDataInterfaces { get { return Model.KnockRatioDataInterfaces; } }

        public event EventHandler DataInterfaceChanged;
        public event EventHandler StateChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        private bool CanExecuteConnect(object parameter)
        {
            return !Connection.IsConnected && mDevice != null && !string.IsNullOrEmpty(Channel);
        }

        /// <summary>Connects, then reads the engine configuration so the supported cylinders are known.</summary>
        private void ExecuteConnect(object parameter)
        {
            if (Connection.Connect(Channel, BaudRate, InitializeAccess))
            {
                ObdaFen.Protocols.Xcp.XCPUploadResult result;
                var cylinders = EngineConfigurationDataInterface.Model.NumberOfCylinders;
                if (Connection.Upload(cylinders.Variable, out result) && !result.HasError)
                    cylinders.UpdateValue(result.Value);
                Model.IsApplicationIdentifierConflicted = Connection.ConnectionInfo.IsApplicationIdentifierConflicted;
                DataInterfaceChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private void OnConnectionPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "ConnectionState")
                return;
            switch (Connection.ConnectionState)
            {
                case XCPMasterConnectionState.Connected: State = LECMConnectionState.Connected; break;
                case XCPMasterConnectionState.Connecting: State = LECMConnectionState.Connecting; break;
                default: State = LECMConnectionState.Disconnected; break;
            }
        }

        private void UpdateProperty(string name) { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name)); }
    }

    /// <summary>
    /// Reads the per-cylinder cyclic regions in the background while connected and announces each new
    /// cycle to the listeners of the region's data interface.
    /// </summary>
    public sealed class BackgroundViewModel
    {
        private readonly LECMAuxCANConnectionViewModel mAux;
        private int mBusy;

        public BackgroundViewModel(LECMAuxCANConnectionViewModel aux)
        {
            mAux = aux;
            Timer = new System.Windows.Threading.DispatcherTimer(TimeSpan.FromMilliseconds(100), System.Windows.Threading.DispatcherPriority.Background, OnTimer, System.Windows.Threading.Dispatcher.CurrentDispatcher) { IsEnabled = true };
        }

        public System.Windows.Threading.DispatcherTimer Timer { get; private set; }

        private async void OnTimer(object sender, EventArgs e)
        {
            if (!mAux.Connection.IsConnected || Interlocked.CompareExchange(ref mBusy, 1, 0) != 0)
                return;
            try
            {
                foreach (var region in mAux.RTCDCCylinderCyclicDataInterfaces.Where(x => x.DataInterfaceStatus == DataInterfaceStatus.Supported).ToArray())
                {
                    if (await UpdateAsync(region.Model, region.Model.CycleNumber))
                        region.RaiseNewDataAvailable();
                }
                foreach (var region in mAux.KnockRatioDataInterfaces.Where(x => x.DataInterfaceStatus == DataInterfaceStatus.Supported).ToArray())
                {
                    if (await UpdateAsync(region.Model, region.Model.EventNumber))
                        region.RaiseNewDataAvailable();
                }
            }
            finally
            {
                Interlocked.Exchange(ref mBusy, 0);
            }
        }

        /// <summary>Uploads every item of the model; true when the counter item moved on.</summary>
        private async Task<bool> UpdateAsync(DataInterfaceModel model, Interfaces.IDataItem counter)
        {
            object before = counter.IsDataValid ? counter.Value.ToString() : null;
            var items = model.GetDataItems().ToArray();
            var results = (await mAux.Connection.Upload(items.Select(x => x.Variable))).ToArray();
            for (int i = 0; i < items.Length; i++)
            {
                if (results[i] != null && !results[i].HasError)
                    items[i].UpdateValue(results[i].Value);
                else
                    items[i].ResetValue();
            }
            return counter.IsDataValid && !Equals(before, counter.Value.ToString());
        }
    }
}
