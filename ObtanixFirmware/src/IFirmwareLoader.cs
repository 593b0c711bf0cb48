namespace Obtanix.Firmware
{
    /// <summary>
    /// The IFirmwareLoader defines the interface that a firmware object uses to communicate to each IFirmwareLoader
    /// type object.
    /// </summary>
    public interface IFirmwareLoader : IUpdateLoader
    {
        /// <summary>
        /// Prepare firmwareLoader for loading new data.
        /// </summary>
        /// <param name="beginAddress"></param>
        /// <param name="endAddress"></param>
        void PrepareForLoading(uint beginAddress, uint endAddress);

        /// <summary>
        /// Write softboot data to the device.
        /// </summary>
        /// <param name="address">The address where the data should be written.</param>
        /// <param name="data">The data buffer that holds the softboot data to be written.</param>
        /// <param name="byteCount">The number of bytes to write. </param>
        void WriteSoftBoot(uint address, byte[] data, int byteCount);

        /// <summary>
        /// Soft boot the device.
        /// </summary>
        void StartSoftBoot();

        /// <summary>
        /// Writes program data to the device.
        /// </summary>
        /// <param name="address">The address where the data should be written.</param>
        /// <param name="data">The data buffer that holds the program data to be written.</param>
        /// <param name="byteCount">The number of bytes to write. </param>
        void Write(uint address, byte[] data, int byteCount);

        /// <summary>
        /// Finish the firmware loading process.
        /// </summary>
        void FinishLoad();
    }
}
