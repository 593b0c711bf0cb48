namespace ObdaFen.Protocols.Xcp
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using Common;
    using Common.Settings;
    using Xcp.Interfaces;

    /// <summary>
    /// Contains information about a device in an ASAP database.
    /// </summary>
    public class ASAPDeviceViewModel : INotifyPropertyChanged
    {
        #region -- PUBLIC Properties --

        /// <summary>
        /// Gets the device.
        /// </summary>
        public ASAPDevice Device { get; private set; }


        /// <summary>
        /// Gets the root of this device's variables.
        /// </summary>
        public XCPVariableFolderViewModel Root { get; private set; }
        

        /// <summary>
        /// Gets the device's name.
        /// </summary>
        public string Name
        {
            get { return Device.Name; }
        }


        /// <summary>
        /// Gets a value indicating whether this device supports XCP on CAN.
        /// </summary>
        public bool SupportsXCPOnCAN
        {
            get { return Device.SupportsXCPOnCAN; }
        }


        /// <summary>
        /// Gets a value indicating whether this device supports XCP on TCP/IP.
        /// </summary>
        public bool SupportsXCPOnTcpIp
        {
            get { return Device.SupportsXCPOnTcpIp; }
        }


        /// <summary>
        /// Gets the XCP common infos of the device.
        /// </summary>
        public XCPCommon XCPCommon
        {
            get { return Device.XCPCommon; }
        }


        /// <summary>
        /// Gets all instances of this device.
        /// </summary>
        public IEnumerable<ASAPDeviceInstanceViewModel> Instances { get; private set; }

        #endregion


        #region -- CTOR --

        /// <summary>
        /// Creates a new instance of the <see cref="ASAPDeviceViewModel"/> class.
        /// </summary>
        /// <param name="device">The device to use.</param>
        public ASAPDeviceViewModel(ASAPDevice device)
        {
            // Instances must be created after Device is set, because each instance reads its
            // transport objects through Parent.Device.
            Device = device;
            Root = XCPVariableFolderViewModel.GenerateFolderStructureFromDevice(device);

            // CAN instances come first and TCP/IP ones after. The index restarts at 0 for each
            // transport, so 2 CAN and 1 TCP/IP slave give CAN 0, CAN 1, TcpIp 0.
            var instances = new List<ASAPDeviceInstanceViewModel>();

            for (int i = 0; i < Device.XCPOnCANInstanceCount; i++)
            {
                instances.Add(new ASAPDeviceInstanceViewModel(this, XCPInstanceType.CAN, i));
            }

            for (int i = 0; i < Device.XCPOnTcpIpInstanceCount; i++)
            {
                instances.Add(new ASAPDeviceInstanceViewModel(this, XCPInstanceType.TcpIp, i));
            }

            // The list is built once here and is not rebuilt if the device's instance counts
            // change later.
            Instances = instances;
        }

        #endregion


        #region -- INotifyPropertyChanged Events --

        /// <summary>
        /// A property on this instance has changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion


        /// <summary>
        /// Gets <see cref="UserSettings"/>.
        /// </summary>
        /// <returns>The <see cref="UserSettings"/>.</returns>
        public UserSettings GetSettings()
        {
            // Only Name is set, so nothing specific to this device is stored in the returned
            // settings.
            return new UserSettings { Name = "ASAPDatabaseViewModel" };
        }


        /// <summary>
        /// Restores from <see cref="UserSettings"/>.
        /// </summary>
        /// <param name="settings">The <see cref="UserSettings"/>.</param>
        public void RestoreSettings(UserSettings settings)
        {
        }
    }


    /// <summary>
    /// Contains an interface to a specific instance of a device.
    /// </summary>
    public sealed class ASAPDeviceInstanceViewModel
    {
        #region PUBLIC Properties

        /// <summary>
        /// Gets the device of this instance.
        /// </summary>
        public ASAPDeviceViewModel Parent { get; private set; }


        /// <summary>
        /// Gets the name of this instance.
        /// </summary>
        public string Name { get; private set; }
        
        
        /// <summary>
        /// Gets the instance type.
        /// </summary>
        public XCPInstanceType InstanceType { get; private set; }
        
        
        /// <summary>
        /// Gets the instance index.
        /// </summary>
        public int Index { get; private set; }
        

        /// <summary>
        /// Gets the XCP on CAN object to this instance.
        /// </summary>
        public XCPOnCAN XCPOnCAN
        {
            // Index counts within one transport, so this refers to this instance only when
            // InstanceType is CAN. For a TcpIp instance it returns the CAN entry at the same
            // position, or null past the end of the list.
            get { return Parent.Device.XCPOnCANInstances.ElementAtOrDefault(Index); }
        }
        
        
        /// <summary>
        /// Gets the XCP on TCP/IP object to this instance.
        /// </summary>
        public XCPOnTcpIp XCPOnTcpIp
        {
            // Like XCPOnCAN, this matches this instance only when InstanceType is TcpIp; an
            // out-of-range Index yields null.
            get { return Parent.Device.XCPOnTcpIpInstances.ElementAtOrDefault(Index); }
        }
        
        
        /// <summary>
        /// Gets the XCP common object of the parent device.
        /// </summary>
        public XCPCommon XCPCommon
        {
            get { return Parent.XCPCommon; }
        }
        #endregion


        #region CTOR

        /// <summary>
        /// Creates a new instance of the <see cref="ASAPDeviceInstanceViewModel"/> class.
        /// </summary>
        /// <param name="parent">The device view model that contains this instance view model.</param>
        /// <param name="type">The instance type.</param>
        /// <param name="index">The instance index.</param>
        public ASAPDeviceInstanceViewModel(ASAPDeviceViewModel parent, XCPInstanceType type, int index)
        {
            Parent = parent;
            // The displayed number is one-based and the type shows as the enum member name, e.g.
            // index 0 on CAN gives "XCP1 Slave [CAN]".
            Name = string.Format("XCP{0} Slave [{1}]", index + 1, type);
            InstanceType = type;
            Index = index;
        }

        #endregion
    }
}
