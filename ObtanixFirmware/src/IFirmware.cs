using System;
using Obtanix.Update;

namespace Obtanix.Firmware
{
    /// <summary>
    /// IFirmware is the interface defined for any object that is capable of updating
    /// device firmware.
    /// </summary>
    public interface IFirmware : IUpdate, IDisposable
    {
        bool IsCompatible(string platformId);
        bool RequiresSoftBootLoading { get;  }

        /// <summary>
        /// WAppFirmware depends on these callbacks coming in the order of the methods below;
        /// ScpFirmware does not support SoftbootStarted.
        /// </summary>
        void SoftbootStarted();
        void Load(IFirmwareLoader firmwareLoader);
        void PrepareFinished();
        void WriteFinished();
        bool AllBlocksLoaded();
    }
}
