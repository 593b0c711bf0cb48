/*
 * Saves a device's values to nonvolatile memory without blocking the caller, then reports back
 * through one completion callback. The save starts as soon as the object is built, on the
 * dispatcher's thread. Success, a refused command, a thrown exception and a lost connection all
 * end in SaveFinished. That runs the callback once and detaches the reconnect handler. Callers
 * read Exception afterwards to tell failure from success.
 */
using System;
using System.ComponentModel;
using Obtanix.DataAccess;

namespace Obtanix.Automation
{
    internal class SaveToNonVolatileAsync : IDisposable
    {
        private readonly Action _saveCompleted;
        private readonly ISynchronizeInvoke _dispatcher;
        private readonly Device _device;

        internal SaveToNonVolatileAsync(Device device, ISynchronizeInvoke dispatcher, Action saveCompleted)
        {
            _device = device;
            _dispatcher = dispatcher;
            _saveCompleted = saveCompleted;
            StartSave();
        }

        public void Dispose()
        {
            if (_device.ParameterDocument.Session != null)
            {
                _device.ParameterDocument.Session.Reconnecting -= Reconnecting;
            }
        }

        public Exception Exception { get; set; }

        private void StartSave()
        {
            // Both the subscription and SaveValues run through the dispatcher, so the work happens
            // on that object's thread rather than the constructor's.
            _dispatcher.BeginInvoke((Action)(() =>
            {
                try
                {
                    _device.ParameterDocument.Session.Reconnecting += Reconnecting;
                    Trace("Starting to save to nonvolatile memory.");

                    _device.ParameterDocument.SaveValues(SaveFinished, SaveFailed, PromptToEnableSaveValues, SaveCommandDisabled, _dispatcher);
                }
                catch (Exception exception)
                {
                    Abort(new Exception("Failed to save to nonvolatile memory", exception));
                }
            }), null);
        }

        private void SaveCommandDisabled(string failureMessage)
        {
            SaveFailed(string.IsNullOrEmpty(failureMessage) ? "The device is not permitting the execution of the Save Values command." : failureMessage);
        }

        /// <summary>
        /// No enabling is attempted: the confirmation text and enablingAction are ignored and the
        /// disabled state is reported as a failure.
        /// </summary>
        private void PromptToEnableSaveValues(string disabledMessage, string confirmationMessage, Action enablingAction)
        {
            SaveCommandDisabled(disabledMessage);
        }

        private void SignalSaveCompleted()
        {
            if (_saveCompleted != null)
            {
                _saveCompleted();
            }
        }

        private void SaveFinished()
        {
            Trace("Finished saving to nonvolatile memory.");
            SignalSaveCompleted();
            Dispose();
        }

        private void SaveFailed(string failureDescription)
        {
            Abort(new Exception("Failed to save to nonvolatile memory: " + failureDescription));
        }

        /// <summary>
        /// A reconnect means the save cannot finish, so the pending save is cancelled before the
        /// object is marked as failed.
        /// </summary>
        private void Reconnecting(ISession session)
        {
            _device.ParameterDocument.CancelSave();
            Abort(new InvalidOperationException("Connection to device is lost."));
        }

        /// <summary>
        /// Exception is set before SaveFinished runs, so the completion callback already sees the
        /// failure.
        /// </summary>
        private void Abort(Exception exception)
        {
            Trace(exception.Message);
            Exception = exception;
            SaveFinished();
        }

        private void Trace(string msg)
        {
            System.Diagnostics.Trace.WriteLine(msg, GetType().FullName);
        }
    }
}
