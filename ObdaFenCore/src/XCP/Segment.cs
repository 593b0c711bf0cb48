/*
 * Describes one memory segment: its number, declared page count, address extension, compression
 * and encryption method bytes, an optional checksum, its pages and a list of address mappings.
 * Callers build it through the constructor or rebuild it through serialization, then call
 * RemapToOnlineAddress to translate an address through the first mapping whose range contains it.
 * The constructor, the Pages setter and deserialization each turn a null page list into an empty
 * one; the mapping list gets that treatment only in the constructor. GetObjectData and the
 * serialization constructor share string keys and must stay paired.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ObdaFen.Core.XCP
{
    [Serializable]
    public class Segment : ISerializable
    {
        #region Private
        private int mSegmentNumber;
        /// <summary>
        /// Stored as given; nothing here ties it to Pages.Count, so the two may differ.
        /// </summary>
        private int mNumberOfPages;
        private int mAddressExtension;
        private byte mCompressionMethod;
        private byte mEncryptionMethod;
        /// <summary>
        /// Nullable so a segment can carry no checksum; the constructor default leaves it null.
        /// </summary>
        private CheckSum? mCheckSum;

        private List<AddressMapping> mAddressMappings;
        private List<Page> mPages;

        #endregion

        #region Public
        public int SegmentNumber
        {
            get { return mSegmentNumber; }
        }

        public int NumberOfPages
        {
            get { return mNumberOfPages; }
        }

        public int AddressExtension
        {
            get { return mAddressExtension; }
        }

        public byte CompressionMethod
        {
            get { return mCompressionMethod; }
        }

        public byte EncryptionMethod
        {
            get { return mEncryptionMethod; }
        }

        public CheckSum? CheckSum
        {
            get { return mCheckSum; }
            set { mCheckSum = value; }
        }

        public List<AddressMapping> AddressMappings
        {
            get { return mAddressMappings; }
            set
            {
                mAddressMappings = value;
                
            }
        }

        public bool HasAddressMappings
        {
            // True once at least one mapping exists; the empty list the constructor creates when
            // none is passed gives false.
            get { return (mAddressMappings.Count > 0); }
        }

        public List<Page> Pages
        {
            get { return mPages; }
            // A null assignment becomes a new empty list, so HasPages and code that enumerates
            // Pages do not meet null. A non-null list is kept by reference, so later changes made
            // through the caller's list show here.
            set
            {
                if (value == null)
                {
                    mPages = new List<Page>();
                }
                else
                {
                    mPages = value;
                } 

            }
        }

        public bool HasPages
        {
            get { return (mPages.Count > 0); }
        }

        #endregion

        #region Construction
        public Segment(int segmentNumber, 
                       int numberOfPages, 
                       int addressExt,
                       byte compressionMethod,
                       byte encryptionMethod,
                       CheckSum? checkSum = null,
                       List<Page> pages = null,
                       List<AddressMapping> addrMapping = null)
        {
            mSegmentNumber = segmentNumber;
            mNumberOfPages = numberOfPages;
            mAddressExtension = addressExt;
            mCompressionMethod = compressionMethod;
            mEncryptionMethod = encryptionMethod;
            mCheckSum = checkSum;

            // Missing lists are replaced by fresh empty ones, so each segment owns its own default
            // list rather than sharing one.
            if (pages == null)
            {
                mPages = new List<Page>();
            }
            else
            {
                mPages = pages;
            }

            if (addrMapping == null)
            {
                mAddressMappings = new List<AddressMapping>();
            }
            else
            {
                mAddressMappings = addrMapping;
            }
        }

        public Segment(SerializationInfo info, StreamingContext context)
        {
            mSegmentNumber = info.GetInt32("SegmentNumber");
            mNumberOfPages = info.GetInt32("NumberOfPages");
            mAddressExtension = info.GetInt32("AddressExtension");
            mCompressionMethod = info.GetByte("CompressionMethod");
            mEncryptionMethod = info.GetByte("EncryptionMethod");
            mCheckSum = (CheckSum?)info.GetValue("CheckSum", typeof(CheckSum?));
            // The stored value can be null, so it is replaced by an empty list to keep the same
            // rule as the constructor and the setter.
            mPages = (List<Page>)info.GetValue("Pages", typeof(List<Page>));
            if (mPages == null)
            {
                mPages = new List<Page>();
            }

            // The key is singular here and in GetObjectData; renaming one without the other breaks
            // the round trip.
            mAddressMappings = (List<AddressMapping>)info.GetValue("AddressMapping", 
                                                             typeof(List<AddressMapping>));
                                               
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Attempts to find the layout and then re-maps an 
        /// address within this segment to the downloaded 
        /// online value.
        /// </summary>
        /// <param name="address">The address to be found in the
        ///   layout tables and remapped.</param>
        /// <param name="remapped"> The out parameter which is given
        ///  the remapped address, if mapping found, else the address</param>
        /// <returns>If the address was found and remapped return TRUE,
        ///  else FALSE</returns>
        public bool RemapToOnlineAddress(int address, out int remapped)
        {
            // Find returns the first mapping in list order whose half-open range from
            // SourceAddress up to SourceAddress + Length holds the address. The end address itself
            // therefore falls outside, and overlapping mappings resolve to the earlier entry; with
            // no match the result is null.
            AddressMapping addressMapping = mAddressMappings.Find(delegate(AddressMapping map)
                {
                     return (address >= map.SourceAddress)
                         && (address < (map.SourceAddress + map.Length));                  
                });
            if (addressMapping != null)
            {
                // Keeps the offset into the range: a mapping with source 0x1000, length 0x100 and
                // destination 0x8000 sends 0x1010 to 0x8000 + 0x10 = 0x8010.
                remapped = addressMapping.DestinationAddress + (address - addressMapping.SourceAddress);
                return true;
            }
            else
            {
                // With no mapping the address comes back unchanged, so callers can use remapped
                // either way and check the return value only when they need to know.
                remapped = address;
                return false;
            }
        }
        #endregion

        #region ISerializable Members
        /// <summary>
        /// Writes values through the public properties under the keys the serialization constructor
        /// reads; the lists and the nullable checksum are stored as objects.
        /// </summary>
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
}
