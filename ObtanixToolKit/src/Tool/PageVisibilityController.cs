using System;
using System.Collections.Generic;
using Obtanix.DataAccess;


namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Drives page visibility from one device setting. Each page gets a visibility for each of the
    /// setting's values, and every page is shown when the setting can't be used.
    /// </summary>
    public class PageVisibilityController : IPageVisibilityController, IParameterDocumentUser, IParameterDocumentUserRegistryUser
    {
        private readonly PagesVisibilityConfiguration _pagesVisibilityConfiguration;

        /// <summary>
        /// Receives (page guid, isVisible). It stays null until a handler is assigned, so every
        /// signal checks for null first.
        /// </summary>
        private Action<Guid, bool> _pageVisibilityChanged;

        private ParameterDocumentUserRegistry _registry;
        private IBasicParameter _parameter;
        private ISession _session;
        private IParameterPollingGroup _pollingGroup;

        public PageVisibilityController(PagesVisibilityConfiguration pagesVisibilityConfiguration)
        {
            _pagesVisibilityConfiguration = pagesVisibilityConfiguration;
        }

        #region IDisposable Members

        public void Dispose()
        {
            if (_registry != null)
            {
                Unregister(_registry);
            }

            ClearCommunicationsListeners();

            _pageVisibilityChanged = null;
        }

        #endregion


        #region IPageVisibilityController Members

        public Action<Guid, bool> PageVisibilityChanged
        {
            get { return _pageVisibilityChanged; }
            set
            {
                _pageVisibilityChanged = value;

                // A new handler gets the unvalued visibilities at once, so pages start in a known
                // state before any value is read. This loop calls the handler directly, so
                // assigning null throws unless the configuration returns no entries.
                foreach (KeyValuePair<Guid, bool> pageVisibility in _pagesVisibilityConfiguration.GetUnvaluedPageVisibilities())
                {
                    _pageVisibilityChanged(pageVisibility.Key, pageVisibility.Value);
                }
            }
        }

        #endregion


        #region IParameterDocumentUser Members

        public DeviceName DeviceName
        {
            get { return _pagesVisibilityConfiguration.ToolParameterName.DeviceName; }
            // The device comes from the configured parameter name and can't be set here.
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// A missing parameter, or a map that can't be made compatible with the parameter's
        /// descriptor, leaves _parameter null. After that, SecurityLevelChanged and
        /// ClearCommunicationsListeners do nothing.
        /// </summary>
        public void ParametersAvailable(IParameterDocument parameterDocument, IParameterPollingGroup pollingGroup)
        {
            _parameter = parameterDocument.Parameter(_pagesVisibilityConfiguration.ToolParameterName.ParameterName);

            // if the parameter is not present
            if (_parameter == null)
            {
                MakeAllPagesVisible();
            }
            // this checks if the parameter is the correct type and it updates/moves the working maps
            // if necessary. Whether or not the map was moved, the configuration with it's valid working maps will
            // be used to set the pages
            else if (_pagesVisibilityConfiguration.MakeWorkingMapsCompatible(_parameter.Descriptor))
            {
                // Map was moved or is the correct type so use it
                SecurityLevelChanged(pollingGroup);
            }
            // The map was invalid and could not be moved, proceed like a missing parameter
            else
            {
                _parameter = null;
                MakeAllPagesVisible();
            }

            _session = parameterDocument.Session;
            if (_session != null)
            {
                // The session is stored and hooked however the parameter turned out, so its
                // disposal always resets the working maps.
                _session.Disposed += SessionDisposed;
            }
        }

        public void ParametersUnavailable(IParameterPollingGroup pollingGroup)
        {
            ClearCommunicationsListeners();
        }

        /// <summary>
        /// Also runs on first availability. A read-restricted parameter falls back to the unvalued
        /// visibilities. A readable one either joins the polling group for continuous updates or is
        /// read once.
        /// </summary>
        public void SecurityLevelChanged(IParameterPollingGroup pollingGroup)
        {
            if (_parameter == null)
            {
                return;
            }

            if (!_parameter.IsReadRestricted)
            {
                // Any earlier handler is removed first, so repeated security changes leave only one.
                // A group takes a user once, so only an entry in a different earlier group is removed.
                _parameter.ValueUpdated -= ValueUpdated;
                _parameter.ValueUpdated += ValueUpdated;
                if (_pagesVisibilityConfiguration.UpdateContinuously)
                {
                    if (_pollingGroup != null && _pollingGroup != pollingGroup)
                    {
                        _pollingGroup.Remove(_parameter, this);
                    }
                    pollingGroup.Add(_parameter, this);
                    // The group is remembered only in continuous mode, because it is needed only
                    // to remove the parameter later.
                    _pollingGroup = pollingGroup;
                }
                else
                {
                    _parameter.UpdateValue();
                }
            }
            else
            {
                GoToVisCtrlInactiveState();
            }
        }

        #endregion


        #region IParameterDocumentUserRegistryUser Members

        public void Register(ParameterDocumentUserRegistry registry,
                             ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider)
        {
            _registry = registry;
            _registry.RegisterParameterDocumentUser(this, pollingGroupProvider);
        }

        public void Unregister(ParameterDocumentUserRegistry registry)
        {
            // Uses the registry stored by Register and ignores the argument, so Register must have
            // run first.
            _registry.UnregisterParameterDocumentUser(this);
        }

        #endregion


        #region Event listeners and private methods

        /// <summary>
        /// The map is looked up by the text form of the value, and the map keys are built from the
        /// same text forms.
        /// </summary>
        private void ValueUpdated(IUpdateValue parameter)
        {
            // If the parameter used by this controller changed the value, update all of the
            // pages' visibility using this map with the new value
            foreach (KeyValuePair<Guid, bool> pageVisibility in _pagesVisibilityConfiguration.GetValuedPageVisibilities(_parameter.TextValue.ToString()))
            {
                SignalPageVisibilityChanged(pageVisibility.Key, pageVisibility.Value);
            }
        }

        private void SignalPageVisibilityChanged(Guid guid, bool isVisible)
        {
            if (_pageVisibilityChanged != null)
            {
                _pageVisibilityChanged(guid, isVisible);
            }
        }

        private void GoToVisCtrlInactiveState()
        {
            foreach (KeyValuePair<Guid, bool> pageVisibility in _pagesVisibilityConfiguration.GetUnvaluedPageVisibilities())
            {
                SignalPageVisibilityChanged(pageVisibility.Key, pageVisibility.Value);
            }
        }

        /// <summary>
        /// The maps are reset before visibilities are signalled, so pages reflect the original maps
        /// and not the migrated working maps.
        /// </summary>
        private void SessionDisposed(ISession session)
        {
            //Devices are disabled permanently for the current session, we need to reset the working maps to the original maps
            //to be ready for reusing the session (reusing the device in the session).
            _pagesVisibilityConfiguration.ResetWorkingMaps();

            // We always call this to reset pages visibilities
            GoToVisCtrlInactiveState();

            if (_session != null)
            {
                _session.Disposed -= SessionDisposed;
                _session = null;
            }
        }

        private void ClearCommunicationsListeners()
        {
            // The parameter is removed from the group before it is cleared, because removal needs
            // the parameter reference.
            if (_pollingGroup != null && _parameter != null)
            {
                _pollingGroup.Remove(_parameter, this);
                _pollingGroup = null;
            }
            if (_parameter != null)
            {
                _parameter.ValueUpdated -= ValueUpdated;
                _parameter = null;
            }
        }

        private void MakeAllPagesVisible()
        {
            // Used when the parameter is absent or unusable: every known page is shown.
            foreach (Guid guid in _pagesVisibilityConfiguration.Guids)
            {
                SignalPageVisibilityChanged(guid, true);
            }
        }
        #endregion
    }
}
