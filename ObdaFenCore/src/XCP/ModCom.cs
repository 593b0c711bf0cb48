using System;

namespace ObdaFen.Core.XCP
{
    /// <summary>MOD_COMMON of a module: defaults (record layout, deposit, byte order, data size, alignments) for its entries.</summary>
    [Serializable]
    public struct ModCom
    {
        public string Comment { get; private set; }
        public string SRecordLayout { get; set; }
        public DEPOSIT? Deposit { get; set; }
        public BYTE_ORDER ByteOrder { get; set; }
        public int? DataSize { get; set; }
        public int? AlignmentByte { get; set; }
        public int? AlignmentWord { get; set; }
        public int? AlignmentLong { get; set; }
        public int? AlignmentFloat32IEEE { get; set; }
        public int? AlignmentFloat64IEEE { get; set; }

        public ModCom(string comment) : this()
        {
            Comment = comment;
        }
    }

    /// <summary>MOD_PAR of a module: management data of the control unit, its memory segments and system constants.</summary>
    [Serializable]
    public class ModPar
    {
        public string Comment { get; private set; }
        public string Version { get; set; }
        public string EPK { get; set; }
        public string Supplier { get; set; }
        public string Customer { get; set; }
        public string CustomerNumber { get; set; }
        public string User { get; set; }
        public string PhoneNumber { get; set; }
        public string ECU { get; set; }
        public string CPU { get; set; }
        public int? AddressEPK { get; set; }
        public int? NumberOfInterfaces { get; set; }
        public int? ECUCalibrationOffset { get; set; }
        public System.Collections.Generic.List<MemorySegment> MemorySegments { get; private set; }
        public System.Collections.Generic.List<SystemConstant> SystemConstants { get; private set; }

        public ModPar(string comment)
        {
            Comment = comment;
            MemorySegments = new System.Collections.Generic.List<MemorySegment>();
            SystemConstants = new System.Collections.Generic.List<SystemConstant>();
        }
    }
}
