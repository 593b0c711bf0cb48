// Stand-in for the IXXAT VCI 3 .NET API (Ixxat.Vci3.Bal): the bus access layer of a device.
using System;
using System.Collections;

namespace Ixxat.Vci3.Bal
{
    public interface IBalResource : IDisposable
    {
        VciBusType BusType { get; }
        byte BusPort { get; }
        string BusName { get; }
    }

    public interface IBalObject : IDisposable
    {
        IEnumerable Resources { get; }
        object OpenSocket(byte portNumber, Type socketType);
    }
}
