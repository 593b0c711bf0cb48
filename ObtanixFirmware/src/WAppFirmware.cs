using System;
using System.Runtime.Serialization;
using Obtanix.Update;
using System.Linq;

namespace Obtanix.Firmware
{
    /// <summary>
    /// This class represents an "application firmware". This firmware image includes data for an application, softboot
    /// program and, eventually, other custom data if needed. Application firmware is loaded into a device via address-based
    /// blocks including an address to load the data at as well as the actual data to be loaded. Applications must define
    /// where the softboot program is loaded to/started from as well as where the application will actually be loaded to/executed from.
    /// The softboot program is the program that does the actual writing of applications to the device.
    /// </summary>
    [Serializable]
    public class WAppFirmware : IFirmware, ISerializable
    {
        [Serializable]
        public struct DataBlock
        {
            public UInt32 Address;
            public byte[] Data;

            public DataBlock(UInt32 address, byte[] data)
            {
                Address = address;
                Data = data;
            }
        }

        /// <summary>
        /// Load steps in order: prepare, write the softboot, start the softboot, then write the
        /// program blocks one at a time. The state returns to Initial after the last block, so the
        /// same object can be loaded again.
        /// </summary>
        private enum State
        {
            Initial,
            WaitingForPrepareFinished,
            WaitingForSoftBootWriteFinished,
            WaitingForSoftBootStart,
            WaitingForWriteFinished
        }

        private State _currentState = State.Initial;

        // Product identifier -- used to determine if this application firmware image is compatible with a connected device.
        private readonly string _sidId;

        // The Ids: this application firmware is targeted at
        private readonly System.Collections.Generic.IEnumerable<string> _platformIds;

        // Softboot program block.
        private readonly DataBlock _softBootDataBlock;

        // Application related data blocks.
        private readonly DataBlock[] _programDataBlocks;

        // The update loader used for loading this firmware image.
        private IFirmwareLoader _firmwareLoader;

        // The index of the current application data block used during loading.
        private Int32 _currentApplicationDataBlock;

        /// <summary>
        /// Initializes a new instance of the WAppFirmware class.
        /// </summary>
        /// <param name="sidId">The SC/Product ID string.</param>
        /// <param name="platformIds">A collection of platform IDs targeted by this firmware.</param>
        /// <param name="softBootDataBlock">The block of softboot program data to load.</param>
        /// <param name="programDataBlocks">An array of data blocks that comprise the application.</param>
        public WAppFirmware( string sidId, System.Collections.Generic.IEnumerable<string> platformIds,
            DataBlock softBootDataBlock, DataBlock[] programDataBlocks )
        {
            _sidId = sidId;
            _platformIds = platformIds;
            _softBootDataBlock = softBootDataBlock;
            _programDataBlocks = programDataBlocks;
        }

        /// <summary>
        /// Release the firmware loader being held.
        /// </summary>
        public void Dispose()
        {
            _firmwareLoader = null;
        }

        /// <summary>
        /// De-serializing constructor.
        /// </summary>
        /// <param name="info">The serialization information store.</param>
        /// <param name="context">The stream context.</param>
        public WAppFirmware( SerializationInfo info, StreamingContext context )
        {
            _sidId = info.GetString( "_sidId" );

            // Files written with the list of platform IDs are read first. If that field is
            // missing, GetValue throws and the single older field is used instead.
            try
            {
                // Try to load the new version of the platform IDs property (multiple IDs) first.
                _platformIds = (string[])info.GetValue( "_platformIds", typeof(string[]) );
            }
            catch
            {
                // Older files hold a single platform ID stored in the _platformId property, so load
                // the old-style platform ID property instead.
                _platformIds = new string[] { info.GetString( "_platformId" ) };
            }
            // The program blocks are stored under the name "_applicationDataBlocks". The name must
            // stay as it is for existing files to load.
            _programDataBlocks = (DataBlock[])info.GetValue( "_applicationDataBlocks", typeof(DataBlock[]) );
            _softBootDataBlock = (DataBlock)info.GetValue( "_softBootDataBlock", typeof(DataBlock) );
        }

        /// <summary>
        /// Method used to serialize this firmware.
        /// </summary>
        /// <param name="info">The serialization information store.</param>
        /// <param name="context">The stream context.</param>
        public void GetObjectData( SerializationInfo info, StreamingContext context )
        {
            info.AddValue( "_sidId", _sidId );
            info.AddValue( "_platformIds", _platformIds.ToArray() );
            info.AddValue( "_applicationDataBlocks", _programDataBlocks );
            info.AddValue( "_softBootDataBlock", _softBootDataBlock );
        }

        /// <summary>
        /// The total update size for this firmware, in bytes.
        /// </summary>
        public long TotalUpdateSize
        {
            get 
            { 
                return GetTotalBytes(_programDataBlocks) + _softBootDataBlock.Data.Length; 
            }
        }

        /// <summary>
        /// Determines if this firmware update contains a new application or not. WFsu files do always.
        /// </summary>
        public bool IncludesNewApplication
        {
            get { return true; }
        }

        /// <summary>
        /// Uses an int total, so the sum must stay below 2^31 bytes.
        /// </summary>
        private int GetTotalBytes(DataBlock[] dataBlocks)
        {
            int totalBytes = 0;
            Array.ForEach(dataBlocks, dataBlock => totalBytes += dataBlock.Data.Length);
            return totalBytes;
        }

        /// <summary>
        /// The SID ID that this firmware is targeted for.
        /// </summary>
        public string SidId
        {
            get { return _sidId; }
        }

        /// <summary>
        /// Determines if the given platform Id is contained in this application's list of compatible platform IDs.
        /// </summary>
        /// <param name="platformId">The platform Id that we wish to determine if
        ///                          the application file is compatible with.</param>
        /// <returns>
        /// Return true if the given platform Id is contained in the list of platform IDs of
        /// this application file.
        /// </returns>
        public bool IsCompatible(string platformId)
        {
            return _platformIds.Contains( platformId );
        }

        /// <summary>
        /// Start the actual firmware load using the given firmware loader. This will begin
        /// an asynchronous operation in which the given firmware loader will notify the
        /// application firmware that the load has been prepared. When the loader has 
        /// finished preparing this method will send the first application command.
        /// </summary>
        /// <param name="firmwareLoader"></param>
        public void Load(IFirmwareLoader firmwareLoader)
        {
            VerifyCurrentStateIs( State.Initial );
            _firmwareLoader = firmwareLoader;
            _currentState = State.WaitingForPrepareFinished;
            _currentApplicationDataBlock = 0;
            // The range is the first block's address plus the total length of all blocks. It
            // assumes the blocks run on from one another. Empty program data throws here, on index
            // 0.
            _firmwareLoader.PrepareForLoading(_programDataBlocks[0].Address, _programDataBlocks[0].Address + (uint)GetTotalBytes(_programDataBlocks));
        }


        /// <summary>
        /// Does this update file contain any program data?
        /// </summary>
        public bool IsEmpty
        {
            get { return (_programDataBlocks.Length < 1) || (_programDataBlocks[0].Data.Length < 1); }
        }

        /// <summary>
        /// Wapp firmware requires soft boot loading.
        /// </summary>
        public bool RequiresSoftBootLoading { get { return true; } }

        /// <summary>
        /// Needs to be called by the update loader when preparation for loading has finished.
        /// This will begin loading of the data blocks.
        /// </summary>
        public void PrepareFinished()
        {
            VerifyCurrentStateIs( State.WaitingForPrepareFinished );
            
            // First load the softboot program.
            _currentState = State.WaitingForSoftBootWriteFinished;
            _firmwareLoader.WriteSoftBoot( _softBootDataBlock.Address, _softBootDataBlock.Data, _softBootDataBlock.Data.Length );
        }

        /// <summary>
        /// This needs to be called by the firmware loader when a write command has completed.
        /// This method will begin loading of the next data block, unless all blocks were loaded.
        /// </summary>
        public void WriteFinished()
        {
            if ( _currentState == State.WaitingForSoftBootWriteFinished )
            {
                // The softboot program was written, start the softboot.
                _currentState = State.WaitingForSoftBootStart;
                _firmwareLoader.StartSoftBoot();
                return;
            }

            if ( _currentState == State.WaitingForWriteFinished )
            {
                // There are more data blocks to load.
                _currentApplicationDataBlock++;
                // The index was advanced first, so reaching Length means the last block has just
                // finished.
                if ( _programDataBlocks.Length != _currentApplicationDataBlock )
                {
                    _firmwareLoader.Write( _programDataBlocks[_currentApplicationDataBlock].Address, _programDataBlocks[_currentApplicationDataBlock].Data,
                        _programDataBlocks[_currentApplicationDataBlock].Data.Length );
                    
                    return;
                }

                // All blocks written.
                _currentState = State.Initial;
                _firmwareLoader.FinishLoad();
            }
        }

        /// <summary>
        /// Needs to be called by the loader when the soft boot program is up and ready to accept communication.
        /// This will begin writing of the load data blocks.
        /// </summary>
        public void SoftbootStarted()
        {
            // This callback does not check the state. _currentApplicationDataBlock is reset
            // in Load, so each load starts from the first block.
            _currentState = State.WaitingForWriteFinished;

            // Start loading program data blocks.
            _firmwareLoader.Write( _programDataBlocks[_currentApplicationDataBlock].Address, _programDataBlocks[_currentApplicationDataBlock].Data,
                _programDataBlocks[_currentApplicationDataBlock].Data.Length );
        }

        /// <summary>
        /// Method SHOULD be called by loader to determine if all blocks have been loaded.
        /// This method is only enabled because not all loaders call WriteFinished().  This really
        /// should be changed to use that method to determine load progress.
        /// </summary>
        public bool AllBlocksLoaded()
        {
            // True once the last block has been sent, not necessarily after its write has
            // finished.
            return _currentApplicationDataBlock == _programDataBlocks.Length - 1;
        }

        /// <summary>
        /// Extracts an embedded null-terminated ASCII string out of the application file using the given parameters.
        /// </summary>
        /// <param name="address">Address that the embedded string begins at.</param>
        /// <param name="maximumLength">Maximum allowed length of the returned string.</param>
        /// <returns>The string embedded in the application file at the specified address.</returns>
        public string GetNullTerminatedAscii(uint address, uint maximumLength)
        {
            int nullCharacterDataIndex = -1;
            uint stringLength = 0;
            uint firstDataIndex;
            var dataBlocks = FindData(address, out firstDataIndex);

            var dataBlock = (DataBlock) dataBlocks.Current;
            do
            {
                nullCharacterDataIndex = Array.IndexOf(dataBlock.Data, (byte) 0, (int) firstDataIndex);
                if (nullCharacterDataIndex >= 0)
                {
                    stringLength += (UInt32) (nullCharacterDataIndex - firstDataIndex);
                    if (stringLength > maximumLength)
                        throw new ArgumentException("WAppFirmware.GetNullTerminatedAscii; maximum length exceeded.");
                    return System.Text.Encoding.ASCII.GetString(GetData(address, stringLength));
                }

                stringLength += (UInt32) dataBlock.Data.Length - firstDataIndex;
                if (stringLength > maximumLength)
                    throw new ArgumentException("WAppFirmware.GetNullTerminatedAscii; maximum length exceeded.");
                if ((dataBlocks.MoveNext() == false) || (((DataBlock) dataBlocks.Current).Address != (dataBlock.Address + dataBlock.Data.Length)))
                    throw new ArgumentException("WAppFirmware.GetNullTerminatedAscii; data spans non-contiguous write commands.");

                dataBlock = (DataBlock) dataBlocks.Current;
                firstDataIndex = 0;
            } while (true);
        }

        private System.Collections.IEnumerator FindData(uint address, out uint dataIndex)
        {
            dataIndex = 0;
            System.Collections.IEnumerator dataBlocks = _programDataBlocks.GetEnumerator();
            while (dataBlocks.MoveNext())
            {
                var dataBlock = (DataBlock) dataBlocks.Current;
                if ((address >= dataBlock.Address) && (address < (dataBlock.Address + dataBlock.Data.Length)))
                {
                    dataIndex = address - dataBlock.Address;
                    return dataBlocks;
                }
            }
            throw new ArgumentException("WAppFirmware.FindData; invalid address.");
        }

        public byte[] GetData(uint address, uint length)
        {
            uint firstDataIndex;
            var dataBlocks = FindData(address, out firstDataIndex);

            var dataBuffer = new byte[length];
            var dataIndex = firstDataIndex;
            uint dataBufferIndex = 0;
            var bytesRemaining = length;

            DataBlock dataBlock;
            do
            {
                dataBlock = (DataBlock) dataBlocks.Current;
                var bytesToCopy = Math.Min(bytesRemaining, (uint) dataBlock.Data.Length - dataIndex);
                Array.Copy(dataBlock.Data, dataIndex, dataBuffer, dataBufferIndex, bytesToCopy);
                bytesRemaining -= bytesToCopy;
                if (bytesRemaining <= 0)
                    return dataBuffer;

                dataBufferIndex += bytesToCopy;
                dataIndex = 0;
            } while (dataBlocks.MoveNext() && (((DataBlock) dataBlocks.Current).Address == (dataBlock.Address + dataBlock.Data.Length)));

            throw new ArgumentException("WAppFirmware.GetData; data spans non-contiguous write commands.");
        }

        /// <summary>
        /// Overwrites bytes in place inside the stored blocks. Crossing into the next block is only
        /// allowed when that block is contiguous. Bytes copied before the exception stay written.
        /// </summary>
        public void SetData(uint address, byte[] data)
        {
            uint firstDataIndex;
            var dataBlocks = FindData(address, out firstDataIndex);

            uint dataIndex = 0;
            var dataBufferIndex = firstDataIndex;
            var bytesRemaining = (uint) data.Length;

            DataBlock dataBlock;
            do
            {
                dataBlock = (DataBlock) dataBlocks.Current;
                var bytesToCopy = Math.Min(bytesRemaining, (uint) dataBlock.Data.Length - dataBufferIndex);
                Array.Copy(data, dataIndex, dataBlock.Data, dataBufferIndex, bytesToCopy);
                bytesRemaining -= bytesToCopy;
                if (bytesRemaining <= 0)
                    return;

                dataIndex += bytesToCopy;
                dataBufferIndex = 0;
            } while (dataBlocks.MoveNext() && (((DataBlock) dataBlocks.Current).Address == (dataBlock.Address + dataBlock.Data.Length)));

            throw new ArgumentException("WAppFirmware.SetData; data spans non-contiguous write commands.");
        }

        private void VerifyCurrentStateIs( State expectedState)
        {
            if (_currentState != expectedState)
            {
                throw new InvalidOperationException();
            }
        }
    }
}
