/*
 * Bundles an XCP node's protocol layer and DAQ system with optional Pag and Pgm values, and takes
 * part in custom serialization through ISerializable. The plain constructor leaves Pag and Pgm
 * null, while the other two are fixed at construction. GetObjectData writes all four values under
 * fixed keys that the serialization constructor reads back, so the key strings and types in both
 * must stay in step.
 */
using System;
using System.Runtime.Serialization;

using ObdaFen.Core.XCP.Interfaces;

namespace ObdaFen.Core.XCP
{
   [Serializable]
   public class XCPCommon : ISerializable
   {
      #region Fields

      ProtocolLayer mProtocolLayer;
      DAQ mDAQ;
      Pag? mPag;
      Pgm? mPgm;

      #endregion

      #region Properties

      /// <summary>
      /// The physical XCP Node
      /// </summary>
      public ProtocolLayer ProtocolLayer
      {
         get
         {
            return mProtocolLayer;
         }
      }

      /// <summary>
      /// The XCP DAQ system
      /// </summary>
      public DAQ DAQ
      {
         get
         {
            return mDAQ;
         }
      }

      public Pag? Pag
      {
         get
         {
            return mPag;
         }
         set
         {
            mPag = value;
         }
      }

      public Pgm? Pgm
      {
         get
         {
            return mPgm;
         }
         set
         {
            mPgm = value;
         }
      }

      #endregion

      #region Constructor

      public XCPCommon(ProtocolLayer protocollayer, DAQ daq)
      {
         mProtocolLayer = protocollayer;
         mDAQ = daq;
         // Pag and Pgm start unset and are only filled later through their setters.
         mPag = null;
         mPgm = null;
      }

      /// <summary>
      /// Used by the formatter when deserializing; each GetValue must match a key and type written
      /// in GetObjectData, and a missing key throws SerializationException.
      /// </summary>
      public XCPCommon(SerializationInfo info, StreamingContext context)
      {
         mProtocolLayer = (ProtocolLayer) info.GetValue("ProtocolLayer", typeof(ProtocolLayer));
         mDAQ = (DAQ)info.GetValue("DAQ", typeof(DAQ));
         mPag = (Pag?)info.GetValue("Pag", typeof(Pag?));
         mPgm = (Pgm?)info.GetValue("Pgm", typeof(Pgm?));
      }

      public void GetObjectData(SerializationInfo info, StreamingContext context)
      {
         info.AddValue("ProtocolLayer", this.ProtocolLayer);
         info.AddValue("DAQ", this.DAQ);
         info.AddValue("Pag", this.Pag);
         info.AddValue("Pgm", this.Pgm);
      }

      #endregion
   }
}
