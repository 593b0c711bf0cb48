/*
 * Builds one IChannel and reports either the channel or an exception to the matching callback.
 */
using System;
using System.ServiceModel;

namespace Obtanix.Servlink.Serial
{
    internal interface IChannelBuilder : IDisposable
    {
        void CreateChannel(Action<IChannel> created, Action<Exception> failed);
        void Abort();
        string ChannelName { get; }
    }
}
