namespace ObdaFen.Protocols.Xcp
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// XCP unchangeable data properties of an A2L IF_DATA file.
    /// </summary>
    [Serializable]
    public class XCPCommon : ISerializable
    {
        #region -- Attributes --

        private ProtocolLayer mProtocolLayer;
        private DAQ mDAQ;
        /// <summary>
        /// Pag and Pgm are optional; null means the description gave none. The public constructor
        /// leaves them null, and they are filled through the setters.
        /// </summary>
        private Pag? mPag;
        private Pgm? mPgm;

        #endregion


        #region -- Properties --
        
        /// <summary>
        /// Gets protocol layer.
        /// </summary>
        public ProtocolLayer ProtocolLayer
        {
            get { return mProtocolLayer; }
        }


        /// <summary>
        /// Gets DAQ.
        /// </summary>
        public DAQ DAQ
        {
            get { return mDAQ; }
        }


        /// <summary>
        /// Gets or sets Pag.
        /// </summary>
        public Pag? Pag
        {
            get { return mPag; }
            set { mPag = value; }
        }


        /// <summary>
        /// Gets or sets Pgm.
        /// </summary>
        public Pgm? Pgm
        {
            get { return mPgm; }
            set { mPgm = value; }
        }

        #endregion


        #region -- CTOR --

        /// <summary>
        /// Creates a new instance of the <see cref="XCPCommon"/> class.
        /// </summary>
        /// <param name="protocollayer">Protocol layer.</param>
        /// <param name="daq">DAQ.</param>
        public XCPCommon(ProtocolLayer protocollayer, DAQ daq)
        {
            mProtocolLayer = protocollayer;
            mDAQ = daq;
            mPag = null;
            mPgm = null;
        }

        /// <summary>
        /// Creates a new instance of the <see cref="XCPCommon"/> class.
        /// </summary>
        /// <param name="info">Serialization info.</param>
        /// <param name="context">Streaming context.</param>
        public XCPCommon(SerializationInfo info, StreamingContext context)
        {
            // The key strings must match those written in GetObjectData. Renaming one breaks
            // reading data serialized earlier.
            mProtocolLayer = (ProtocolLayer)info.GetValue("ProtocolLayer", typeof(ProtocolLayer));
            mDAQ = (DAQ)info.GetValue("DAQ", typeof(DAQ));
            // A null Pag or Pgm is stored as null and comes back as null through the nullable
            // cast.
            mPag = (Pag?)info.GetValue("Pag", typeof(Pag?));
            mPgm = (Pgm?)info.GetValue("Pgm", typeof(Pgm?));
        }
        #endregion


        /// <summary>
        /// This writes the four values under the keys the deserialization constructor reads.
        /// ProtocolLayer and DAQ must themselves be serializable for this to succeed.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("ProtocolLayer", this.ProtocolLayer);
            info.AddValue("DAQ", this.DAQ);
            info.AddValue("Pag", this.Pag);
            info.AddValue("Pgm", this.Pgm);
        }
    }
}
