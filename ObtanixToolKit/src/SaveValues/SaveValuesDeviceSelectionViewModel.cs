/*
 * Backs the dialog that lets the user choose which device's parameter document receives a Save
 * Values request. The constructor wraps every given document in a DeviceData row, in the given
 * order, and preselects the first. After the dialog is approved, the caller reads
 * SelectedDevice.ParameterDocument.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.WpfUtility;
using Obtanix.DataAccess;

namespace Obtanix.ToolKit.SaveValues
{
    internal class SaveValuesDeviceSelectionViewModel : DialogViewModel, INotifyPropertyChanged
    {
        private DeviceData _selectedDevice;

        public SaveValuesDeviceSelectionViewModel(Window view, Window owner, IParameterDocument[] parameterDocuments)
            : base(view, owner)
        {
            Devices = new ObservableCollection<DeviceData>();
            foreach(IParameterDocument parameterDoc  in parameterDocuments)
            {
                Devices.Add(new DeviceData(parameterDoc));
            }
            
            // Requires at least one document; SaveValuesViewModel only builds this dialog when
            // there are two or more.
            SelectedDevice = Devices[0];


        }

        public ObservableCollection<DeviceData> Devices { get; set; }

        public DeviceData SelectedDevice
        {
            get { return _selectedDevice; }
            set 
            {
                _selectedDevice = value;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void SignalPropertyChanged(Expression<Func<object>> property)
        {
            PropertyChanged.Notify(property);
        }

        #region DeviceData

        /// <summary>
        /// Display row for one document; each text property reads from the document's session or
        /// designed application every time it is read, rather than caching the value.
        /// </summary>
        internal class DeviceData
        {
            public DeviceData(IParameterDocument parameterDocument)
            {
                ParameterDocument = parameterDocument;
            }


            public string NetworkDevice
            {
                get
                {
                    return ParameterDocument.Session.DeviceNetworkId.ToString();
                }
            }

            public string ToolDevice
            {
                get
                {
                    return ParameterDocument.DesignedDeviceApplication.Name.ToString();
                }
            }

            public string ApplicationId
            {
                get
                {
                    return ParameterDocument.Session.ApplicationId.ToString();
                }
            }

            /// <summary>
            /// The document handed back to the caller once this row is chosen.
            /// </summary>
            public IParameterDocument ParameterDocument { get; private set; }

        } //End of class DeviceData

        #endregion


    }
}
