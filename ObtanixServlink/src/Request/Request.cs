/*
 * Base for every servlink command. A request is written as one identifier byte followed by the
 * subclass's arguments. Its reply starts with a result code byte, and the subclass parses further
 * arguments only when ReplyArgumentsExpected allows it. The completion callback given to the
 * constructor runs once after parsing and is then cleared, and Abort and IsFinished both work
 * through that cleared callback. Subclasses override Identifier and may override the argument
 * hooks.
 */
using System;
using System.Diagnostics;
using Obtanix.DataAccess;
using Obtanix.Utility;

namespace Obtanix.Servlink.Request
{
    [Serializable]
    public abstract class Request : IMessageExchange
    {
        /// <summary>
        /// Command codes written as the first byte of each request.
        /// </summary>
        protected const byte QuerySupportedFunctionsId = 1;
        protected const byte ResetControlId = 16;
        protected const byte ShutdownId = 17;
        protected const byte GetRunStatusId = 18;
        protected const byte GetValueHandleId = 32;
        protected const byte GetSymbolTableSizeId = 33;
        protected const byte GetSymbolTableId = 34;
        protected const byte ReadValueId = 35;
        protected const byte ReadArrayId = 36;
        protected const byte WriteValueId = 37;
        protected const byte SaveValuesId = 38;
        protected const byte WriteArrayId = 39;
        protected const byte ReadMultipleValuesId = 40;
        protected const byte ReadBytesId = 43;
        protected const byte CreateTableId = 48;
        protected const byte DestroyTableId = 49;
        protected const byte AddTableValueId = 50;
        protected const byte GetTableId = 51;
        protected const byte DestroyAllTablesId = 53;
        protected const byte BeginProgrammingModeId = 68;
        protected const byte EndProgrammingModeId = 69;
        protected const byte WriteToProgramMemoryId = 71;
        protected const byte GetProtocolIdentifierId = 80;
        protected const byte GetSystemIdentifierId = 81;
        protected const byte GetControlIdentifierId = 82;
        protected const byte GetApplicationIdentifierId = 84;
        protected const byte GetConfigurationIdentifierId = 85;
        protected const byte GetProductIdentifierId = 87;
        protected const byte SetSecurityLevelId = 96;
        protected const byte AccountSecurityLogin = 97;
        protected const byte QueryAccountSecurityLevel = 98;

        /// <summary>
        /// -1 cannot come from a reply byte, so it marks a request whose reply was never read or
        /// failed to parse.
        /// </summary>
        private const int NoResult = -1;
        internal const int SuccessfulResult = 0x00;
        protected const int LoginFailure = 0x01;
        protected const int ExpiredAccount = 0x02;
        protected const int SecurityLockoutResult = 0xFE;
        /// <summary>
        /// IsSupported is false only for this value, so NoResult still counts as supported.
        /// </summary>
        private const int UnsupportedResult = 0xFF;

        public delegate void FinishedDelegate(Request request);
        /// <summary>
        /// Cleared after a reply is handled or on Abort; null means no callback will run.
        /// </summary>
        private FinishedDelegate _finished;

        protected abstract byte Identifier { get; }

        public event MessageExchangedFinishedDelegate Finished;
        /// <summary>
        /// Starts at NoResult, so DidSucceed is false before any reply.
        /// </summary>
        private int _resultCode = NoResult;

        protected internal Request(FinishedDelegate finished) { _finished = finished; }

        public bool DidSucceed { get { return _resultCode == SuccessfulResult; } }

        public bool IsSupported { get { return _resultCode != UnsupportedResult; } }

        public bool IsSecurityLockout { get { return _resultCode == SecurityLockoutResult; } }

        public int ResultCode { get { return _resultCode; } }

        public virtual bool IsLarge { get { return false; } }

        /// <summary>
        /// The same test as IsFinished: both are true once the callback is cleared, whether by
        /// Abort or by a handled reply.
        /// </summary>
        public bool Aborted { get { return _finished == null; } }

        public void Abort() { _finished = null; }

        public bool IsFinished { get { return _finished == null; } }

        /// <summary>
        /// A parse error resets the result code to NoResult, so DidSucceed becomes false, and the
        /// callback still runs. An aborted request has a null callback, so no callback runs.
        /// </summary>
        public void ReadReplyFrom(DataStream inStream)
        {
            try
            {
                // An empty reply is treated as a parse error and ends in NoResult.
                if (inStream.Length < 1)
                    throw new FormatException("Empty reply");

                // Stored before the arguments are parsed, so the trace below shows the code the
                // device sent when argument parsing fails.
                _resultCode = inStream.ReadUInt8();
                if (ReplyArgumentsExpected(_resultCode))
                    ReadReplyArguments(inStream);
            }

            catch (Exception e)
            {
                Trace.WriteLine("Error reading request reply: "+e.Message+". Reply result code = "+_resultCode, "Servlink");
                _resultCode = NoResult;
            }
            // Copied to a local so the call still works if the field is cleared between the check
            // and the call.
            FinishedDelegate finished = _finished;
            if (finished != null)
                finished(this);
            // Cleared after the call, so a second reply for the same request runs no callback.
            _finished = null;
        }

        protected virtual bool ReplyArgumentsExpected(int resultCode)
        {
            // By default, arguments follow only a success code; this reads the stored field, which
            // ReadReplyFrom has just set to the same value.
            return _resultCode == SuccessfulResult;
        }

        protected virtual void ReadReplyArguments(DataStream instream) { }

        /// <summary>
        /// Writes the request to the stream.
        /// </summary>
        public void WriteRequestTo(DataStream outStream)
        {
            // The identifier byte must come first; for example, a ReadValue request starts with
            // 35, followed by its handle.
            outStream.WriteUInt8(Identifier);
            WriteRequestArguments(outStream);
        }

        protected virtual void WriteRequestArguments(DataStream outStream) { }

        public override string ToString()
        {
            // Gives names such as Request35 for a ReadValue request.
            return "Request" + Identifier;
        }
    }
}
