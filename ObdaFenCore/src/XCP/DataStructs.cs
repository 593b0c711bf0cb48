using System;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;

namespace ObdaFen.Core.XCP
{
#if false // duplicates of PROGRAM_TYPE and CHECKSUM in Enums.cs, which the parsers read
    /// <summary>
    /// Identifies the type of program described in this instance of an MemoryLayout.
    /// </summary>
    public enum PROGRAM_TYPE : byte
    {
        /// <summary>
        /// Members take values from zero in the order declared, and those values are what gets
        /// serialized; add new kinds only at the end to keep saved layouts readable.
        /// </summary>
        BOOT, // this is the bootloader
        DATA_PROGRAM, //this is a program to program non-volatile memory
        DATA_STORE, // this is for the end of line programming
        DIAGNOSTIC, // this would be for some test code ires ident, etc
        ERASE_FLASH, // this is used to erase the non-volatile memory
        DATA_RECORD,
        RESERVED // not to be used
    };

    /// <summary>
    /// This is used to describe which checksum method is used for verification.
    /// </summary>
    public enum CHECKSUM : int
    {
        /// <summary>
        /// Values from zero in declared order are what gets stored in serialized CheckSum data, so
        /// insert no member ahead of existing ones.
        /// </summary>
        NONE, // no checksum necessary
        XCP_ADD_11, // xcp 1.0 standard check sum. sum of all byte in the block and masked off to fit in a byte.
        XCP_ADD_12, // xcp 1.2 standard check, sum of all bytes in the block and masked off to fit in a U4
        XCP_ADD_14, // xcp 1.4 standard check, sum of all bytes in the block and masked off to fit in a U16
        /// <summary>
        /// This and the next member limit the sum to a user defined count of at most 255 bytes, and
        /// bytes past that count are left out of the block checksum.
        /// </summary>
        XCP_ADD_22, // xcp 2.2 standard check, this is a user defined sum up to 255 bytes, and remainder of block not included
        XCP_ADD_24, // xcp 2.4 standard check, this is a user definded sum up to 255 bytes, and remainder of block not included
        XCP_CRC_16, // xcp 1.0 standard check, CRC-16 polynomial
        XCP_CRC_16_CITT, // xcp 1.0 standard check, CRC-CITT polynomial
        XCP_CRC_32, // xcp 1.0 standard check, CRC-32 polynomial
        /// <summary>
        /// With this kind the sum is left to the external application, which finds its routine
        /// through CheckSum.ExternalFunction.
        /// </summary>
        XCP_USER_DEFINED // xcp check, sum done by external application
    };

#endif
    /// <summary>
    /// This CalibrationHandle is the memory address of the OEM calibration area of non-volatile memory, along with size and constituents.
    /// </summary>
    /// <remarks>
    /// The pointer table is used for calibration purpose only and will not be erased or programmed unless this is an initial calibration.
    /// The flash section is where the actual data will be programmed.
    /// It is possible both these section will need to be erased.
    /// </remarks>
    [Serializable] 
    public struct CalibrationHandle : ISerializable
    {
        /// <summary>
        /// The starting address of the pointer table, or before if there is an offset in the size of one pointer table entry above.
        /// </summary>
        private int mStartAddressOfPointerTable;

        /// <summary>
        /// The starting address of the pointer table, or before if there is an offset in the size of one pointer table entry above.
        /// </summary>
        public int StartAddressOfPointerTable
        {
            get { return mStartAddressOfPointerTable; }
            set { mStartAddressOfPointerTable = value; }
        }

        /// <summary>
        /// The length of this pointer table.
        /// </summary>
        private int mLengthOfPointerTable;

        /// <summary>
        /// The length of this pointer table.
        /// </summary>
        public int LengthOfPointerTable
        {
            get { return mLengthOfPointerTable; }
            set { mLengthOfPointerTable = value; }
        }

        /// <summary>
        /// The size of one pointer table entry.
        /// </summary>
        private int mSizeOfOnePointerTableEntry;

        /// <summary>
        /// The size of one pointer table entry.
        /// </summary>
        public int SizeOfOnePointerTableEntry
        {
            get { return mSizeOfOnePointerTableEntry; }
            set { mSizeOfOnePointerTableEntry = value; }
        }

        /// <summary>
        /// The start address of the flash section.
        /// </summary>
        private int mStartAddressOfFlashSection;

        /// <summary>
        /// The start address of the flash section.
        /// </summary>
        public int StartAddressOfFlashSection
        {
            get { return mStartAddressOfFlashSection; }
            set { mStartAddressOfFlashSection = value; }
        }

        /// <summary>
        /// The length of this flash section.
        /// </summary>
        private int mLengthOfFlashSection;

        /// <summary>
        /// The length of this flash section.
        /// </summary>
        public int LengthOfFlashSection
        {
            get { return mLengthOfFlashSection; }
            set { mLengthOfFlashSection = value; }
        }

        /// <summary>
        /// This is the main constructor for this struct.
        /// </summary>
        /// <param name="startaddressofpointertable">The start address of the first pointer table entry.</param>
        /// <param name="lengthofpointertable">The length of this pointer table.</param>
        /// <param name="sizeofonepointertableentry">The distance between the start addresses of two table entries.</param>
        /// <param name="startaddressofflashsection">The start address of the flash data section.</param>
        /// <param name="lengthofflashsection">The length of the flash data section.</param>
        public CalibrationHandle(int startaddressofpointertable, int lengthofpointertable, int sizeofonepointertableentry, int startaddressofflashsection, int lengthofflashsection)
        {
            // No relation between the two sections is enforced; the pointer table and flash
            // section may overlap or lie apart, and either may need erasing.
            mStartAddressOfPointerTable = startaddressofpointertable;
            mLengthOfPointerTable = lengthofpointertable;
            mSizeOfOnePointerTableEntry = sizeofonepointertableentry;
            mStartAddressOfFlashSection = startaddressofflashsection;
            mLengthOfFlashSection = lengthofflashsection;
        }

        /// <summary>
        /// This is the binary serialization constructor.
        /// </summary>
        /// <param name="info">Data structure to serialize from.</param>
        /// <param name="context">Streaming context for this serialization.</param>
        public CalibrationHandle(SerializationInfo info, StreamingContext context)
        {
            // Entry names must match the keys written in GetObjectData exactly; a renamed or
            // missing key makes GetInt32 throw SerializationException when the stream is read
            // back.
            mStartAddressOfPointerTable = info.GetInt32("StartAddressOfPointerTable");
            mLengthOfPointerTable = info.GetInt32("LengthOfPointerTable");
            mSizeOfOnePointerTableEntry = info.GetInt32("SizeOfOnePointerTableEntry");
            mStartAddressOfFlashSection = info.GetInt32("StartAddressOfFlashSection");
            mLengthOfFlashSection = info.GetInt32("LengthOfFlashSection");
        }

        /// <summary>
        /// This is the binary serialization call back method.
        /// </summary>
        /// <param name="info">Data structure to serialize to.</param>
        /// <param name="context">Streaming context for this serialization.</param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The key names follow the public property names, so renaming a property without
            // keeping its key string breaks reading of data saved earlier.
            info.AddValue("StartAddressOfPointerTable", this.StartAddressOfPointerTable);
            info.AddValue("LengthOfPointerTable", this.LengthOfPointerTable);
            info.AddValue("SizeOfOnePointerTableEntry", this.SizeOfOnePointerTableEntry);
            info.AddValue("StartAddressOfFlashSection", this.StartAddressOfFlashSection);
            info.AddValue("LengthOfFlashSection", this.LengthOfFlashSection);
        }
    }

    /// <summary>
    /// This contains the Method string and version of a flash container ASAM-MCD 2 FD file.
    /// </summary>
    [Serializable]
    public struct CalibrationMethod : ISerializable
    {
        /// <summary>
        /// The name of the calibration method in the MCD file.
        /// </summary>
        private string mMethod;

        /// <summary>
        /// The name of the calibration method in the MCD file.
        /// </summary>
        public string Method
        {
            get { return mMethod; }
        }

        /// <summary>
        /// The version of the calibration method in the MCD file.
        /// </summary>
        private long mVersion;

        /// <summary>
        /// The version of the calibration method in the MCD file.
        /// </summary>
        public long Version
        {
            get { return mVersion; }
        }

        /// <summary>
        /// Contains the optional flash container calibration memory start address along with section lengths.
        /// </summary>
        private CalibrationHandle? mCalibrationHandle;

        /// <summary>
        /// Containst the optional flash container calibration memory start address along with section lengths.
        /// </summary>
        public CalibrationHandle? CalibrationHandle
        {
            get { return mCalibrationHandle; }
            set { mCalibrationHandle = value; }
        }

        /// <summary>
        /// This is the main constructor for this struct.
        /// </summary>
        /// <param name="method">The name of the calibration method.</param>
        /// <param name="version">The version of the calibration method.</param>
        public CalibrationMethod(string method, long version)
        {
            mMethod = method;
            mVersion = version;
            // A new method carries no calibration handle until one is assigned through the
            // CalibrationHandle setter; callers must check HasValue before reading the addresses.
            mCalibrationHandle = null;
        }

        /// <summary>
        /// This is the binary serialization constructor.
        /// </summary>
        /// <param name="info">Data structure to serialize from.</param>
        /// <param name="context">Streaming context for this serialization.</param>
        public CalibrationMethod(SerializationInfo info, StreamingContext context)
        {
            // GetString returns null when Method was null at save time, so Method can be null
            // after a round trip just as it can after construction.
            mMethod = info.GetString("Method");
            mVersion = info.GetInt64("Version");
            // The handle is stored as a nullable struct, so a method without calibration memory
            // round-trips as null instead of a zeroed handle with address 0 and length 0.
            mCalibrationHandle = (CalibrationHandle?)info.GetValue("CalibrationHandle", typeof(CalibrationHandle?));
        }

        /// <summary>
        /// This is the binary serialization call back method.
        /// </summary>
        /// <param name="info">Data structure to serialize to.</param>
        /// <param name="context">Streaming context for this serialization.</param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Method", Method);
            info.AddValue("Version", Version);
            // Boxing a null CalibrationHandle? stores a null reference, which the matching
            // GetValue call in the serialization constructor reads back as a null nullable.
            info.AddValue("CalibrationHandle", CalibrationHandle);
        }
    }

    /// <summary>
    /// This contains the descriptive memory layout of one programming section.
    /// </summary>
    [Serializable] 
    public struct MemoryLayout : ISerializable
    {
        /// <summary>
        /// This description identifies what function this program performs.
        /// </summary>
        private PROGRAM_TYPE mProgramType;

        /// <summary>
        /// This description identifies what function this program performs.
        /// </summary>
        public PROGRAM_TYPE ProgramType
        {
            get { return mProgramType; }
        }

        /// <summary>
        /// This is the starting destination memory address of this program.
        /// </summary>
        private int mAddress;

        /// <summary>
        /// This is the starting destination memory address of this program.
        /// </summary>
        public int Address
        {
            get { return mAddress; }
        }

        /// <summary>
        /// This is the total size in bytes of this program.
        /// </summary>
        private int mSize;

        /// <summary>
        /// This is the total size in bytes of this program.
        /// </summary>
        public int Size
        {
            get { return mSize; }
        }

        /// <summary>
        /// This array details the section offsets of this program.
        /// </summary>
        private int[] mOffset;

        /// <summary>
        /// This array details the section offsets of this program.
        /// </summary>
        public int[] Offset
        {
            // The returned array is the stored one, so writing into it changes this layout even
            // though the struct exposes no setter.
            get { return mOffset; }
        }

        /// <summary>
        /// This is the main constructor for this MemoryLayout struct.
        /// </summary>
        /// <param name="programtype">The type of program contained in this data block</param>
        /// <param name="address">The starting memory address of the data block.</param>
        /// <param name="size">The full size in bytes of the data block.</param>
        /// <param name="offset">The corresponding length of each CheckSum array entry of this data block.</param>
        public MemoryLayout(PROGRAM_TYPE programtype, int address, int size, int[] offset)
        {
            mProgramType = programtype;
            mAddress = address;
            mSize = size;
            // The caller's array is kept by reference, so changes the caller makes to it later are
            // seen through Offset; nothing checks it for null.
            mOffset = offset;
        }

        /// <summary>
        /// This is the binary serialization constructor.
        /// </summary>
        /// <param name="info">Data structure to serialize from.</param>
        /// <param name="context">Streaming context for this serialization.</param>
        public MemoryLayout(SerializationInfo info, StreamingContext context)
        {
            // The enum is stored through GetValue rather than as a raw integer, so the stored type
            // must be PROGRAM_TYPE; a byte or int stored under this key fails the conversion.
            mProgramType = (PROGRAM_TYPE)info.GetValue("ProgramType", typeof(PROGRAM_TYPE));
            mAddress = info.GetInt32("Address");
            mSize = info.GetInt32("Size");
            // The array reference is restored as saved and may be null; no check ties its length
            // or contents to Size.
            mOffset = (int[])info.GetValue("Offset", typeof(int[]));
        }

        /// <summary>
        /// This is the binary serialization call back method.
        /// </summary>
        /// <param name="info">Data structure to serialize to.</param>
        /// <param name="context">Streaming context for this serialization.</param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("ProgramType", ProgramType);
            info.AddValue("Address", Address);
            info.AddValue("Size", Size);
            info.AddValue("Offset", Offset);
        }
    }

    /// <summary>
    /// This is how a source destination is mapped to a destination; from where in the external file to where in target memory.
    /// </summary>
    /// <remarks>This is used when different source memory start addresses are used instead of standard MCD sections.</remarks>
    [Serializable] 
    public class AddressMapping : ISerializable
    {
        /// <summary>
        /// Th starting address of the external file of firmware.
        /// </summary>
        private int mSourceAddress;

        /// <summary>
        /// Th starting address of the external file of firmware.
        /// </summary>
        public int SourceAddress { get { return mSourceAddress; } }

        /// <summary>
        /// The destination memory on the Controller for the programming of this section.
        /// </summary>
        private int mDestinationAddress;

        /// <summary>
        /// The destination memory on the Controller for the programming of this section.
        /// </summary>
        public int DestinationAddress { get { return mDestinationAddress; } }

        /// <summary>
        /// The length of this section.
        /// </summary>
        private int mLength;

        /// <summary>
        /// The length of this section.
        /// </summary>
        public int Length { get { return mLength; } }

        /// <summary>
        /// This is the main constructor of this address mapping.
        /// </summary>
        /// <param name="source">The source memory address in the user firmware file.</param>
        /// <param name="destination">The destination memory address on the Controller.</param>
        /// <param name="length">The length of the section to be addressed mapped.</param>
        public AddressMapping(int source, int destination, int length)
        {
            // No check is made that length is positive or that source plus length stays within int
            // range; callers must supply consistent values.
            mSourceAddress = source;
            mDestinationAddress = destination;
            mLength = length;
        }

        /// <summary>
        /// This is the binary serialization constructor.
        /// </summary>
        /// <param name="info">Data structure to serialize from.</param>
        /// <param name="context">Streaming context for this serialization.</param>
        public AddressMapping(SerializationInfo info, StreamingContext context)
        {
            // AddressMapping is a class, so a null reference can appear wherever one is held,
            // unlike the struct types in this file.
            mSourceAddress = info.GetInt32("SourceAddress");
            mDestinationAddress = info.GetInt32("DestinationAddress");
            mLength = info.GetInt32("Length");
        }

        /// <summary>
        /// This is the binary serialization call back method.
        /// </summary>
        /// <param name="info">Data structure to serialize to.</param>
        /// <param name="context">Streaming context for this serialization.</param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("SourceAddress", SourceAddress);
            info.AddValue("DestinationAddress", DestinationAddress);
            info.AddValue("Length", Length);
        }
    }

    /// <summary>
    /// This is the checksum calculation method along with optional maximum block size and a possible user defined external function.
    /// </summary>
    /// <remarks>
    /// The maximum block size is based on the slave hardware capabilities. 
    /// The external application will implement any user defined algorithmic checksum process.
    /// </remarks>
    [Serializable] 
    public struct CheckSum : ISerializable
    {
        /// <summary>
        /// This is the checksum calculation method.
        /// </summary>
        private CHECKSUM mCheckSum;

        /// <summary>
        /// This is the checksum calculation method.
        /// </summary>
        public CHECKSUM CheckSumType
        {
            get { return mCheckSum; }
        }

        /// <summary>
        /// This optional maximum block size is the block size used by the slave hardware when the checksum calculation is performed.
        /// </summary>
        private int? mMaxBlockSize;

        /// <summary>
        /// This optional maximum block size is the block size used by the slave hardware when the checksum calculation is performed.
        /// </summary>
        public int? MaxBlockSize
        {
            get { return mMaxBlockSize; }
            set { mMaxBlockSize = value; }
        }

        /// <summary>
        /// This is the name of the external function to use in the external application for application provided checksum process.
        /// </summary>
        private String mExternalFunction;

        /// <summary>
        /// This is the name of the external function to use in the external application for application provided checksum process.
        /// </summary>
        public String ExternalFunction
        {
            get { return mExternalFunction; }
            set { mExternalFunction = value; }
        }

        /// <summary>
        /// This is used by the external application to verify if the external function name String is valid.
        /// </summary>
        public Boolean HasExternalFunction { get { return !String.IsNullOrWhiteSpace(mExternalFunction); } }

        /// <summary>
        /// This is the main constructor for the CheckSum struct.
        /// </summary>
        /// <param name="checksum">The method used to perform the checksum verification.</param>
        /// <param name="maxBlockSize">The maximum supported block size by the slave hardware.</param>
        /// <param name="externalFunction">The name of the external application function to calculate the user defined checksum process.</param>
        public CheckSum(CHECKSUM checksum, int? maxBlockSize = null, String externalFunction = null)
        {
            mCheckSum = checksum;
            mMaxBlockSize = maxBlockSize;
            mExternalFunction = externalFunction;
        }

        /// <summary>
        /// This is the binary serialization constructor.
        /// </summary>
        /// <param name="info">Data structure to serialize from.</param>
        /// <param name="context">Streaming context for this serialization.</param>
        public CheckSum(SerializationInfo info, StreamingContext context)
        {
            // The checksum kind is restored through the CHECKSUM enum type; renumbering the enum
            // members would change the meaning of data that was saved earlier.
            mCheckSum = (CHECKSUM)info.GetValue("CheckSumType", typeof(CHECKSUM));
            // Reading as int? lets a null MaxBlockSize survive the round trip; a null here means
            // the slave hardware states no block size limit.
            mMaxBlockSize = (int?)info.GetValue("MaxBlockSize", typeof(int?));
            // A missing external function comes back null, and HasExternalFunction treats null,
            // empty and whitespace-only names alike as absent.
            mExternalFunction = info.GetString("ExternalFunction");
        }

        /// <summary>
        /// This is the binary serialization call back method.
        /// </summary>
        /// <param name="info">Data structure to serialize to.</param>
        /// <param name="context">Streaming context for this serialization.</param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("CheckSumType", CheckSumType);
            // A null MaxBlockSize is stored as a null reference, which the serialization
            // constructor reads back as null rather than zero.
            info.AddValue("MaxBlockSize", MaxBlockSize);
            info.AddValue("ExternalFunction", ExternalFunction);
        }
    }
}
