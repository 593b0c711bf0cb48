// Update groups (one read round over a session's parameters) and polling groups (rounds repeated on a timer).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Obtanix.DataAccess
{
    public interface IUpdateGroup : IDisposable
    {
        int Priority { get; }
        List<IUpdateValue> Parameters { get; }
        bool IsEmpty { get; }
        void Add(IUpdateValue parameter, object user);
        void Remove(IUpdateValue parameter, object user);
        void Clear();
        void UpdateParameters();
    }

    public interface IParameterPollingGroup : IDisposable
    {
        bool Enabled { get; set; }
        int UpdateRate { get; set; }
        void Add(IUpdateValue parameter, object user);
        void Remove(IUpdateValue parameter, object user);
        void Clear();
        void UpdateParameters();
    }

    /// <summary>
    /// One parameter of an update group and the users that asked for it. The parameter's next value
    /// update is passed on to the group.
    /// </summary>
    public sealed class UpdateNotificationRegistry : IDisposable
    {
        private readonly List<object> _users;
        private readonly Action<UpdateNotificationRegistry> _valueUpdated;

        public UpdateNotificationRegistry(IUpdateValue parameter, IEnumerable<object> users, Action<UpdateNotificationRegistry> valueUpdated)
        {
            Parameter = parameter;
            _users = new List<object>(users);
            _valueUpdated = valueUpdated;
            Parameter.SubscribeValueUpdatedNoImmediateCallback(ParameterValueUpdated);
        }

        public IUpdateValue Parameter { get; private set; }
        public bool IsBeingUsed { get { return _users.Count > 0; } }

        public void AddUser(object user)
        {
            if (!_users.Contains(user)) _users.Add(user);
        }

        public bool RemoveUser(object user)
        {
            return _users.Remove(user);
        }

        public void Dispose()
        {
            Parameter.ValueUpdated -= ParameterValueUpdated;
        }

        private void ParameterValueUpdated(IUpdateValue parameter)
        {
            if (_valueUpdated != null) _valueUpdated(this);
        }
    }

    /// <summary>
    /// Reads its parameters one by one at its priority; reports the end of a round (every read
    /// answered) through the updated callback. Protocols with batched reads derive from it.
    /// </summary>
    public class UpdateGroup : IUpdateGroup
    {
        /// <summary>
        /// Priority of ordinary reads and writes; a lower number is served first.
        /// </summary>
        public const int DefaultPriority = 250;

        private readonly Action<IUpdateGroup> _updated;
        private readonly List<UpdateNotificationRegistry> _registries = new List<UpdateNotificationRegistry>();
        private readonly List<UpdateNotificationRegistry> _pending = new List<UpdateNotificationRegistry>();

        public UpdateGroup(int priority, Action<IUpdateGroup> updated)
        {
            Priority = priority;
            _updated = updated;
        }

        public int Priority { get; private set; }

        public virtual List<IUpdateValue> Parameters
        {
            get { return _registries.Select(r => r.Parameter).ToList(); }
        }

        public virtual bool IsEmpty { get { return _registries.Count == 0; } }

        public virtual void Add(IUpdateValue parameter, object user)
        {
            AddIndividual(parameter, user);
        }

        public virtual void Remove(IUpdateValue parameter, object user)
        {
            RemoveFromUpdateNotificationRegistries(parameter, user);
        }

        public virtual void Clear()
        {
            _registries.ForEach(r => r.Dispose());
            _registries.Clear();
            _pending.Clear();
        }

        public void Dispose()
        {
            Clear();
        }

        /// <summary>
        /// Starts one round: every parameter is asked for its value.
        /// </summary>
        public virtual void UpdateParameters()
        {
            foreach (UpdateNotificationRegistry registry in _registries.ToArray())
            {
                if (!_pending.Contains(registry)) _pending.Add(registry);
                registry.Parameter.UpdateValue(Priority);
            }
            TrySignalUpdateComplete();
        }

        protected virtual bool UpdatesPending { get { return _pending.Count > 0; } }

        protected void AddIndividual(IUpdateValue parameter, object user)
        {
            UpdateNotificationRegistry registry = _registries.FirstOrDefault(r => r.Parameter == parameter);
            if (registry != null)
                registry.AddUser(user);
            else
                _registries.Add(new UpdateNotificationRegistry(parameter, new[] { user }, UpdateFinished));
        }

        protected void RemoveFromUpdateNotificationRegistries(IUpdateValue parameter, object user)
        {
            foreach (UpdateNotificationRegistry registry in _registries.Where(r => r.Parameter == parameter).ToArray())
            {
                registry.RemoveUser(user);
                if (registry.IsBeingUsed) continue;
                registry.Dispose();
                _registries.Remove(registry);
                if (_pending.Remove(registry)) TrySignalUpdateComplete();
            }
        }

        /// <summary>
        /// Takes over registries made elsewhere (e.g. from a batched read the device refused) and reads them now.
        /// </summary>
        protected void AddAndUpdateIndividually(IEnumerable<UpdateNotificationRegistry> registries)
        {
            List<UpdateNotificationRegistry> added = registries.ToList();
            foreach (UpdateNotificationRegistry registry in added)
            {
                _registries.Add(registry);
                _pending.Add(registry);
            }
            foreach (UpdateNotificationRegistry registry in added)
            {
                registry.Parameter.UpdateValue(Priority);
            }
            TrySignalUpdateComplete();
        }

        protected void UpdateFinished(UpdateNotificationRegistry registry)
        {
            if (_pending.Remove(registry)) TrySignalUpdateComplete();
        }

        protected void TrySignalUpdateComplete()
        {
            if (!UpdatesPending && _updated != null) _updated(this);
        }
    }

    /// <summary>
    /// The polling group of a page with no device: it takes parameters and never reads them.
    /// </summary>
    public sealed class NullParameterPollingGroup : IParameterPollingGroup
    {
        public static readonly NullParameterPollingGroup Singleton = new NullParameterPollingGroup();

        private NullParameterPollingGroup() { }

        public bool Enabled { get { return false; } set { } }
        public int UpdateRate { get { return 0; } set { } }
        public void Add(IUpdateValue parameter, object user) { }
        public void Remove(IUpdateValue parameter, object user) { }
        public void Clear() { }
        public void UpdateParameters() { }
        public void Dispose() { }
    }

    /// <summary>
    /// A parameter that knows the session it reads from, so a polling group can pick the session's update group.
    /// </summary>
    internal interface ISessionBound
    {
        ISession Session { get; }
    }
}

namespace Obtanix.DataAccess.Updating
{
    /// <summary>
    /// Repeats update rounds every UpdateRate milliseconds for the parameters its users add. Each
    /// session gets an update group from the protocol factory; a group still waiting for replies
    /// skips a round instead of stacking reads.
    /// </summary>
    public class ParameterPollingGroup : IParameterPollingGroup
    {
        public const int DefaultUpdateRate = 250;

        private readonly IApplicationProtocolFactory _applicationProtocolFactory;
        private readonly int _priority;
        private readonly Dictionary<object, IUpdateGroup> _updateGroups = new Dictionary<object, IUpdateGroup>();
        private readonly object _noSessionKey = new object();
        /// <summary>
        /// Rounds a group may stay unanswered (e.g. its reads were not sent while the session was
        /// away) before it is asked again.
        /// </summary>
        public const int MaximumSkippedRounds = 5;

        private readonly Dictionary<IUpdateGroup, int> _updating = new Dictionary<IUpdateGroup, int>();
        private readonly System.Timers.Timer _timer;
        private bool _isDisposed;

        public ParameterPollingGroup(IApplicationProtocolFactory applicationProtocolFactory, ISynchronizeInvoke synchronizingObject)
            : this(applicationProtocolFactory, synchronizingObject, UpdateGroup.DefaultPriority, true)
        {
        }

        public ParameterPollingGroup(IApplicationProtocolFactory applicationProtocolFactory, ISynchronizeInvoke synchronizingObject, int priority, bool enabled)
        {
            _applicationProtocolFactory = applicationProtocolFactory;
            _priority = priority;
            _timer = new System.Timers.Timer(DefaultUpdateRate) { AutoReset = true, SynchronizingObject = synchronizingObject };
            _timer.Elapsed += (sender, args) => UpdateParameters();
            _timer.Enabled = enabled;
        }

        public bool Enabled
        {
            get { return _timer.Enabled; }
            set { if (!_isDisposed) _timer.Enabled = value; }
        }

        public int UpdateRate
        {
            get { return (int)_timer.Interval; }
            set { _timer.Interval = Math.Max(1, value); }
        }

        public void Add(IUpdateValue parameter, object user)
        {
            ISession session = SessionOf(parameter);
            IUpdateGroup group;
            if (!_updateGroups.TryGetValue((object)session ?? _noSessionKey, out group))
            {
                group = (session != null && _applicationProtocolFactory != null)
                    ? _applicationProtocolFactory.CreateUpdateGroup(session, _priority, UpdateGroupUpdated)
                    : new UpdateGroup(_priority, UpdateGroupUpdated);
                _updateGroups.Add((object)session ?? _noSessionKey, group);
            }
            group.Add(parameter, user);
        }

        public void Remove(IUpdateValue parameter, object user)
        {
            foreach (KeyValuePair<object, IUpdateGroup> entry in _updateGroups.ToArray())
            {
                entry.Value.Remove(parameter, user);
                if (entry.Value.IsEmpty)
                {
                    entry.Value.Clear();
                    _updateGroups.Remove(entry.Key);
                    _updating.Remove(entry.Value);
                }
            }
        }

        public void Clear()
        {
            foreach (IUpdateGroup group in _updateGroups.Values) group.Clear();
            _updateGroups.Clear();
            _updating.Clear();
        }

        /// <summary>
        /// One polling round; the timer calls it every UpdateRate milliseconds while Enabled.
        /// </summary>
        public void UpdateParameters()
        {
            if (_isDisposed) return;
            foreach (IUpdateGroup group in _updateGroups.Values.ToArray())
            {
                int skipped;
                if (_updating.TryGetValue(group, out skipped) && skipped < MaximumSkippedRounds)
                {
                    _updating[group] = skipped + 1;
                    continue;
                }
                _updating[group] = 0;
                group.UpdateParameters();
            }
        }

        public void Dispose()
        {
            if (_isDisposed) return;
            _isDisposed = true;
            _timer.Enabled = false;
            _timer.Dispose();
            Clear();
        }

        private void UpdateGroupUpdated(IUpdateGroup group)
        {
            _updating.Remove(group);
        }

        public static ISession SessionOf(IUpdateValue parameter)
        {
            var bound = parameter as ISessionBound;
            return bound == null ? null : bound.Session;
        }
    }

}
