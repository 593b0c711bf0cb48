// Stand-in for the IXXAT VCI 3 .NET API (Ixxat.Vci3): the device manager; no device is present.
using System;
using System.Collections;

namespace Ixxat.Vci3
{
    public enum VciBusType
    {
        Unknown,
        Can,
        Lin,
        FlexRay
    }

    public class VciTimeoutException : Exception
    {
        public VciTimeoutException(string message) : base(message) { }
    }

    public interface IVciDevice : IDisposable
    {
        object UniqueHardwareId { get; }
        string Description { get; }
        Bal.IBalObject OpenBusAccessLayer();
    }

    public interface IVciDeviceList : IEnumerable, IDisposable
    {
    }

    public interface IVciDeviceManager : IDisposable
    {
        IVciDeviceList GetDeviceList();
    }

    public static class VciServer
    {
        public static IVciDeviceManager GetDeviceManager()
        {
            return new DeviceManager();
        }

        private sealed class DeviceManager : IVciDeviceManager
        {
            public IVciDeviceList GetDeviceList() { return new DeviceList(); }
            public void Dispose() { }
        }

        private sealed class DeviceList : IVciDeviceList
        {
            public IEnumerator GetEnumerator() { return new IVciDevice[0].GetEnumerator(); }
            public void Dispose() { }
        }
    }
}
