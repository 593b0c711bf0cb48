// Device functions of the legacy SID kinds: write the arguments and the invoke item, then read a status item until it reports ready or error.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    public abstract class LegacyFunctionWrite : IDisposable
    {
        private const int StatusPollInterval = 100;
        private const int MaximumStatusPolls = 300;

        private readonly Action _writeFinished;
        private readonly Action<string> _writeFailed;
        private readonly Queue<KeyValuePair<IBasicParameter, TextValue>> _writes = new Queue<KeyValuePair<IBasicParameter, TextValue>>();
        private readonly System.Timers.Timer _statusTimer;
        private IBasicParameter _statusParameter;
        private int? _readyValue;
        private int? _errorValue;
        private int _statusPolls;
        private bool _isFinished;

        protected LegacyFunctionWrite(Action writeFinished, Action<string> writeFailed, ISynchronizeInvoke synchronizingObject)
        {
            _writeFinished = writeFinished;
            _writeFailed = writeFailed;
            _statusTimer = new System.Timers.Timer(StatusPollInterval) { AutoReset = false, SynchronizingObject = synchronizingObject };
            _statusTimer.Elapsed += (sender, args) => ReadStatus();
        }

        /// <summary>
        /// Writes each value in turn; then, when a ready value is given, reads the status item
        /// until it shows the ready or the error value, otherwise finishes at once.
        /// </summary>
        protected void Start(IEnumerable<KeyValuePair<IBasicParameter, TextValue>> writes, IBasicParameter statusParameter, int? readyValue, int? errorValue)
        {
            foreach (var write in writes)
            {
                if (write.Key == null)
                {
                    Finish("The function's parameters are not available.");
                    return;
                }
                _writes.Enqueue(write);
            }
            _statusParameter = statusParameter;
            _readyValue = readyValue;
            _errorValue = errorValue;
            WriteNext();
        }

        public void Dispose()
        {
            _isFinished = true;
            _writes.Clear();
            _statusTimer.Stop();
            _statusTimer.Dispose();
            if (_statusParameter != null) _statusParameter.ValueUpdated -= StatusRead;
        }

        private void WriteNext()
        {
            if (_isFinished) return;
            if (_writes.Count > 0)
            {
                KeyValuePair<IBasicParameter, TextValue> write = _writes.Dequeue();
                write.Key.WriteValue(write.Value, didSucceed =>
                {
                    if (_isFinished) return;
                    if (didSucceed) WriteNext();
                    else Finish("Unable to write " + write.Key.Name);
                });
                return;
            }
            if (_readyValue == null || _statusParameter == null)
            {
                Finish(null);
                return;
            }
            _statusParameter.SubscribeValueUpdatedNoImmediateCallback(StatusRead);
            _statusTimer.Start();
        }

        private void ReadStatus()
        {
            if (_isFinished) return;
            if (++_statusPolls > MaximumStatusPolls)
            {
                Finish("The function did not finish.");
                return;
            }
            _statusParameter.UpdateValue(UpdateGroup.DefaultPriority);
        }

        private void StatusRead(IUpdateValue parameter)
        {
            if (_isFinished) return;
            int status;
            if (_statusParameter.IsValued && int.TryParse(_statusParameter.TextValue.AsString(), out status))
            {
                if (status == _readyValue)
                {
                    Finish(null);
                    return;
                }
                if (status == _errorValue)
                {
                    Finish("The function reported an error.");
                    return;
                }
            }
            _statusTimer.Start();
        }

        private void Finish(string failure)
        {
            Dispose();
            if (failure == null) _writeFinished?.Invoke();
            else _writeFailed?.Invoke(failure);
        }

        protected static KeyValuePair<IBasicParameter, TextValue> Write(IBasicParameter parameter, TextValue value)
        {
            return new KeyValuePair<IBasicParameter, TextValue>(parameter, value);
        }
    }

    /// <summary>
    /// Arguments, then the invoke item set to InvokeValue; the result item then reads ReadyValue or ErrorValue.
    /// </summary>
    public class LegacyFunction1Write : LegacyFunctionWrite
    {
        public LegacyFunction1Write(LegacyFunction1Descriptor descriptor, TextValue[] parameterValues, Action writeFinished, Action<string> writeFailed,
            IParameterDocument parameterDocument, ISynchronizeInvoke synchronizingObject)
            : base(writeFinished, writeFailed, synchronizingObject)
        {
            ParameterDescriptor[] arguments = descriptor.ParameterDescriptors == null
                ? new ParameterDescriptor[0] : descriptor.ParameterDescriptors.Values.Cast<ParameterDescriptor>().ToArray();
            var writes = arguments.Take(parameterValues == null ? 0 : parameterValues.Length)
                .Select((argument, i) => Write(parameterDocument.Parameter(argument), parameterValues[i]))
                .Concat(new[] { Write(parameterDocument.Parameter(descriptor.InvokeParameterDescriptor), new TextValue(LegacyFunction1Descriptor.InvokeValue)) });
            Start(writes, parameterDocument.Parameter(descriptor.ResultParameterDescriptor),
                (int)LegacyFunction1Descriptor.ReadyValue, (int)LegacyFunction1Descriptor.ErrorValue);
        }
    }

    /// <summary>
    /// The value is written to the invoke item, which then reads ReadyValue or ErrorValue.
    /// </summary>
    public class LegacyFunction2Write : LegacyFunctionWrite
    {
        public LegacyFunction2Write(LegacyFunction2Descriptor descriptor, TextValue value, Action writeFinished, Action<string> writeFailed,
            IParameterDocument parameterDocument, ISynchronizeInvoke synchronizingObject)
            : base(writeFinished, writeFailed, synchronizingObject)
        {
            IBasicParameter invoke = parameterDocument.Parameter(descriptor.InvokeParameterDescriptor);
            Start(new[] { Write(invoke, value) }, invoke, LegacyFunction2Descriptor.ReadyValue, LegacyFunction2Descriptor.ErrorValue);
        }
    }

    /// <summary>
    /// The value is written to the invoke item; the function has no status to wait for.
    /// </summary>
    public class LegacyFunction3Write : LegacyFunctionWrite
    {
        public LegacyFunction3Write(LegacyFunction3Descriptor descriptor, TextValue value, Action writeFinished, Action<string> writeFailed,
            IParameterDocument parameterDocument, ISynchronizeInvoke synchronizingObject)
            : base(writeFinished, writeFailed, synchronizingObject)
        {
            Start(new[] { Write(parameterDocument.Parameter(descriptor.InvokeParameterDescriptor), value) }, null, null, null);
        }
    }
}
