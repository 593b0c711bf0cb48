/*
 * Log message bound to the CAN port that turns changes of Interval and IsEnabled into commands
 * raised on CommandEvent. Each overriding setter runs the base setter first, so clamping and
 * notification happen before SendCommand reads the new value.
 */
using System;
using System.Runtime.Serialization;
using ObdaFen.Core.CAN;

namespace ObdaFen.Core.Messages
{
	[Serializable]
    public class MotoSimOnCANLogMessage : MotoSimLogMessage, ISerializable
    {
        public event MotoSimCommandHandler CommandEvent;

        #region PropertyAccessors
        /// <override/>
        public override MotoSimMessagePort Port { get { return MotoSimMessagePort.CAN; } }

        public override Int32 Interval
        {
            get { return base.Interval; }
            set { base.Interval = value; this.SendCommand(MotoSimCommands.CHANGE_INTERVAL); }
        }

        public override Boolean IsEnabled
        {
            get { return base.IsEnabled; }
            set { base.IsEnabled = value; this.SendCommand(value ? MotoSimCommands.ENABLE_IDENTIFIER : MotoSimCommands.DISABLE_IDENTIFIER); }
        }
        #endregion

        #region Construction
        public MotoSimOnCANLogMessage(Int32 identifier, String name) : base(identifier, name) { }

		/// <summary>
		/// CommandEvent cannot have subscribers yet during construction, so these property setters
		/// send no commands; Size is set after Interval.
		/// </summary>
		public MotoSimOnCANLogMessage(Int32 identifier, String name, Int32 size, Int32 interval = 1000) : this(identifier, name)
        {
			this.Interval = interval;
			this.Size = size;
        }

        public MotoSimOnCANLogMessage(SerializationInfo info, StreamingContext context) : base(info, context) { }
        #endregion

        #region Commands
        private void SendCommand(MotoSimCommands cmd)
        {
            if (CommandEvent != null)
            {
                switch (cmd)
                {
                    case MotoSimCommands.CHANGE_INTERVAL:
						// Intervals below 5 send no command. A scalar message sends the rate 1000
						// / Interval, e.g. Interval 20 sends 50, while a vector message sends the
						// raw interval; in both cases the same command is raised twice.
						if (Interval >= 5)
						{
							if (!IsVector1D)
							{
								CommandEvent(this, new MotoSimCommandArgs(cmd, (Int32)(1000.0 / Interval)));
								CommandEvent(this, new MotoSimCommandArgs(cmd, (Int32)(1000.0 / Interval)));
							}
							else
							{
								CommandEvent(this, new MotoSimCommandArgs(cmd, Interval));
								CommandEvent(this, new MotoSimCommandArgs(cmd, Interval));
							}
						}
                        break;
                    default:
                        // Enable and disable commands carry no value.
                        CommandEvent(this, new MotoSimCommandArgs(cmd));
                        break;
                }
            }
        }
        #endregion
    }
}
