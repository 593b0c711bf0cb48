/*
 * Represents one parameter inside a batched read. It writes the parameter's handle into a
 * ReadMultipleValues request, decodes that parameter's slot in the shared reply, and hands the
 * outcome to the parameter's cache. It also tracks the users interested in the parameter and
 * exposes that through IsBeingUsed. While the element exists, an empty handler stays subscribed to
 * the parameter's value updates, and Dispose removes it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;

namespace Obtanix.Servlink.Request
{
    /// <summary>
    /// A read element - the logical representation of a single read element - not the servlink messages themselves.
    /// </summary>
    internal class MultiReadElement : IDisposable
    {
        /// <summary>
        /// Every reply slot starts with one status byte before the value.
        /// </summary>
        private const int ResultSize = 1;

        private readonly uint _handle;
        private readonly IDataTypeDescriptor _dataTypeDescriptor;
        private readonly BasicParameter _parameter;
        /// <summary>
        /// Holds each user at most once and starts with the user passed to the constructor.
        /// </summary>
        private readonly IList<object> _users = new List<object>();

        private bool _successful;
        private TextValue _value;

        public MultiReadElement(BasicParameter parameter, object user)
        {
            _handle = parameter.Descriptor.CommunicationProperties.ServlinkHandle.Value;
            _dataTypeDescriptor = parameter.Descriptor.DataTypeDescriptor;
            _parameter = parameter;
            _parameter.SubscribeValueUpdatedNoImmediateCallback(DoNothing);
            _users.Add(user);
        }

        public void Dispose()
        {
            _parameter.ValueUpdated -= DoNothing;
        }

        public BasicParameter Parameter { get { return _parameter; } }

        /// <summary>
        /// Reply size = result size + size of parameter.
        /// </summary>
        public int ReplySize { get { return _dataTypeDescriptor.ByteCount + ResultSize; } }

        public bool IsBeingUsed { get { return _users.Count > 0; } }

        public bool AddUser(IUpdateValue parameter, object user)
        {
            // Compared by reference: a different parameter object leaves the users unchanged and
            // returns false.
            if (_parameter != parameter)
                return false;

            if (!_users.Contains(user))
                _users.Add(user);

            return true;
        }

        public bool RemoveUser(IUpdateValue parameter, object user)
        {
            if (_parameter != parameter)
                return false;

            // Removing a user that was never added still returns true.
            _users.Remove(user);
            return true;
        }

        public UpdateNotificationRegistry ToUpdateNotificationRegistry(Action<UpdateNotificationRegistry> valueUpdated) { return new UpdateNotificationRegistry(_parameter, _users, valueUpdated); }

        public void ReadReplyArguments(DataStream inStream)
        {
            // Status 0x00 means success; on failure nothing more is read, so the next element's
            // slot starts right after this status byte.
            byte result = inStream.ReadUInt8();
            _successful = result == 0x00;
            _value = _successful ? _dataTypeDescriptor.ReadValueFromStream(inStream) : null;
            if (!_successful)
                Trace.WriteLine(string.Format("Read of {0} failed; ReadMultiple status {1}", _parameter.Name, result), "Servlink");
        }

        public void WriteRequestArguments(DataStream outStream) { outStream.WriteUInt32(_handle); }

        /// <summary>
        /// Matches WriteRequestArguments, which writes a single 4-byte handle.
        /// </summary>
        public int RequestArgumentsSize { get { return sizeof(uint); } }

        /// <summary>
        /// Call after ReadReplyArguments; after a failure the cache receives false and a null
        /// value.
        /// </summary>
        public void SignalFinished() { _parameter.Cache.ReadValueFinished(_successful, _value); }

        private void DoNothing(IUpdateValue updateValue) { }
    }
}
