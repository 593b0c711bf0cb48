/*
 * Discovers every CAN port on every adapter the VCI device manager reports, and wraps each port in
 * a builder that remembers the adapter's hardware id, the port number and a display name.
 * Enumeration disposes each adapter and bus resource after its callback, so the builder copies the
 * values it needs instead of keeping those objects. CreateChannel later hands the stored id and
 * port to IxxatCANChannel, which looks the adapter up again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Ixxat.Vci3;
using Ixxat.Vci3.Bal;
using Trace = Obtanix.Utility.LoggingTrace;

namespace Obtanix.Can.Ixxat
{
    public class IxxatCanChannelBuilder : ICanChannelBuilder
    {
        private IxxatCanChannelBuilder(IVciDevice adapter, IBalResource bus, ISynchronizeInvoke synchronizingObject)
        {
            _adapterid = adapter.UniqueHardwareId;

            // NUL characters are trimmed from both ends of the hardware id's text before it goes
            // into the display name, which also carries the adapter description and bus name.
            String formattedId = adapter.UniqueHardwareId.ToString().Trim(new Char[] { '\0' });
            _canChannelIdentifier = String.Format("{0} {1} {2}", adapter.Description, formattedId,
                                                  bus.BusName);
            _portNumber = bus.BusPort;

            _synchronizingObject = synchronizingObject;
        }

        public static ICanChannelBuilder[] CreateChannelBuilders(ISynchronizeInvoke synchronizingObject)
        {
            var channelBuilders = new List<ICanChannelBuilder>();

            // Any exception during enumeration is logged and the builders collected so far are
            // returned, so the result may be partial or empty instead of an error.
            try
            {
                ForEachAdapter(delegate(IVciDevice adapter)
                {
                    ForEachCanBus(adapter, delegate(IBalResource bus) {
                        channelBuilders.Add(new IxxatCanChannelBuilder(adapter, bus, synchronizingObject));
                    });
                });
            }
            catch (Exception e)
            {
                Trace.WriteLine(e);
            }

            return channelBuilders.ToArray();
        }

        public ICanChannel CreateChannel(ICanApplicationProtocolFactory applicationProtocolFactory, BaudRateMode baudRate)
        {
            // Each call opens a new channel on the stored adapter and port.
            return new IxxatCANChannel(applicationProtocolFactory, _adapterid, _portNumber, baudRate, _synchronizingObject);
        }

        public string CanChannelIdentifier
        {
            get { return _canChannelIdentifier; }
        }

        private static void ForEachAdapter(Action<IVciDevice> action)
        {
            using (IVciDeviceManager manager = VciServer.GetDeviceManager())
            {
                using (IVciDeviceList adapterList = manager.GetDeviceList())
                {
                    foreach (IVciDevice adapter in adapterList)
                    {
                        using (adapter)
                        {
                            action.Invoke(adapter);
                        }
                    }
                }
            }
        }

        private static void ForEachCanBus(IVciDevice adapter, Action<IBalResource> action)
        {
            using (IBalObject busAccessLayer = adapter.OpenBusAccessLayer())
            {
                foreach (IBalResource busResource in busAccessLayer.Resources)
                {
                    using (busResource)
                    {
                        // Only CAN resources are passed on; other bus types on the adapter are
                        // skipped.
                        if (busResource.BusType == VciBusType.Can)
                        {
                            action.Invoke(busResource);
                        }
                    }
                }
            }
        }

        private readonly object _adapterid;
        private readonly string _canChannelIdentifier;
        private readonly byte _portNumber;
        private readonly ISynchronizeInvoke _synchronizingObject;
    }
}
