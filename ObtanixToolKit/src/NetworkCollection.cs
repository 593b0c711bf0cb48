/*
 * Keeps the tool's communication networks keyed by each network's ToString text. Callers can look
 * a network up by name, find the one owning a session, or list all sessions. Only CreateNetworks
 * builds an instance: it resolves an INetworkPropertiesStore from the service provider and gathers
 * serial, TCP, CAN and telephone networks. RefreshSerialPorts later replaces the serial networks
 * and raises a Reset CollectionChanged event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Obtanix.Can;
using Obtanix.CanOpen;
using Obtanix.DataAccess;
using Obtanix.Servlink;
using Obtanix.Servlink.Serial;
using Obtanix.Servlink.Tcp;
using Obtanix.Tcp;
using Obtanix.Xcp.Can;
using Obtanix.Xcp.Tcp;
using System.Collections.Specialized;
using ISession = Obtanix.DataAccess.ISession;

namespace Obtanix.ToolKit
{
    public class NetworkCollection : INotifyCollectionChanged, IEnumerable<INetwork>
    {
        /// <summary>
        /// Not readonly because RefreshSerialPorts replaces it with a rebuilt dictionary.
        /// </summary>
        private Dictionary<string, INetwork> _networks = new Dictionary<string, INetwork>();
        private readonly INetworkPropertiesStore _networkPropertiesStore;

        private NetworkCollection(List<INetwork> networks, INetworkPropertiesStore networkPropertiesStore)
        {
            foreach (var network in networks)
            {
                // Two networks with the same ToString text make Add throw ArgumentException.
                _networks.Add(network.ToString(), network);
            }

            _networkPropertiesStore = networkPropertiesStore;
        }

        #region public

        /// <summary>
        /// Returns null rather than throwing for an unknown name.
        /// </summary>
        public INetwork this[string networkName]
        {
            get
            {
                if(_networks.ContainsKey(networkName))
                {
                    return _networks[networkName];
                }

                return null;
            }
        }

        /// <summary>
        /// Returns the first network, in dictionary order, that claims the session, or null when
        /// none does.
        /// </summary>
        public INetwork NetworkThatOwns(ISession session)
        {
            foreach (var network in _networks.Values)
            {
                if(network.OwnsSession(session))
                {
                    return network;
                }
            }

            return null;
        }

        /// <summary>
        /// Builds a new array on every read, so later network changes do not alter a returned
        /// array.
        /// </summary>
        public ISession[] Sessions
        {
            get
            {
                var sessions = new List<ISession>();

                foreach (var network in _networks.Values)
                {
                    sessions.AddRange(network.Sessions);
                }

                return sessions.ToArray();
            }
        }

        public bool Contains(string comPort)
        {
            return _networks.ContainsKey(comPort);
        }

        public void RefreshSerialPorts(ISynchronizeInvoke synchronizingObject, SharedSerialClient sharedSerialClient)
        {
            if (sharedSerialClient == null)
            {
                return;
            }

            // Old serial networks are removed first, so re-created ones with the same names do not
            // collide when the new dictionary is filled.
            ClearSerialNetworks();

            var updatedNetworks = new Dictionary<string, INetwork>();
            var serialNetworks = ServlinkSerialNetwork.CreateNetworks(_networkPropertiesStore, sharedSerialClient, synchronizingObject);
            foreach (var network in serialNetworks)
            {
                updatedNetworks.Add(network.ToString(), network);
            }

            // A name shared by a new serial network and a surviving network makes Add throw
            // ArgumentException.
            foreach (var network in _networks)
            {
                updatedNetworks.Add(network.Key, network.Value);
            }

            _networks = updatedNetworks;

            // Reset carries no item details, so listeners must re-enumerate the whole collection.
            if (CollectionChanged != null)
            {
                CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }
        #endregion

        private void ClearSerialNetworks()
        {
            var removed = new List<string>();

            foreach (var network in _networks)
            {
                if (network.Value is ServlinkSerialNetwork)
                {
                    removed.Add(network.Key);
                }
            }

            foreach (var network in removed)
            {
                _networks.Remove(network);
            }
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// A null sharedSerialClient skips the serial and telephone networks, leaving only TCP and
        /// CAN ones.
        /// </summary>
        public static NetworkCollection CreateNetworks(ISynchronizeInvoke synchronizingObject, SharedSerialClient sharedSerialClient, IServiceProvider serviceProvider)
        {
            var networks = new List<INetwork>(); 
            // The cast yields null if no INetworkPropertiesStore is registered, and that null
            // reaches every network factory.
            var networkPropertiesStore = (INetworkPropertiesStore)serviceProvider.GetService(typeof(INetworkPropertiesStore));

            if (sharedSerialClient != null)
            {
                networks.AddRange(ServlinkSerialNetwork.CreateNetworks(networkPropertiesStore, sharedSerialClient, synchronizingObject));
            }

            var tcpApplicationProtocolFactories = new ITcpApplicationProtocolFactory[] {
                new Servlink.Tcp.ApplicationProtocolFactory(synchronizingObject, serviceProvider),
                new Xcp.Tcp.ApplicationProtocolFactory(synchronizingObject)};
            networks.AddRange(TcpNetwork.CreateNetworks(networkPropertiesStore, synchronizingObject, tcpApplicationProtocolFactories));

            var canApplicationProtocolFactories = new ICanApplicationProtocolFactory[] {
                new CanOpen.ApplicationProtocolFactory(synchronizingObject), 
                new Xcp.Can.ApplicationProtocolFactory(synchronizingObject)};
            networks.AddRange(CanNetwork.CreateNetworks(networkPropertiesStore, synchronizingObject, canApplicationProtocolFactories));

            if (sharedSerialClient != null)
            {
                networks.AddRange(TelephoneNetwork.CreateNetworks(networkPropertiesStore, sharedSerialClient, synchronizingObject));
            }

            return new NetworkCollection(networks, networkPropertiesStore);
        }

        #region IEnumerable<INetwork> Members

        /// <summary>
        /// Enumerates the current dictionary, so an enumerator obtained after RefreshSerialPorts
        /// sees the rebuilt set.
        /// </summary>
        public IEnumerator<INetwork> GetEnumerator()
        {
            return _networks.Values.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _networks.Values.GetEnumerator();
        }
        #endregion
    }
}
