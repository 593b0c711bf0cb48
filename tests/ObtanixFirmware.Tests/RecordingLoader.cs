// Test helper: a firmware loader that records what the firmware asks of it.
using System;
using System.Collections.Generic;
using Obtanix.DataAccess.Security;

namespace Obtanix.Firmware.Tests
{
    sealed class RecordingLoader : IFirmwareLoader
    {
        public readonly List<string> Calls = new List<string>();

        public bool StartedLoading { get { return false; } }
        public bool ApplicationIsRunning { get { return false; } }
        public void StartLoading(Action loadFinished, Action<string> loadFailed, Action<string> loadingStateChange,
            Action<IProgrammingSecurityLoginOperationFactory> requestSecurityLogIn, Action<long> firmwareWrite, Action clearCachedDeviceNetworkId) { }
        public void ContinueLoadAfterSecurityLogin() { }
        public void SignalFailed(string failure) { Calls.Add("failed"); }
        public void Dispose() { }
        public void PrepareForLoading(uint beginAddress, uint endAddress) { Calls.Add(string.Format("prepare {0:X} {1:X}", beginAddress, endAddress)); }
        public void WriteSoftBoot(uint address, byte[] data, int byteCount) { Calls.Add(string.Format("softboot {0:X} {1}", address, byteCount)); }
        public void StartSoftBoot() { Calls.Add("start softboot"); }
        public void Write(uint address, byte[] data, int byteCount) { Calls.Add(string.Format("write {0:X} {1} {2}", address, BitConverter.ToString(data), byteCount)); }
        public void FinishLoad() { Calls.Add("finish"); }
    }
}
