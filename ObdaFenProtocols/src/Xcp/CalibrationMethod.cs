/*
 * Holds calibration-method entries as two serializable value types. CalibrationHandle carries five
 * Int32 values: the start, length and entry size of a pointer table, plus the start and length of
 * a flash section. CalibrationMethod pairs a method name and version with an optional
 * CalibrationHandle, kept as a nullable so it nests as a boxed value when serialized. Each type
 * writes its fields in GetObjectData under string keys and reads them back under the same keys in
 * its serializing constructor.
 */
using System;
using System.Text;

namespace ObdaFen.Protocols.Xcp
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Because this is a struct, the CalibrationMethod.CalibrationHandle getter hands out a copy.
    /// To change a field, modify a copy and assign the whole handle back through that property.
    /// </summary>
    [Serializable]
    public struct CalibrationHandle : ISerializable
    {
        /// <summary>
        /// No relation between the fields is checked; for example, LengthOfPointerTable need not be
        /// a multiple of SizeOfOnePointerTableEntry.
        /// </summary>
        private Int32 mStartAddressOfPointerTable;
        private Int32 mLengthOfPointerTable;
        private Int32 mSizeOfOnePointerTableEntry;
        private Int32 mStartAddressOfFlashSection;
        private Int32 mLengthOfFlashSection;

        public Int32 StartAddressOfPointerTable { get { return mStartAddressOfPointerTable; } set { mStartAddressOfPointerTable = value; } }
        public Int32 LengthOfPointerTable { get { return mLengthOfPointerTable; } set { mLengthOfPointerTable = value; } }
        public Int32 SizeOfOnePointerTableEntry { get { return mSizeOfOnePointerTableEntry; } set { mSizeOfOnePointerTableEntry = value; } }
        public Int32 StartAddressOfFlashSection { get { return mStartAddressOfFlashSection; } set { mStartAddressOfFlashSection = value; } }
        public Int32 LengthOfFlashSection { get { return mLengthOfFlashSection; } set { mLengthOfFlashSection = value; } }

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="startaddressofpointertable">The start-address of the pointer-table</param>
        /// <param name="lengthofpointertable">The length of the pointer-table</param>
        /// <param name="sizeofonepointertableentry">Size of one pointer-table entry</param>
        /// <param name="startaddressofflashsection">Start-address of the destination-section in flash</param>
        /// <param name="lengthofflashsection">The length of the destination-section in flash</param>
        public CalibrationHandle(Int32 startaddressofpointertable, Int32 lengthofpointertable, Int32 sizeofonepointertableentry, Int32 startaddressofflashsection, Int32 lengthofflashsection)
        {
            mStartAddressOfPointerTable = startaddressofpointertable;
            mLengthOfPointerTable = lengthofpointertable;
            mSizeOfOnePointerTableEntry = sizeofonepointertableentry;
            mStartAddressOfFlashSection = startaddressofflashsection;
            mLengthOfFlashSection = lengthofflashsection;
        }

        /// <summary>
        /// Reads the five values back under the keys GetObjectData writes; a missing key makes
        /// GetInt32 throw SerializationException.
        /// </summary>
        public CalibrationHandle(SerializationInfo info, StreamingContext context)
        {
            mStartAddressOfPointerTable = info.GetInt32("StartAddressOfPointerTable");
            mLengthOfPointerTable = info.GetInt32("LengthOfPointerTable");
            mSizeOfOnePointerTableEntry = info.GetInt32("SizeOfOnePointerTableEntry");
            mStartAddressOfFlashSection = info.GetInt32("StartAddressOfFlashSection");
            mLengthOfFlashSection = info.GetInt32("LengthOfFlashSection");
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("StartAddressOfPointerTable", StartAddressOfPointerTable);
            info.AddValue("LengthOfPointerTable", LengthOfPointerTable);
            info.AddValue("SizeOfOnePointerTableEntry", SizeOfOnePointerTableEntry);
            info.AddValue("StartAddressOfFlashSection", StartAddressOfFlashSection);
            info.AddValue("LengthOfFlashSection", LengthOfFlashSection);
        }
    }

    /// <summary>
    /// Container for calibration-method for xcp-projekt
    /// </summary>
    /// <remarks>
    /// Usually there are more than one method and for more than one version, appears in one or more projects, but only one is used per Hardware!!!
    /// like A2L
    /// </remarks>
    [Serializable]
    public struct CalibrationMethod  : ISerializable
    {
        private String mMethod;
        private Int64 mVersion;
        /// <summary>
        /// Null until assigned through the property, because the constructor sets it to null.
        /// </summary>
        private CalibrationHandle? mCalibrationHandle;

        public String Method { get { return mMethod; } }
        public Int64 Version { get { return mVersion; } }
        public CalibrationHandle? CalibrationHandle { get { return mCalibrationHandle; } set { mCalibrationHandle = value; } }

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="method">Mehtod-Name</param>
        /// <param name="version">Version</param>
        public CalibrationMethod(String method, Int64 version)
        {
            mMethod = method;
            mVersion = version;

            mCalibrationHandle = default(CalibrationHandle?);
        }

        public CalibrationMethod(SerializationInfo info, StreamingContext context)
        {
            mMethod = info.GetString("Method");
            mVersion = info.GetInt64("Version");
            // Read as a nullable, so a CalibrationMethod saved without a handle comes back with
            // CalibrationHandle null.
            mCalibrationHandle = (CalibrationHandle?)info.GetValue("CalibrationHandle", typeof(CalibrationHandle?));
        }

        /// <summary>
        /// Method and Version have no setters; besides the constructor, this serialized form is the
        /// only way they get their values.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Method", Method);
            info.AddValue("Version", Version);
            info.AddValue("CalibrationHandle", CalibrationHandle);
        }
    }
}
