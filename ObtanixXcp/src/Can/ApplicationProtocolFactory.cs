/*
 * Creates XCP-over-CAN sessions and supplies the protocol-specific helpers those sessions use.
 * BuildSessions walks the device identifiers stored in the protocol properties and skips any whose
 * command-id string already has a session. For each remaining identifier, it hands a new Session
 * wrapping a TransportChannelBuilder to the sessionCreated callback. A failure while building is
 * posted through the synchronizing object to ConnectRequestFailed. That method forwards it to
 * connectFailed unless the factory has been disposed or AbortBuildingSessions has cleared the
 * callback. The remaining members check compatibility and create security objects, update groups
 * and save operations for a session.
 */
using System;
using System.ComponentModel;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Security;
using Obtanix.Sid;
using Obtanix.Utility.Collections;
using Obtanix.Can;

namespace Obtanix.Xcp.Can
{
    public class ApplicationProtocolFactory : ICanApplicationProtocolFactory
    {
        private ICanChannel _canChannel;

        private enum BuildSessionsStatus
        {
            Initialized,
            WaitingForIdentities,
            WaitingForConfirmation,
            Finished
        }
        private readonly TimeSpan _getSlaveIdWaitTime = TimeSpan.FromSeconds(2);

        private readonly ISynchronizeInvoke _synchronizingObject;
        /// <summary>
        /// Set by BuildSessions and cleared by AbortBuildingSessions; ConnectRequestFailed reports
        /// errors only while it is non-null.
        /// </summary>
        private Action<Exception> _connectFailed;

        private ParameterBuilder _parameterBuilder = new ParameterBuilder();

        private bool _isDisposed = false;

        private XcpProtocolProperties _protocolProperties;

        public ApplicationProtocolFactory(ISynchronizeInvoke synchronizingObject)
        {
            _synchronizingObject = synchronizingObject;
        }

        public void Dispose()
        {
            // Set before aborting, so a ConnectRequestFailed call already queued on the
            // synchronizing object returns without invoking the caller's callback.
            _isDisposed = true;

            AbortBuildingSessions();
        }

        public void BuildSessions(ICanChannel channel, IProtocolProperties protocolProperties, bool interfaceDescriptionRequired, Action<Exception> connectFailed,
            Action<ISession> sessionCreated, ContainsSessionDelegate containsSession)
        {
            _canChannel = channel;
            // This is a direct cast, so properties of another type throw InvalidCastException
            // here; IsCompatible tests for the same type.
            _protocolProperties = (XcpProtocolProperties)protocolProperties;
            _connectFailed = connectFailed;

            foreach (XcpProtocolProperties.DeviceIdentifier identifier in _protocolProperties.LastConnectedDeviceIdentifiers)
            {
                // The session key is the identifier's CommandId as text, so two identifiers with
                // the same CommandId count as one session and the second is skipped.
                if (!containsSession(GetIdentiferAsString(identifier)))
                {
                    try
                    {
                        TransportChannelBuilder transportChannelBuilder = new TransportChannelBuilder(
                        channel, identifier, _synchronizingObject);

                        sessionCreated(new Session(transportChannelBuilder, _synchronizingObject, interfaceDescriptionRequired));
                    }
                    catch(Exception e)
                    {
                        // The error is not rethrown but posted, so the callback runs on the
                        // synchronizing object's thread and the loop goes on to the remaining
                        // identifiers.
                        _synchronizingObject.BeginInvoke(new Action<Exception>(ConnectRequestFailed), new object[] { e });
                    }
                }
            }
        }

        /// <summary>
        /// Produces the same text as the Identifer properties of TransportChannel and
        /// TransportChannelBuilder, which format the same CommandId.
        /// </summary>
        public static string GetIdentiferAsString(XcpProtocolProperties.DeviceIdentifier identifier)
        {
            return identifier.CommandId.ToString();
        }

        /// <summary>
        /// Clears only the channel reference and the failure callback; sessions already handed out
        /// keep their own builders.
        /// </summary>
        public void AbortBuildingSessions()
        {
            _canChannel = null;
            _connectFailed = null;
        }

        public IParameterBuilder ParameterBuilder
        {
            get { return _parameterBuilder; }
        }

        public bool IsCompatible(IProtocolProperties protocolProperties)
        {
            return (protocolProperties is XcpProtocolProperties);
        }

        public ISecurity CreateSecurity(ISession session)
        {
            // A security object is made only when the SID document supports XCP security and the
            // session has none yet; every other case returns null.
            if(session.SidDocument.SupportsXcpSecurity &&
                session.Security == null)
            {
                // Without security levels, an exception is thrown instead of creating
                // PasswordSecurity; the session must also be the concrete Session type, or the
                // cast throws.
                if(session.SidDocument.SecurityDescriptor.SecurityLevels == null)
                {
                    throw new Exception("The SID file is missing expected security information. Please verify that the SID and security dll files are correct.");
                }
                return new PasswordSecurity((Session)session);
            }

            return null;
        }

        public void ConfigureMessageFilter(ICanChannel canChannel)
        {
            //Do nothing.
        }

        public IDisposable CreateSaveValuesOperation(IParameterDocument paramDocument, uint[] groupIds,
            Action saveFinishedDelegate, SaveFailedDelegate saveFailedDelegate, ISession session, ISynchronizeInvoke synchronizeObject)
        {
            // Delegates wholly to NullSaveValuesOperation with the same arguments.
            return NullSaveValuesOperation.CreateSaveValuesOperation(paramDocument, groupIds, saveFinishedDelegate,
                saveFailedDelegate, session, synchronizeObject);
        }

        public IUpdateGroup CreateUpdateGroup(ISession session, int priority, Action<IUpdateGroup> updated)
        {
            // The session argument is not used; the group depends only on the priority and
            // callback.
            return new UpdateGroup(priority, updated);
        }

        private bool IsConnected
        {
            get
            {
                return _canChannel != null;
            }
        }

        private void ConnectRequestFailed(Exception e)
        {
            if(_isDisposed) 
            {
                return;
            }

            if (_connectFailed != null)
            {
                _connectFailed(e);
            }
        }

        public override string ToString()
        {
            // Until BuildSessions has stored properties, the default type name is returned.
            if(_protocolProperties == null)
            { 
                return base.ToString();
            }

            return _protocolProperties.ToString();
        }
    }
}
