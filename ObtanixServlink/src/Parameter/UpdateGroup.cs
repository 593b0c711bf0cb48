/*
 * Extends the base update group so that basic parameters are read together in multi-value
 * requests, while other parameters use the base class's individual updates. UpdateParameters first
 * sends the grouped reads and then runs the base update. Each sent request is tracked in two
 * collections until its reply arrives or it is aborted, and while any are pending UpdatesPending
 * stays true. If a reply says multi-read is unsupported, the flag is cleared and every grouped
 * element is turned into an individual registration and updated that way, so basic parameters
 * added later also go the individual way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.Servlink.Request;
using Obtanix.Sid;

namespace Obtanix.Servlink.Parameter
{
    internal sealed class UpdateGroup : DataAccess.UpdateGroup
    {
        public delegate int UpdateRateProviderDelegate();

        /// <summary>
        /// Requests sent but not yet answered or aborted. They are aborted through the connection
        /// on Clear or once multi-read proves unsupported.
        /// </summary>
        private readonly ICollection<ReadMultipleValues> _pendingMultipleValueReads = new List<ReadMultipleValues>();
        private readonly List<MultiReadElement> _multiReadElements = new List<MultiReadElement>();
        private readonly ISession _session;

        /// <summary>
        /// Starts true and is overwritten by every multi-read reply. While it is false, Add routes
        /// basic parameters to the base class.
        /// </summary>
        private bool _supportsMultiRead = true;
        /// <summary>
        /// Holds in-flight multi-read requests so that UpdatesPending stays true until their
        /// replies arrive.
        /// </summary>
        private ICollection<Object> _pendingUpdates = new List<Object>();

        public UpdateGroup(ISession session, int priority)
            : this(session, priority, null)
        {
        }

        public UpdateGroup(ISession session, int priority, Action<IUpdateGroup> updated)
            : base(priority, updated)
        {
            _session = session;
        }

        public override List<IUpdateValue> Parameters
        {
            get
            {
                // Union drops duplicates, so a parameter held both by an element and by the base
                // registries is listed once.
                return _multiReadElements.Select(
                    element => element.Parameter).Union(
                    base.Parameters).ToList();
            }
        }

        public override void Add(IUpdateValue parameter, Object user)
        {
            if (_supportsMultiRead && (parameter is BasicParameter))
            {
                AddMulti((BasicParameter)parameter, user);
            }
            else
            {
                AddIndividual(parameter, user);
            }
        }

        private void AddMulti(BasicParameter parameter, Object user)
        {
            // Exists stops at the first element whose AddUser accepts the parameter. A new element
            // is created only when no element accepts it.
            bool successfullyAdded = _multiReadElements.Exists(element => element.AddUser(parameter, user));
            if (!successfullyAdded)
            {
                _multiReadElements.Add(new MultiReadElement(parameter, user));
            }
        }

        public override void Remove(IUpdateValue parameter, Object user)
        {
            bool foundParameter = false;
            foreach (MultiReadElement element in _multiReadElements.ToArray())
            {
                foundParameter = element.RemoveUser(parameter, user);
                if (foundParameter && !element.IsBeingUsed)
                {
                    // An element left without users is removed and disposed, and this ends the
                    // search.
                    _multiReadElements.Remove(element);
                    element.Dispose();
                    break;
                }
            }
            // When the last element checked did not report the parameter, it is removed from the
            // base class's registries instead.
            if (!foundParameter)
            {
                RemoveFromUpdateNotificationRegistries(parameter, user);
            }
        }

        public override void Clear()
        {
            // In-flight reads are aborted before the elements are disposed and the pending list is
            // cleared. After that the base class clears its own state.
            AbortMultipleValueReads();
            _multiReadElements.ForEach(element => element.Dispose());
            _multiReadElements.Clear();
            _pendingUpdates.Clear();
            base.Clear();
        }

        public override bool IsEmpty
        {
            get
            {
                return (_multiReadElements.Count == 0) && base.IsEmpty;
            }
        }

        public override void UpdateParameters()
        {
            UpdateGrouped();
            base.UpdateParameters();
        }

        protected override bool UpdatesPending
        {
            get
            {
                return (_pendingUpdates.Count > 0) || base.UpdatesPending;
            }
        }

        private void AbortMultipleValueReads()
        {
            // Aborting through the connection happens only while connected, but the requests leave
            // both collections either way.
            if (_session.IsConnected)
            {
                foreach (ReadMultipleValues request in _pendingMultipleValueReads)
                {
                    _session.Connection.AbortMessageExchange(request);
                }
            }
            foreach (ReadMultipleValues request in _pendingMultipleValueReads)
            {
                _pendingUpdates.Remove(request);
            }
            _pendingMultipleValueReads.Clear();
        }

        private void UpdateGrouped()
        {
            if (_multiReadElements.Count > 0)
            {
                Queue<MultiReadElement> queue = new Queue<MultiReadElement>(_multiReadElements);
                while (queue.Count > 0)
                {
                    // Create receives the shared queue, and the loop ends only once Create has
                    // taken the elements off it. One update can therefore send several requests.
                    ReadMultipleValues readMultipleValuesRequest = ReadMultipleValues.Create(queue, _session.Connection, ReadMultiReplyReceived);
                    SendRequest(readMultipleValuesRequest);
                }
            }
        }

        private void SendRequest(ReadMultipleValues readMultipleValuesRequest)
        {
            _pendingMultipleValueReads.Add(readMultipleValuesRequest);
            _pendingUpdates.Add(readMultipleValuesRequest);
            _session.Connection.Send(readMultipleValuesRequest, this.Priority);
        }

        private void ReadMultiReplyReceived(Request.Request request)
        {
            ReadMultipleValues multipleValues = (ReadMultipleValues) request;
            _pendingUpdates.Remove(multipleValues);
            _pendingMultipleValueReads.Remove(multipleValues);
            // The most recent reply decides whether multi-read stays enabled.
            _supportsMultiRead = multipleValues.IsSupported;
            if (_supportsMultiRead)
            {
                // The request signals its finished elements, then the group checks whether all its
                // updates are complete.
                multipleValues.SignalFinished();
                TrySignalUpdateComplete();
            }
            else
            {
                // Any remaining reads are aborted, and each element becomes an individual
                // registration wired to UpdateFinished before being updated that way.
                AddAndUpdateIndividually(ConvertMultiToIndividual());
            }
        }

        private IEnumerable<UpdateNotificationRegistry> ConvertMultiToIndividual()
        {
            AbortMultipleValueReads();
            List<UpdateNotificationRegistry> notificationRegs = _multiReadElements.Select(element => element.ToUpdateNotificationRegistry(UpdateFinished)).ToList();
            _multiReadElements.ForEach(element => element.Dispose());
            _multiReadElements.Clear();
            return notificationRegs;
        }
    }
}
