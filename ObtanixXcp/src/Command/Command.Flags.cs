/*
 * Bit masks for the byte-sized fields read from and written to XCP command packets, such as
 * communication modes, resource protection, session status, DAQ, paging and programming
 * properties. Each [Flags] enum names single bits, so a received byte is cast and tested with
 * bitwise AND, and several members can be OR-ed into one byte to send. Multi-bit fields get one
 * member per bit, so their numeric value has to be masked and shifted out. DaqTimestampUnit is the
 * exception: a plain enumeration of consecutive values from 0 to 9.
 */
using System;
using Obtanix.Sid;
using Obtanix.Utility;

namespace Obtanix.Xcp.Command
{
    [Flags]
    public enum CommModeBasic : byte
    {
        Optional = 0x80,
        SlaveBlockMode = 0x40,
        /// <summary>
        /// These two bits form a 2-bit field, read as (value &amp; 0x06) &gt;&gt; 1, which gives 0
        /// to 3.
        /// </summary>
        AddressGranularity1 = 0x04,
        AddressGranularity0 = 0x02,
        ByteOrder = 0x01
    }

    [Flags]
    public enum CommModeOptional : byte
    {
        InterleavedMode = 0x02,
        MasterBlockMode = 0x01
    }

    [Flags]
    public enum CommModePgm : byte
    {
        SlaveBlockMode = 0x40,
        InterleavedMode = 0x02,
        MasterBlockMode = 0x01
    }

    [Flags]
    public enum CurrentResourceProtection : byte
    {
        /// <summary>
        /// Same bit values as Resource; Unlock casts its reply byte to this type.
        /// </summary>
        Pgm = 16,
        Stim = 8,
        Daq = 4,
        CalPag = 1
    }

    [Flags]
    public enum CurrentSessionStatus : byte
    {
        Resume = 0x80,
        DaqRunning = 0x40,
        ClearDaqReq = 0x08,
        StoreDaqReq = 0x04,
        StoreCalReq = 0x01
    }

    [Flags]
    public enum DaqKeyByte : byte
    {
        /// <summary>
        /// Identification field type uses bits 7 and 6, read as (key &amp; 0xC0) &gt;&gt; 6; the
        /// optimisation type likewise occupies bits 3 to 0, read as key &amp; 0x0F.
        /// </summary>
        IdentificationFieldType1 = 0x80,
        IdentificationFieldType0 = 0x40,
        AddressExtensionDaq = 0x20,
        AddressExtensionODT = 0x10,
        OptimizationType3 = 0x08,
        OptimizationType2 = 0x04,
        OptimizationType1 = 0x02,
        OptimizationType0 = 0x01
    }

    [Flags]
    public enum DaqEventProperties : byte
    {
        Stim = 0x08,
        Daq = 0x04
    }

    [Flags]
    public enum DaqListProperties : byte
    {
        Stim = 0x08,
        Daq = 0x04,
        EventFixed = 0x02,
        Predefined = 0x01
    }

    [Flags]
    public enum GetDaqListCurrentMode : byte
    {
        Resume = 0x80,
        Running = 0x40,
        PidOff = 0x20,
        Timestamp = 0x10,
        Direction = 0x02,
        Selected = 0x01
    }

    [Flags]
    public enum SetDaqListModeMode : byte
    {
        PidOff = 0x20,
        Timestamp = 0x10,
        Direction = 0x02
    }

    [Flags]
    public enum DaqProperties : byte
    {
        OverloadEvent = 0x80,
        OverloadMsb = 0x40,
        PidOffSupported = 0x20,
        TimestampSupported = 0x10,
        BitStimSupported = 0x08,
        ResumeSupported = 0x04,
        PrescalerSupported = 0x02,
        DaqConfigType = 0x01
    }
    
    public enum DaqTimestampUnit
    {
        /// <summary>
        /// Each step is a factor of ten, so value n means 10^n nanoseconds; for example,
        /// DaqTimestampUnit1ms is 6, which is 10^6 ns.
        /// </summary>
        DaqTimestampUnit1ns = 0,
        DaqTimestampUnit10ns,
        DaqTimestampUnit100ns,
        DaqTimestampUnit1us,
        DaqTimestampUnit10us,
        DaqTimestampUnit100us,
        DaqTimestampUnit1ms,
        DaqTimestampUnit10ms,
        DaqTimestampUnit100ms,
        DaqTimestampUnit1s
    }

    [Flags]
    public enum GetSegmentCurrentMode : byte
    {
        Freeze = 0x01
    }

    [Flags]
    public enum SetCalPageMode : byte
    {
        All = 0x80,
        Xcp = 0x02,
        Ecu = 0x01
    }

    [Flags]
    public enum Resource : byte
    {
        Pgm = 16,
        Stim = 8,
        Daq = 4,
        CalPag = 1
    }

    [Flags]
    public enum PagProperties : byte
    {
        FreezeSupported = 0x01
    }

    [Flags]
    public enum PageProperties : byte
    {
        XcpWriteAccessWithEcu = 0x20,
        XcpWriteAccessWithoutEcu = 0x10,
        XcpReadAccessWithEcu = 0x08,
        XcpReadAccessWithoutEcu = 0x04,
        EcuAccessWithXcp = 0x02,
        EcuAccessWithoutXcp = 0x01
    }

    [Flags]
    public enum PgmProperties : byte
    {
        NonSeqPgmRequired = 0x80,
        NonSeqPgmSupported = 0x40,
        EncryptionRequired = 0x20,
        EncryptionSupported = 0x10,
        CompressionRequired = 0x08,
        CompressionSupported = 0x04,
        FunctionalMode = 0x02,
        AbsoluteMode = 0x01
    }

    [Flags]
    public enum SetRequestMode : byte
    {
        ClearDaqReq = 0x08,
        StoreDaqReq = 0x04,
        StoreCalReq = 0x01
    }

    [Flags]
    public enum SetSegmentModeMode : byte
    {
        Freeze = 0x01
    }

    [Flags]
    public enum TimestampMode : byte
    {
        /// <summary>
        /// The four Unit bits form one field, read as (mode &amp; 0xF0) &gt;&gt; 4; for example,
        /// 0x60 gives 6.
        /// </summary>
        Unit3 = 0x80,
        Unit2 = 0x40,
        Unit1 = 0x20,
        Unit0 = 0x10,
        TimestampFixed = 0x08,
        /// <summary>
        /// The Size bits form a 3-bit field, read as mode &amp; 0x07.
        /// </summary>
        Size2 = 0x04,
        Size1 = 0x02,
        Size0 = 0x01
    }
}
