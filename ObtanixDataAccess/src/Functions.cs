// Device functions: arguments written, then the invoke parameter, then the function's result awaited.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// Reports progress of a long transfer; returns false to stop it.
    /// </summary>
    public delegate bool ProgressDelegate(uint total, int count);

    /// <summary>
    /// A rule a value must satisfy before it is written.
    /// </summary>
    public interface IWriteConstraint
    {
    }

    /// <summary>
    /// Runs one device function: writes its arguments in order, writes the invoke value to the invoke
    /// parameter, then reads the invoke parameter until the device reports FunctionDescriptor.ReadyValue
    /// (finished) or one of the function's error codes (failed).
    /// </summary>
    public class FunctionWrite : IDisposable
    {
        private const int ResultPollInterval = 100;
        private const int MaximumResultPolls = 300;

        private readonly FunctionDescriptor _descriptor;
        private readonly Action _writeFinished;
        private readonly Action<string> _writeFailed;
        private readonly Queue<KeyValuePair<IBasicParameter, TextValue>> _writes = new Queue<KeyValuePair<IBasicParameter, TextValue>>();
        private readonly System.Timers.Timer _resultTimer;
        private IBasicParameter _invokeParameter;
        private int _resultPolls;
        private bool _isFinished;

        public FunctionWrite(FunctionDescriptor descriptor, TextValue[] parameterValues, Action writeFinished, Action<string> writeFailed,
            IParameterDocument parameterDocument, ISynchronizeInvoke synchronizingObject, object writeLock = null)
        {
            _descriptor = descriptor;
            _writeFinished = writeFinished;
            _writeFailed = writeFailed;
            _resultTimer = new System.Timers.Timer(ResultPollInterval) { AutoReset = false, SynchronizingObject = synchronizingObject };
            _resultTimer.Elapsed += (sender, args) => ReadResult();

            ParameterDescriptor[] arguments = descriptor.ParameterDescriptors == null
                ? new ParameterDescriptor[0] : descriptor.ParameterDescriptors.ToArray();
            for (int i = 0; i < arguments.Length && parameterValues != null && i < parameterValues.Length; i++)
            {
                IBasicParameter argument = parameterDocument.FunctionParameter(descriptor, arguments[i].Name);
                if (argument == null)
                {
                    Fail("Function " + descriptor.Name + " has no parameter " + arguments[i].Name);
                    return;
                }
                _writes.Enqueue(new KeyValuePair<IBasicParameter, TextValue>(argument, parameterValues[i]));
            }
            _invokeParameter = parameterDocument.FunctionParameter(descriptor, descriptor.InvokeParameterDescriptor.Name);
            if (_invokeParameter == null)
            {
                Fail("Function " + descriptor.Name + " cannot be invoked");
                return;
            }
            _writes.Enqueue(new KeyValuePair<IBasicParameter, TextValue>(_invokeParameter, new TextValue(descriptor.InvokeValue.ToString())));
            WriteNext();
        }

        public void Abort()
        {
            _isFinished = true;
            _writes.Clear();
            _resultTimer.Stop();
            if (_invokeParameter != null) _invokeParameter.ValueUpdated -= ResultRead;
        }

        public void Dispose()
        {
            Abort();
            _resultTimer.Dispose();
        }

        private void WriteNext()
        {
            if (_isFinished) return;
            if (_writes.Count == 0)
            {
                _invokeParameter.SubscribeValueUpdatedNoImmediateCallback(ResultRead);
                _resultTimer.Start();
                return;
            }
            KeyValuePair<IBasicParameter, TextValue> write = _writes.Dequeue();
            write.Key.WriteValue(write.Value, didSucceed =>
            {
                if (_isFinished) return;
                if (didSucceed) WriteNext();
                else Fail("Unable to write " + write.Key.Name + " of function " + _descriptor.Name);
            });
        }

        private void ReadResult()
        {
            if (_isFinished) return;
            if (++_resultPolls > MaximumResultPolls)
            {
                Fail("Function " + _descriptor.Name + " did not finish.");
                return;
            }
            _invokeParameter.UpdateValue(UpdateGroup.DefaultPriority);
        }

        private void ResultRead(IUpdateValue parameter)
        {
            if (_isFinished) return;
            int result;
            if (_invokeParameter.IsValued && int.TryParse(_invokeParameter.TextValue.AsString(), out result))
            {
                if (result == FunctionDescriptor.ReadyValue)
                {
                    Finish();
                    return;
                }
                string error;
                if (_descriptor.ErrorMessages != null && _descriptor.ErrorMessages.TryGetValue(result, out error))
                {
                    Fail(error);
                    return;
                }
            }
            _resultTimer.Start();
        }

        private void Finish()
        {
            Abort();
            if (_writeFinished != null) _writeFinished();
        }

        private void Fail(string reason)
        {
            Abort();
            if (_writeFailed != null) _writeFailed(reason);
        }
    }
}
