/*
 * Lets a view bind to the baud rate mode of one serial network's properties object and forwards
 * that object's change notifications as NetworkPropertyChanged. SetNetworkProperties picks the
 * wrapped object, moves the subscription to it and raises PropertyChanged so bound views reload.
 * SelectedBaudRateMode and ArePropertiesValid read the stored object, so they need that call
 * first.
 */
using System;
using System.ComponentModel;
using Obtanix.DataAccess;
using Obtanix.Servlink;
using Obtanix.Servlink.Serial;
using Obtanix.Tcp;
using Obtanix.ToolKit.Tool;
using System.IO.Ports;

namespace Obtanix.ToolKit.Communications
{
    #region ‘tool’ branch of toolkit
    /// <summary>
    /// Exposes the baud rate mode of a serial network's properties for binding.
    /// </summary>
    public class SerialNetworkPropertiesViewModel : INotifyPropertyChanged, INetworkPropertiesViewModel
    {
        #region INetworkPropertiesViewModel Members

        public event Action NetworkPropertyChanged;

        public BaudRateMode SelectedBaudRateMode
        {
            get
            {
                // SetNetworkProperties must be called before this getter or setter is used.
                return _networkProperties.BaudRateMode;
            }
            set
            {
                _networkProperties.BaudRateMode = value;
                SignalPropertyChanged(() => SelectedBaudRateMode);
            }
        }

        public bool ArePropertiesValid
        {
            get
            {
                return _networkProperties.AreValid;
            }
        }

        public void SetNetworkProperties(INetwork network, bool loadingApplication)
        {
            // Removing the handler from the previous object keeps this view model from also
            // relaying its changes. The null check covers the first call.
            if (_networkProperties != null)
            {
                _networkProperties.NetworkPropertyChanged -= OnNetworkPropertyChanged;
            }
            // The cast throws unless the network's properties are
            // ServlinkSerialNetwork.NetworkProperties.
            _networkProperties = (ServlinkSerialNetwork.NetworkProperties)network.Properties;
            _networkProperties.NetworkPropertyChanged += OnNetworkPropertyChanged;

            SignalPropertyChanged(() => SelectedBaudRateMode);
        }

        private void OnNetworkPropertyChanged()
        {
            // Copying the delegate first means a handler removed between the check and the call
            // cannot cause a null invocation.
            var handler = NetworkPropertyChanged;
            if (handler != null)
            {
                handler();
            }
        }

        #endregion

        #region Property changed events

        public event PropertyChangedEventHandler PropertyChanged;

        private void SignalPropertyChanged(System.Linq.Expressions.Expression<Func<object>> property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged.Notify(property);
            }
        }
        #endregion

        #region Fields
        private ServlinkSerialNetwork.NetworkProperties _networkProperties;
        #endregion
    }
    #endregion
}
