/*
 * Models a memory segment as the ECU's XCP side sees it. Segment holds the segment number, page
 * count, address extension, compression and encryption bytes, an optional CheckSum, a Page list
 * and an AddressMapping list. RemapToOnlineAddress uses the mappings to turn an address inside a
 * source range into the matching destination address. The constructor replaces null page and
 * mapping lists with empty ones, so HasPages and HasAddressMappings can read Count directly. Each
 * type here serializes under string keys shared between its serializing constructor and
 * GetObjectData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ObdaFen.Protocols.Xcp
{
    using System.Runtime.Serialization;
    /// <summary>
    /// Additional defination of the memory-segment from the view of the xcp-module/ECU
    /// </summary>
    [Serializable]
    public class Segment : ISerializable
    {
        #region Members
        private Int32 mSegmentNumber;
        /// <summary>
        /// Passed in separately from the Pages list; nothing keeps this count equal to Pages.Count.
        /// </summary>
        private Int32 mNumberOfPages;
        private Int32 mAddressExtension;
        private Byte mCompressionMethod;
        private Byte mEncryptionMethod;
        private CheckSum? mCheckSum;
        /// <summary>
        /// RemapToOnlineAddress searches this list in order, so when ranges overlap the first
        /// matching entry wins.
        /// </summary>
        private System.Collections.Generic.List<AddressMapping> mAddressMappings;

        private System.Collections.Generic.List<Page> mPages;
        #endregion

        #region Public Members

        public Int32 SegmentNumber { get { return mSegmentNumber; } }
        public Int32 NumberOfPages { get { return mNumberOfPages; } }
        public Int32 AddressExtension { get { return mAddressExtension; } }
        public Byte CompressionMethod { get { return mCompressionMethod; } }
        public Byte EncryptionMethod { get { return mEncryptionMethod; } }
        public CheckSum? CheckSum { get { return mCheckSum; } set { mCheckSum = value; } }

        public System.Collections.Generic.List<AddressMapping> AddressMappings { get { return mAddressMappings; } set { mAddressMappings = value; } }
        /// <summary>
        /// Reads Count directly, so it relies on the list being non-null.
        /// </summary>
        public Boolean HasAddressMappings { get { return (mAddressMappings.Count > 0); } }
        public System.Collections.Generic.List<Page> Pages
        {
            get { return mPages; }
            // A null assignment becomes an empty list, which keeps HasPages usable.
            set { mPages = (null == value ? new System.Collections.Generic.List<Page>() : value); }
        }
        public Boolean HasPages
        {
            get { return (mPages.Count > 0); }
        }
        #endregion

        /// <summary>
        /// Ctor
        /// </summary>
        public Segment(Int32 segmentNumber, Int32 numberOfPages, Int32 addressExt, Byte compressionMethod, Byte encryptionMethod, CheckSum? checkSum = null, System.Collections.Generic.List<Page> pages = null, System.Collections.Generic.List<AddressMapping> addrMapping = null)
        {
            mSegmentNumber = segmentNumber;
            mNumberOfPages = numberOfPages;
            mAddressExtension = addressExt;
            mCompressionMethod = compressionMethod;
            mEncryptionMethod = encryptionMethod;
            mCheckSum = checkSum;

            // When a list is given, the caller's instance is kept by reference, so later changes
            // the caller makes to it show up here; null becomes a fresh empty list.
            mPages = (null == pages ? new System.Collections.Generic.List<Page>() : pages);
            mAddressMappings = (null == addrMapping ? new System.Collections.Generic.List<AddressMapping>() : addrMapping);
        }

        #region ISerializable

        public Segment(SerializationInfo info, StreamingContext context)
        {
            mSegmentNumber = info.GetInt32("SegmentNumber");
            mNumberOfPages = info.GetInt32("NumberOfPages");
            mAddressExtension = info.GetInt32("AddressExtension");
            mCompressionMethod = info.GetByte("CompressionMethod");
            mEncryptionMethod = info.GetByte("EncryptionMethod");
            mCheckSum = (CheckSum?)info.GetValue("CheckSum", typeof(CheckSum?));
            mPages = (System.Collections.Generic.List<Page>)info.GetValue("Pages", typeof(System.Collections.Generic.List<Page>));
            // Data saved without a page list comes back with an empty list, the same as the
            // constructor default.
            if (null == mPages)
            {
                mPages = new System.Collections.Generic.List<Page>();
            }
            // The key "AddressMapping" differs from the property name AddressMappings; it must
            // match the key used in GetObjectData.
            mAddressMappings = (System.Collections.Generic.List<AddressMapping>)info.GetValue("AddressMapping", typeof(System.Collections.Generic.List<AddressMapping>));
        }

        #region Function

        /// <summary>
        /// Takes the first mapping whose half-open range [SourceAddress, SourceAddress + Length)
        /// contains the address and moves the address by the same offset into the destination. For
        /// example, with source 1000, length 100 and destination 5000, address 1050 gives 5050 and
        /// true. Address 1100 lies past the end, so remapped stays 1100 and the result is false.
        /// </summary>
        public Boolean RemapToOnlineAddress(Int32 address, out Int32 remapped)
        {
            AddressMapping found = mAddressMappings.Find(delegate(AddressMapping map) { return (address >= map.SourceAddress && address < map.SourceAddress + map.Length); });
            // AddressMapping is a class, so Find returns null when no range matches.
            if (null != found)
            {
                remapped = found.DestinationAddress + (address - found.SourceAddress);
                return true;
            }
            // With no matching mapping the address comes back unchanged, so callers can use
            // remapped whatever the result.
            remapped = address;
            return false;
        }
        #endregion

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("SegmentNumber", SegmentNumber);
            info.AddValue("NumberOfPages", NumberOfPages);
            info.AddValue("AddressExtension", AddressExtension);
            info.AddValue("CompressionMethod", CompressionMethod);
            info.AddValue("EncryptionMethod", EncryptionMethod);
            info.AddValue("CheckSum", CheckSum);
            info.AddValue("Pages", Pages);

            info.AddValue("AddressMapping", AddressMappings);
        }

        #endregion
    }

    /// <summary>
    /// One contiguous address translation used by Segment.RemapToOnlineAddress. Length counts
    /// addresses from SourceAddress with an exclusive end, and DestinationAddress receives the same
    /// offset.
    /// </summary>
    [Serializable]
    public class AddressMapping : ISerializable
    {

        #region Members

        private Int32 mSourceAddress;
        private Int32 mDestinationAddress;
        private Int32 mLength;

        #endregion

        #region Public Members

        public Int32 SourceAddress { get { return mSourceAddress; } }
        public Int32 DestinationAddress { get { return mDestinationAddress; } }
        public Int32 Length { get { return mLength; } }

        #endregion

        public AddressMapping(Int32 source, Int32 destination, Int32 length)
        {
            mSourceAddress = source;
            mDestinationAddress = destination;
            mLength = length;
        }

        #region ISerializable

        public AddressMapping(SerializationInfo info, StreamingContext context)
        {
            mSourceAddress = info.GetInt32("SourceAddress");
            mDestinationAddress = info.GetInt32("DestinationAddress");
            mLength = info.GetInt32("Length");
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("SourceAddress", SourceAddress);
            info.AddValue("DestinationAddress", DestinationAddress);
            info.AddValue("Length", Length);
        }

        #endregion
    }

    /// <summary>
    /// Checksum settings for a segment. HasExternalFunction is true only for a non-blank
    /// ExternalFunction, so an empty or whitespace name counts as none.
    /// </summary>
    [Serializable]
    public struct CheckSum: ISerializable
    {
        private CHECKSUM mCheckSum;
        /// <summary>
        /// Null when no block size was given; stored and serialized as a nullable.
        /// </summary>
        private Int32? mMaxBlockSize;
        private String mExternalFunction;


        public CHECKSUM CheckSumType { get { return mCheckSum; } }
        public Int32? MaxBlockSize { get { return mMaxBlockSize; } set { mMaxBlockSize = value; } }
        public String ExternalFunction { get { return mExternalFunction; } set { mExternalFunction = value; } }
        public Boolean HasExternalFunction { get { return !String.IsNullOrWhiteSpace(mExternalFunction); } }


        public CheckSum(CHECKSUM checksum, Int32? maxBlockSize = null, String externalFunction = null)
        {
            mCheckSum = checksum;
            mMaxBlockSize = maxBlockSize;
            mExternalFunction = externalFunction;
        }

        #region ISerializable

        public CheckSum(SerializationInfo info, StreamingContext context)
        {
            // Stored under "CheckSumType" rather than a key matching the field name; the key must
            // match the one written in GetObjectData.
            mCheckSum = (CHECKSUM)info.GetValue("CheckSumType", typeof(CHECKSUM));
            mMaxBlockSize = (Int32?)info.GetValue("MaxBlockSize", typeof(Int32?));
            mExternalFunction = info.GetString("ExternalFunction");
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("CheckSumType", CheckSumType);
            info.AddValue("MaxBlockSize", MaxBlockSize);
            info.AddValue("ExternalFunction", ExternalFunction);
        }
        #endregion
    }

    /// <summary>
    /// Describes a memory-segment-page
    /// </summary>
    [Serializable]
    public struct Page : ISerializable
    {
        private Int32 mPageNumber;
        private ECU_ACCESS_TYPE mECUAccess;
        private XCP_READ_ACCESS_TYPE  mReadAccess;
        private XCP_WRITE_ACCESS_TYPE mWriteAccess;

        public Int32 PageNumber { get { return mPageNumber; } }
        public ECU_ACCESS_TYPE ECUAccess { get { return mECUAccess; } }
        public XCP_READ_ACCESS_TYPE ReadAccess { get { return mReadAccess; } }
        public XCP_WRITE_ACCESS_TYPE WriteAccess { get { return mWriteAccess; } }

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="pageNumber">The numer of the page</param>
        /// <param name="ecuAccess">ECU access: NO_INTERRUPT, INTERRUPT, NO_ACCESS</param>
        /// <param name="readAccess">XCP slave reand access: PAGE_IGNORE, NOT_ALLOWED, ALLOWED</param>
        /// <param name="writeAccess">XCP slave write acces: SINGLE_PAG, DEPENDEN, NOT_ALLOWED, ALLOWED</param>
        public Page(Int32 pageNumber, ECU_ACCESS_TYPE ecuAccess, XCP_READ_ACCESS_TYPE readAccess , XCP_WRITE_ACCESS_TYPE writeAccess)
        {
            mPageNumber = pageNumber;
            mECUAccess = ecuAccess;
            mReadAccess = readAccess;
            mWriteAccess = writeAccess;
        }


        /// <summary>
        /// The enum fields are read with GetValue and cast back to their enum types under the keys
        /// GetObjectData writes.
        /// </summary>
        public Page(SerializationInfo info, StreamingContext context)
        {
            mPageNumber = info.GetInt32("PageNumber");
            mECUAccess = (ECU_ACCESS_TYPE)info.GetValue("ECUAccess", typeof(ECU_ACCESS_TYPE));
            mReadAccess = (XCP_READ_ACCESS_TYPE )info.GetValue("ReadAccess", typeof(XCP_READ_ACCESS_TYPE));
            mWriteAccess = (XCP_WRITE_ACCESS_TYPE)info.GetValue("WriteAccess", typeof(XCP_WRITE_ACCESS_TYPE));
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("PageNumber", PageNumber);
            info.AddValue("ECUAccess", ECUAccess);
            info.AddValue("ReadAccess", ReadAccess);
            info.AddValue("WriteAccess", WriteAccess);
        }

    }
}
