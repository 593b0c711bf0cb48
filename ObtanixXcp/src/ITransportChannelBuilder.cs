/*
 * Delivers a transport channel through a callback, so creation may complete later, and Abort can
 * cancel it.
 */
using System;

namespace Obtanix.Xcp
{
    internal interface ITransportChannelBuilder
    {
        void CreateChannel(Action<ITransportChannel> finished);
        void Abort();

        string Identifer { get; }
    }
}
