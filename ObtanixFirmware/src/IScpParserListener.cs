using System;

namespace Obtanix.Firmware
{
    /// <summary>
    /// The IScpParserListener defines the methods that any class that wishes to
    /// receive a callback from the ScpParser must implement.
    /// </summary>
    public interface IScpParserListener
    {
        /// <summary>
        /// Called by the ScpParser when a sid identifier is parsed.
        /// </summary>
        /// <param name="sidIdentifier"></param>
        void SidIdentifierParsed(String sidIdentifier);

        /// <summary>
        /// Called by the ScpParser when a product Id is parsed.
        /// </summary>
        /// <param name="productId"></param>
        void ProductIdParsed(String productId);

        /// <summary>
        /// Called by the ScpParser when a begin command is parsed.
        /// </summary>
        /// <param name="beginAddress">The address where writing should begin of.</param>
        /// <param name="endAddress">The address where writing should end of.</param>
        void BeginCommandParsed(uint beginAddress, uint endAddress);

        /// <summary>
        /// Called by the ScpParser when a write command is parsed.
        /// </summary>
        /// <param name="address">The address where data should be written to.</param>
        /// <param name="data">The actual data to be written.</param>
        void WriteCommandParsed(uint address, byte[] data);

        /// <summary>
        /// Called by the ScpParser when the end command is parsed.
        /// </summary>
        void EndCommandParsed();
    }
}
