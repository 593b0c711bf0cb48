using System;
using Obtanix.DataAccess;

namespace Obtanix.ToolKit.Wizard
{
    /// <summary>
    /// A selectable device row around a session. deviceSelected runs on every selection change, and
    /// also when the selected session connects, reconnects or aborts.
    /// </summary>
    public class DeviceViewModel
    {
        private readonly Action _deviceSelected;
        private readonly Action _deviceSelectionCommitted;
        private readonly ISession _session;
        private bool _isSelected;

        public DeviceViewModel(ISession session, Action deviceSelected, Action deviceSelectionCommitted)
        {
            _session = session;
            _deviceSelectionCommitted = deviceSelectionCommitted;
            _deviceSelected = deviceSelected;
            // Dispose must remove these handlers, or the session keeps this view model alive.
            _session.Connected += SessionConnected;
            _session.Reconnecting += SessionStatus;
            _session.Aborted += SessionStatus;
        }

        public void Dispose()
        {
            Session.Aborted -= SessionStatus;
            Session.Connected -= SessionConnected;
            Session.Reconnecting -= SessionStatus;
        }

        public ISession Session
        {
            get { return _session; }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                // Runs for both true and false. Unlike the commit callback, this callback must not
                // be null.
                _deviceSelected();
            }
        }

        public bool CanDeviceSelectionCommitted()
        {
            // Committing is allowed only while the session is connected.
            return _session.IsConnected;
        }

        public void DeviceSelectionCommitted()
        {
            if (_deviceSelectionCommitted != null) _deviceSelectionCommitted();
        }

        /// <summary>
        /// Notifies the user interface that the session status has changed.
        /// Usually, the status refers to whether the device is in a non-connectable state.
        /// </summary>
        /// <param name="session"></param>
        /// <param name="isReconnecting"></param>
        private void SessionConnected(ISession session, bool isReconnecting)
        {
            SessionStatus(session);
        }

        /// <summary>
        /// Notifies the user interface that the session status has changed.
        /// Usually, the status refers to whether the device is in a non-connectable state.
        /// </summary>
        /// <param name="session"></param>
        private void SessionStatus(ISession session)
        {
            // Events from other sessions, and events while this row is not selected, are ignored.
            if (Session == session && IsSelected)
            {
                _deviceSelected();
            }
        }
    }
}
