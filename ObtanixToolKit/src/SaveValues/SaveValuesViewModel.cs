/*
 * Coordinates Save Values for the application: it tracks whether any connected device can save,
 * starts a save on request, and offers to save unsaved values before continuing. The constructor
 * subscribes to network and binding-cache events, and each created session gets Connected,
 * Reconnecting and Disposed handlers. Every one of these events recomputes CanSaveValues from
 * GetParameterDocuments and raises SaveValuesMenuControlsDisplayStatus. A save request picks one
 * eligible document, through a selection dialog when there are several, and passes it to the
 * static SaveValues. That method shows the status dialog and cancels the save if the dialog is
 * cancelled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using Obtanix.ToolKit.WpfUtility;
using Obtanix.DataAccess;

namespace Obtanix.ToolKit.SaveValues
{
    /// <summary>
    /// Help the application with saving values to the device
    /// </summary>
    internal class SaveValuesViewModel : IDisposable, INotifyPropertyChanged
    {
        #region Private Fields

        readonly INetwork _network;
        readonly BindingCache _bindingCache;
        readonly Window _owner;
        readonly IUserInteraction _userInteraction;
        readonly ISynchronizeInvoke _synchronizer;

        /// <summary>
        /// Starts false and changes only when a tracked event fires or a caller sets CanSaveValues.
        /// </summary>
        bool _canSaveValues;

        #endregion

        #region Constructor

        public SaveValuesViewModel(
            INetwork network, BindingCache bindingCache, Window owner, IUserInteraction userInteraction, ISynchronizeInvoke synchronizer)
        {
            _network = network;
            _bindingCache = bindingCache;
            _owner = owner;
            _userInteraction = userInteraction;
            _synchronizer = synchronizer;

            _network.SessionCreated += SessionCreated;
            _bindingCache.BindingsChanged += BindingsChanged;
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            // Per-session handlers are not removed here; each session's handlers are removed when
            // that session raises Disposed.
            _network.SessionCreated -= SessionCreated;
            _bindingCache.BindingsChanged -= BindingsChanged;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// A method to command a new save values operation.
        /// </summary>
        /// 
        public void SaveValues()
        {
            IParameterDocument[] parameterDocuments = GetParameterDocuments();
            // With no eligible document the user gets an explanation and no save starts.
            if (parameterDocuments == null || parameterDocuments.Length == 0)
            {
                _userInteraction.InformUser("Unable to execute the Save Values request.", "There are no valid device connections to save values to.\nPlease refer to the communications dialog for additonal information.");
                return;
            }

            var parameterDocument = SelectParameterDocument(parameterDocuments);
            // Null means the user dismissed the selection dialog, so nothing is saved.
            if (parameterDocument != null)
            {
                SaveValues(parameterDocument, _synchronizer, _owner);
            }
        }

        

        #endregion

        #region Helper Methods

        private IParameterDocument[] GetParameterDocuments()
        {
            List<IParameterDocument> parameterDocuments = new List<IParameterDocument>();
            foreach (var session in _network.Sessions)
            {
                // A document counts only if its session is connected, the binding cache has a
                // non-empty designed device name for it, the device has a parameter document, and
                // that document supports Save Values.
                if (session.IsConnected && _bindingCache.GetDesignedDeviceName(session) != string.Empty)
                {
                    var device = _network.GetDevice(session);
                    IParameterDocument document = device.ParameterDocument;
                    if (document != null && document.SupportsSaveValues)
                    {
                        parameterDocuments.Add(document);
                    }
                }
            }
            // Never null; an empty array means no device qualifies.
            return parameterDocuments.ToArray();
        }

        private IParameterDocument SelectParameterDocument(IParameterDocument[] parameterDocuments)
        {
            // Assumes at least one document, which the caller ensures; a single document is used
            // without asking.
            if (parameterDocuments.Length == 1)
            {
                return parameterDocuments[0];
            }
            else
            {
                SaveValuesDeviceSelectionViewModel selector =
                    new SaveValuesDeviceSelectionViewModel(
                        new SaveValuesDeviceSelectionView(), _owner, parameterDocuments);
                if (selector.ShowDialog().Approved)
                {
                    // Only an approved dialog yields a document; any other close returns null.
                    return selector.SelectedDevice.ParameterDocument;
                }
                return null;
            }
        }

        #endregion

        #region Private Event Handlers

        private void BindingsChanged()
        {
            SetCanSaveValues();
        }

        private void SessionCreated(ISession session)
        {
            // These handlers stay attached until SessionDisposed removes them.
            session.Connected += SessionConnected;
            session.Reconnecting += SessionReconnecting;
            session.Disposed += SessionDisposed;
        }

        void SessionDisposed(ISession session)
        {
            session.Connected -= SessionConnected;
            session.Reconnecting -= SessionReconnecting;
            session.Disposed -= SessionDisposed;

            // Eligibility is recomputed on dispose, just as it is on connect and reconnect.
            SetCanSaveValues();
        }

        void SessionReconnecting(ISession session)
        {
            SetCanSaveValues();
        }

        void SessionConnected(ISession session, bool isReconnecting)
        {
            SetCanSaveValues();
        }

        void SetCanSaveValues()
        {
            
            // Rebuilt from every session on each event rather than adjusted per session, so the
            // result always comes from a full scan.
            CanSaveValues = (GetParameterDocuments().Length != 0);
                
            // Listeners get the same value just set on CanSaveValues, after PropertyChanged has
            // been raised.
            if (SaveValuesMenuControlsDisplayStatus != null)
                SaveValuesMenuControlsDisplayStatus(CanSaveValues);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// gets or sets a flag to indicate if the application can save values, because it is
        /// connected to a device that supports it.
        /// </summary>
        public bool CanSaveValues
        {
            get { return _canSaveValues; }
            set
            {
                _canSaveValues = value;
                
                // Raised on every set, even when the value is unchanged.
                System.ComponentModel.PropertyChangedEventHandler propertyChanged = PropertyChanged;
                if (propertyChanged != null)
                {
                    propertyChanged(this, new PropertyChangedEventArgs("CanSaveValues"));
                }
            }
        }

        public event Action<bool> SaveValuesMenuControlsDisplayStatus;

        #region Prompt To Save Tool Values

        /// <summary>
        /// Returns whether the caller may proceed: false only when the user picks Cancel. It
        /// returns true when nothing is unsaved, on No, and after Yes has run the saves.
        /// </summary>
        public bool PromptToSaveValuesAndContinue()
        {
            // These come from the network rather than from GetParameterDocuments, so they skip
            // that eligibility filter and no selection dialog is shown.
            IParameterDocument[] parameterDocuments = _network.GetParameterDocumentsWithUnsavedChanges();
            if (parameterDocuments.Length == 0)
            {
                return true;
            }
            else
            {
                UserSelection response = _userInteraction.AskUserYesNoCancel(
                    null,
                    "You have changed values in the device that may not have been permanently saved."
                    + "\n\nWould you like to save now?");

                if (response == UserSelection.Cancel)
                {
                    return false;
                }
                else if (response == UserSelection.No)
                {
                    return true;
                }
                else
                {
                    // Each document gets its own status dialog in turn; the next starts only after
                    // ShowDialog returns for the previous one, and a cancelled save still lets the
                    // caller continue.
                    foreach (var parameterDocument in parameterDocuments)
                    {
                        SaveValuesViewModel.SaveValues(parameterDocument, _synchronizer, _owner);
                    }
                    
                    return true;
                }
            }
        }

        #endregion

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region SaveToDevice

        /// <summary>
        /// A mechanism by which other parts of the tool can invoke a save values
        /// operation. It proceeds without presenting the results to the user
        /// leaving cancellation as the only remaining choice.
        /// </summary>
        /// <param name="parameterDocument">The device that will complete the save values operation.</param>
        /// <param name="synchronizer">The synchronizing object to the device that will execute the commands.</param>
        /// <param name="owner">WPF window owning this.</param>
        public static void SaveValues(IParameterDocument parameterDocument, ISynchronizeInvoke synchronizer, Window owner)
        {
            // Constructing the status view model starts the save immediately, before the dialog is
            // shown.
            SaveValuesStatusViewModel saveToDeviceModel = new SaveValuesStatusViewModel(
                                                                new SaveValuesStatusView(), owner,
                                                                parameterDocument, synchronizer);
            
            // Cancelling the dialog asks the document to stop the save; any other close leaves the
            // save to finish on its own.
            if (saveToDeviceModel.ShowDialog().Canceled)
            {
                // Do not wait for results
                parameterDocument.CancelSave();
            }
        }

        #endregion

    }
}
