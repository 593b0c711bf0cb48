/*
 * A log series limited to one scalar value per sample. Size is pinned at 1 and only Scalar is
 * supported. Its FullName prefix differs from the one MotoSimOnCANLogMessage inherits, so the two
 * never compare equal for the same name. Storage, buffering and serialization come from the base
 * class.
 */
using System;
using System.Runtime.Serialization;
using ObdaFen.Core.Collections;
using ObdaFen.Core.Interfaces;

namespace ObdaFen.Core.Messages
{
	[Serializable]
    public class MotoSimServerLogMessage : MotoSimLogMessage, ISerializable
    {
        #region Accessors
		/// <summary>
		/// Whatever is assigned, Size stays 1, so this series is always Scalar.
		/// </summary>
		public override Int32 Size { get { return base.Size; } set { base.Size = 1; } }

        /// <override/>
        public override String FullName { get { return String.Format("MotoSimServerLog.{0}", this.Name); } }

        /// <override/>
        public override MotoSimMessagePort Port { get { return MotoSimMessagePort.CAN; } }
        #endregion

        #region Construction
        public MotoSimServerLogMessage(Int32 identifier, String name) : base(identifier, name) { }
		/// <summary>
		/// The base constructor assigns the saved Size field directly, so the Size override is not
		/// run on load.
		/// </summary>
		public MotoSimServerLogMessage(SerializationInfo info, StreamingContext context)
			: base(info, context) { }
        #endregion

        #region Manipulation
        /// <override/>
        public override Boolean Supports(ValueDescription type) { return ((type & ValueDescription.Scalar) != 0); }
        #endregion

        #region Value access
        /// <override/>
        public override Boolean GetValue(out Double value)
        {
            // Returns the newest value and true, or NaN and false on an empty series.
            return base.GetValue(out value);
        }
        #endregion
    }
}
