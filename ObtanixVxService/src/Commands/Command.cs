using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Obtanix.VxService.Commands
{
    /// <summary>
    /// Parses one reply field by field through a chain of states; each AcceptReply call hands in
    /// one null-delimited field and whether more fields follow it.
    /// </summary>
    public abstract class Command
    {
        /// All the data sent to turbine controllers is:
        /// 1. Ascii encoded.
        /// 2. Only Null terminated strings.
        /// 3. Commands, especially responses from the wire, always start with the Command Id.
        /// 4. The first data after the initial Command Id is always a return code.
        /// 5. Optional parameters can be sent along with some CommandIds.
        /// 6. When more than one parameter is returned the data is separated by null characters.
        /// 7. Responses cannot return data if the result code is bad.
        internal const Char Delimiter = '\0';
        protected const Char endOfString = Delimiter;

        /// <summary>
        /// After a command is sent, a reply is expected within a time. If nothing is received by the time,
        /// this command fails.
        /// </summary>
        internal const int TimeoutMillisec = 3000;
        /// <summary>
        /// Stays DateTime.MinValue until Send runs, which is how Send detects a second send and
        /// IsTimedout stays false before sending.
        /// </summary>
        private DateTime _timeoutTime;
        private readonly VxCommandId _commandId;
        internal enum VxCommandId
        {
            None = 0,
            GetAppDir = 3,
            StartApp = 4,
            StopApp = 5,
            ResetApp = 6,
            GetAppStatus = 9,
            GetControlInfo = 10,
            RebootControl = 11,
            Terminate = 18,
            GetConnectionResponse = 35, //!< Handshake on both sides of communications channel.
            IsfunctionSupported = 41,
            Login = 54,
            Logout = 55,
            ChangePassword = 57
        }

        /// <summary>
        /// Abort and SignalError clear these events, so a null Finished is what IsAborted reports.
        /// </summary>
        internal event Action<Command> Finished;
        internal event Action<Command, string> Failed;

        private readonly StateDelegate _commandIdState;
        private readonly StateDelegate _resultCodeState;
        private readonly StateDelegate _replyDataState;
        private readonly StateDelegate _errorDataState;
        private readonly StateDelegate _finishedState;
        private StateDelegate _currentState;

        private delegate void StateDelegate(string inValue, bool isMoreDataAvailable);

        /// <summary>
        /// The response which identifies the outcome of a command. The first string returned
        /// from the command's response must be converted to a result code.
        /// The result code can be used to lookup a string value that describes to an operator
        /// the nature of anything that could be wrong that needs to be communicated to an 
        /// operator. Such as "Bad Password".
        /// </summary>
        internal enum ResultCode
        {
            Successful = 0,
            UnloadFailed = 111,
            OutBufferOverflow = 124, //!< Response is too long to be supported by the buffer.
            InBufferUnderflow = 125, //!< Ran out of characters before the command was finished parsing.
            CommandNotSupported = 126,
            CommandFailed = 127,
            NoResult = 255
        }

        /// <summary>
        /// Result starts as NoResult so IsTimedout can fire until a parsed result code replaces it.
        /// </summary>
        internal Command(VxCommandId commandId, Action<Command> finished)
        {
            _commandId = commandId;
            Finished += finished;
            Result = ResultCode.NoResult;
            _commandIdState = CommandIdState;
            _resultCodeState = ResultCodeState;
            _replyDataState = ReplyDataState;
            _errorDataState = ErrorDataState;
            _finishedState = FinishedState;
            _currentState = _commandIdState;
        }

        private ResultCode Result { get; set; }

        private List<string> _replyData = new List<string>();
        internal Boolean IsTimedout
        {
            // Only a command still without a result can time out; once any result code is parsed,
            // the deadline no longer matters.
            get { return Result == ResultCode.NoResult && DateTime.Now.CompareTo(_timeoutTime) >= 0; }
        }

        public Boolean DidSucceed
        {
            get { return Result == ResultCode.Successful; }
        }

        public Boolean IsSupported
        {
            get { return Result != ResultCode.CommandNotSupported; }
        }

        internal Boolean IsAborted
        {
            get { return (Finished == null); }
        }

        public string ErrorMessage { get; private set; }

        /// <summary>
        /// Setter for the derived class to override. Defining a setter allows the base class
        /// to assign reply arguments without knowing anything about them except a count.
        /// </summary>
        protected virtual string[] ReplyArguments
        {
            set
            {
            }
        }

        /// <summary>
        /// Getter for the number of reply arguments expected, so the base class 
        /// can know how to behave correctly.
        /// </summary>
        protected virtual int ReplyArgumentCount
        {
            get { return 0; }
        }

        public void Send(Stream outStream)
        {
            // Send is allowed once per command; the deadline set below marks it as sent.
            if (_timeoutTime != DateTime.MinValue)
            {
                throw new InvalidOperationException(_commandId + " Command has already been sent.");
            }
            try
            {
                // The writer is not disposed, since disposing it would also close the shared
                // stream.
                StreamWriter writer = new StreamWriter(outStream, Encoding.ASCII);
                writer.Write((int) _commandId);
                writer.Write(Delimiter);

                WriteRequestArguments(writer);

                writer.Flush();
            }
            catch (Exception e)
            {
                // A write failure is reported through Failed and clears the handlers, but the
                // deadline is still set below, so the command counts as sent.
                SignalError(e.Message);
            }

            _timeoutTime = DateTime.Now.AddMilliseconds(TimeoutMillisec);
        }

        /// <summary>
        /// Method for the derived class to override. 
        /// For Commands that need to send one more more argument, 
        /// they need to override this method and write their arguments into the writer.
        /// </summary>
        /// <param name="writer"></param>
        protected virtual void WriteRequestArguments(StreamWriter writer)
        {
            // Default behavior is to write nothing to the stream, implying that this
            // command has no arguments.
        }

        internal void AcceptReply(string inValue, bool isMoreDataAvailable)
        {
            _currentState(inValue, isMoreDataAvailable);
        }

        private void CommandIdState(string commandId, bool isMoreDataAvailable)
        {
            VxCommandId replyId;
            // A reply for any other command id is rejected, so replies must arrive in the order
            // their commands were sent.
            if (Enum.TryParse(commandId, out replyId) == false
                || (_commandId != replyId))
            {
                Result = ResultCode.NoResult;
                SignalError("Message reply has unexpected command identifier.");
                return;
            }
            // A command id with nothing after it cannot carry the mandatory result code.
            if(!isMoreDataAvailable)
            {
                Result = ResultCode.NoResult;
                SignalError("Missing reply result code.");
                return;
            }
            _currentState = _resultCodeState;
        }

        private void ResultCodeState(string resultCode, bool isMoreDataAvailable)
        {
            ResultCode parsedResult;
            Boolean success = Enum.TryParse(resultCode, out parsedResult);
            if (!success)
            {
                SignalError("Message reply has unexpected or missing result code.");
                return;
            }
            Result = parsedResult;
            if (DidSucceed)
            {
                // On success with no expected arguments the command finishes at once; any further
                // fields then land in FinishedState and are reported as errors.
                if (ReplyArgumentCount == 0)
                {
                    SignalFinished();
                }
                else if (isMoreDataAvailable)
                {
                    _currentState = _replyDataState;
                }
                else
                {
                    SignalError("Missing reply data.");
                }
            }
            else
            {
                // A failed result may carry error text in the following fields; without them
                // ErrorMessage stays null.
                if (isMoreDataAvailable == false)
                {
                    SignalFinished();
                }
                else
                {
                    _currentState = _errorDataState;
                }
            }
        }

        private void ReplyDataState(string replyParameter, bool isMoreDataAvailable)
        {
            _replyData.Add(replyParameter);
            // Fields are collected until exactly ReplyArgumentCount have arrived; for a count of
            // 2, the second field triggers assignment and completion.
            if (_replyData.Count == ReplyArgumentCount)
            {
                try
                {
                    ReplyArguments = _replyData.ToArray();
                }
                catch (Exception e)
                {
                    // SignalError clears Finished, so the SignalFinished call that follows only
                    // moves to the finished state and raises no event.
                    SignalError("Unexpected reply data. " + e.Message);
                }
                SignalFinished();
            }
            else if (!isMoreDataAvailable)
            {
                SignalError("Missing reply data.");
            }
        }

        private void ErrorDataState(string inValue, bool isMoreDataAvailable)
        {
            // Multiple error fields are joined with single spaces, so "Bad" and "Password" become
            // "Bad Password".
            ErrorMessage += inValue;
            if (!isMoreDataAvailable)
            {
                SignalFinished();
            }
            else
            {
                ErrorMessage += " ";
            }
        }

        /// <summary>
        /// Any field after completion is treated as a protocol error.
        /// </summary>
        private void FinishedState(string inValue, bool isMoreDataAvailable)
        {
            SignalError("Unexpected data received. " + inValue);
        }

        /// <summary>
        /// Call this any time the event handlers handling success, failure and 
        /// finished no longer need to be signaled.
        /// </summary>
        public void Abort()
        {
            Finished = null;
            Failed = null;
        }

        /// <summary>
        /// Failed is raised before Abort clears both events, so a handler still sees it once; later
        /// signals reach no handler.
        /// </summary>
        private void SignalError(string message)
        {
            Trace.WriteLine(this, message);
            if (Failed != null)
            {
                Failed(this, message);
            }
            Abort();
        }

        private void SignalFinished()
        {
            // The state changes before Finished is raised so data arriving during or after the
            // handler goes to FinishedState.
            _currentState = _finishedState;
            if (Finished != null)
            {
                Finished(this);
            }
        }

        public override string ToString()
        {
            return _commandId + " Result code: " + Result;
        }
    }
}
