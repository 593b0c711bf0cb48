using System;
using System.Collections.Generic;
using Obtanix.Servlink.Serial;

namespace Obtanix.Servlink.Serial
{
    /// <summary>
    /// This class simulates a way to manage a static dictionary of sessions.
    /// A user will reconnect with static dictionary of Session, even if the Session has no user.
    /// The dictionary keeps all sessions known.
    /// Once all users of a session are disposed, the session dies itself and is removed from the dictionary.
    /// </summary>
    internal class SharedSessions
    {
        /// <summary>
        /// Keyed by port or line name. The first delegate in each list belongs to the current
        /// owner, and the rest are joined users in arrival order.
        /// </summary>
        private readonly Dictionary<String, KeyValuePair<Session, List<Action>>> _sessionUsersDictionary = new Dictionary<String, KeyValuePair<Session, List<Action>>>();

        // KeyValuePair.Key = reference to session
        // KeyValuePair.Value = list of event delegates -> invoke delegates when ownership is acquired...

        public Session AddSessionUser(String portName, Int32[] baudRates, out Boolean isOwner, Action ownershipAcquired)
        {
            Session session = AddUserExistingSession(portName, ownershipAcquired);
            // A null result means the name was not in use, so this caller creates the session and
            // owns it.
            isOwner = (session == null);

            if (isOwner)
            {
                session = new Session(portName, baudRates);
                // The new list holds only the owner's delegate, so index 0 is always the owner.
                _sessionUsersDictionary[portName] = new KeyValuePair<Session, List<Action>>(session, new List<Action> { ownershipAcquired });
            }

            return session;
        }

        public Session AddSessionUser(String lineName, String telephoneNumber, out Boolean isOwner, Action ownershipAcquired)
        {
            Session session = AddUserExistingSession(lineName, ownershipAcquired);
            isOwner = (session == null);

            if (isOwner)
            {
                session = new Session(lineName, telephoneNumber);
                // Line sessions share the name space with port sessions. A line name that equals a
                // port name joins that session.
                _sessionUsersDictionary[lineName] = new KeyValuePair<Session, List<Action>>(session, new List<Action> { ownershipAcquired });
            }

            return session;
        }

        private Session AddUserExistingSession(String portName, Action ownershipAcquired)
        {
            if (!_sessionUsersDictionary.ContainsKey(portName))
                return null;

            // Increments the user count of the potentially existing session...
            Session session = _sessionUsersDictionary[portName].Key;
            // The user is appended to the end of the list, so ownership passes to users in the
            // order they joined.
            _sessionUsersDictionary[portName].Value.Add(ownershipAcquired);

            return session;
        }

        public void RemoveSessionUser(Session session, Action ownershipAcquired)
        {
            // The user could have been removed while still connected.
            if (!_sessionUsersDictionary.ContainsKey(session.PortName))
            {
                // A session that is not in the table is disposed directly.
                session.Dispose();
                return;
            }

            List<Action> users = _sessionUsersDictionary[session.PortName].Value;

            // Delegates compare by target and method, so each SharedSerial instance's
            // OwnershipAcquired matches only itself.
            if (users[0] != ownershipAcquired)
            {
                // Remove session user and continue...
                users.Remove(ownershipAcquired);
            }
            else
            {
                // Remove session owner and drop to next user...
                users.RemoveAt(0);

                // Must be the last owner is disconnecting, destroy the Session
                if (users.Count < 1)
                {
                    // The last user has left, so the session is removed and disposed. A later open
                    // of this name creates a fresh session.
                    _sessionUsersDictionary.Remove(session.PortName);
                    session.Dispose();
                }
                else
                {
                    // Called synchronously on the departing client's thread. It only sets a flag
                    // and queues the callback to the new owner.
                    users[0](); // The next user becomes the Session owner...
                }
            }
        }
    }
}
