using System;
using System.Collections.Generic;
using ObdaFen.Protocols.Xcp;

namespace ObdaFen.Core.XCP
{
    /// <summary>PGM of the XCP IF_DATA: flash programming mode, limits and sectors.</summary>
    [Serializable]
    public struct Pgm
    {
        public PGM_MODE Mode { get; private set; }
        public byte MaxSectors { get; private set; }
        public byte MaxCTOPgm { get; private set; }
        public List<Sector> Sectors { get; private set; }
        public CommunicationModeSupported CommunicationModeSupported { get; private set; }
        public byte? InterleavedQueueSize { get; private set; }

        public Pgm(PGM_MODE mode, byte maxSectors, byte maxCtoPgm)
            : this(mode, maxSectors, maxCtoPgm, new List<Sector>(), null, null)
        {
        }

        public Pgm(PGM_MODE mode, byte maxSectors, byte maxCtoPgm, List<Sector> sectors, CommunicationModeSupported communicationModeSupported, byte? interleavedQueueSize) : this()
        {
            Mode = mode;
            MaxSectors = maxSectors;
            MaxCTOPgm = maxCtoPgm;
            Sectors = sectors;
            CommunicationModeSupported = communicationModeSupported;
            InterleavedQueueSize = interleavedQueueSize;
        }
    }
}
