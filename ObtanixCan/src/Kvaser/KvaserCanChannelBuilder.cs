/*
 * Finds the Kvaser channels and makes one builder for each; each builder holds a channel number, a
 * display name and the synchronizing object. Each CreateChannel call opens a new KvaserCanChannel
 * on that number. The canlib library is initialized once per process before any channel is
 * queried.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using canlibCLSNET;

namespace Obtanix.Can.Kvaser
{
    public class KvaserCanChannelBuilder : ICanChannelBuilder
    {
        /// <summary>
        /// This static flag is shared by all calls, so canInitializeLibrary runs only on the first
        /// successful call.
        /// </summary>
        static bool _libraryInitialized;
        readonly int _channelNumber;
        readonly string _canChannelIdentifier;
        readonly ISynchronizeInvoke _synchronizingObject;

        public KvaserCanChannelBuilder(int channelNumber, string canChannelIdentifier, ISynchronizeInvoke synchronizingObject)
        {
            _channelNumber = channelNumber;
            _canChannelIdentifier = canChannelIdentifier;
            _synchronizingObject = synchronizingObject;
        }

        public static ICanChannelBuilder[] CreateChannelBuilders(ISynchronizeInvoke synchronizingObject)
        {
            List<ICanChannelBuilder> channelBuilders = new List<ICanChannelBuilder>();
            // Any exception is traced and the builders made so far are returned, so the array may
            // be partial or empty.
            try
            {
                if (_libraryInitialized == false)
                {
                    Canlib.canInitializeLibrary();
                    _libraryInitialized = true;
                }
                // ChannelCount calls the driver on every loop test, and it throws if the query
                // fails.
                for (int channelNum = 0; channelNum < ChannelCount; channelNum++)
                {
                    string channelName = GetChannelName(channelNum);
                    channelBuilders.Add(new KvaserCanChannelBuilder(channelNum, channelName, synchronizingObject));
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
            }
            return channelBuilders.ToArray();
        }

        /// <summary>
        /// Get the human friendly name of the channel, prefixed with "Kvaser" where the driver's name lacks it.
        /// </summary>
        /// <returns>Name of the channel</returns>
        static string GetChannelName(int channelNum)
        {
            object value;
            Canlib.canGetChannelData(channelNum, 13, out value);
            String channelName = value as string;

            // The check ignores case, so "Channel 1" becomes "Kvaser Channel 1" while "KVASER
            // virtual" is left unchanged.
            if (channelName.IndexOf("Kvaser", StringComparison.InvariantCultureIgnoreCase) < 0)
                channelName = "Kvaser " + channelName;

            return channelName;
        }

        static int ChannelCount
        {
            get
            {
                int channelCount;
                if (Canlib.canGetNumberOfChannels(out channelCount) != Canlib.canStatus.canOK)
                    throw new Exception("Could not get the number of channels on the Kvaser CAN interface");
                return channelCount;
            }
        }

        #region ICanChannelBuilder implementation

        /// <summary>
        /// Each call opens the hardware channel again and applies the factory's filters.
        /// </summary>
        public ICanChannel CreateChannel(ICanApplicationProtocolFactory applicationProtocolFactory, BaudRateMode baudRate)
        {
            return new KvaserCanChannel(applicationProtocolFactory, _channelNumber, baudRate, _synchronizingObject);
        }

        public string CanChannelIdentifier
        {
            get { return _canChannelIdentifier; }
        }

        #endregion
    }
}
