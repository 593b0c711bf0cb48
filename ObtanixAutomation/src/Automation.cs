/*
 * Three wrapper classes run device operations without blocking the caller: loading an application
 * (firmware) file, saving settings to a file, and loading settings from a file. Each constructor
 * starts its operation at once. Each wraps a procedure object whose events are answered with fixed
 * choices, such as skipping settings preserve, acknowledging a product id mismatch or accepting a
 * preload message. Failures are stored in an Exception property before the completion callback
 * fires, so a caller checks Exception after completion to tell success from failure. Each class
 * disposes its procedure when it finishes or aborts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Obtanix.Application;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Security;
using Obtanix.Parameters;
using Obtanix.Servlink;
using Obtanix.Settings;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Wizard;
using Obtanix.Utility;
using Obtanix.Utility.Can;
using Obtanix.Utility.Progress;
using SettingsFile = Obtanix.Settings.SettingsFile;
using Sid = Obtanix.Sid;
using Task = System.Threading.Tasks.Task;
using ISession = Obtanix.DataAccess.ISession;


namespace Obtanix.Automation
{
    /// <summary>
    /// This class encapsulates the ability to load an application file asynchronously (not blocking the calling thread),
    /// potentially across multiple user interface threads.
    /// </summary>
    internal class LoadApplicationAsync : IDisposable
    {
        // Data members
        private readonly ISynchronizeInvoke _dispatcher;
        private readonly string _filePath;
        /// <summary>
        /// Used only when a Servlink device asks for a login; it is set only by the first public
        /// constructor, and if it is null such a request aborts the load.
        /// </summary>
        private readonly ISecurityPasswordProvider _securityPasswordProvider;
        /// <summary>
        /// Used only when an XCP device asks for a login; if it is null such a request aborts the
        /// load.
        /// </summary>
        private readonly string _securityDllPath;
        /// <summary>
        /// Handed to the XCP login factory only when that factory reports RequiresPassword; it may
        /// be null.
        /// </summary>
        private readonly string _password;
        private readonly INetwork _network;
        private readonly ISession _session;
        /// <summary>
        /// Both callbacks are optional; a null callback simply suppresses that notification.
        /// </summary>
        private readonly Action<Progress> _progressUpdated;
        private readonly Action _finished;
        /// <summary>
        /// A single progress record that every handler updates before passing it to
        /// _progressUpdated through the dispatcher.
        /// </summary>
        private Progress _currentProgress;
        /// <summary>
        /// Created in StartLoad and set to null in Dispose; a null value also makes
        /// SessionSidRequested ignore late SID requests.
        /// </summary>
        private FirmwareUpdateProcedure _firmwareUpdateProcedure;

        /// <summary>
        /// The chained private constructor validates the file and subscribes to the session before
        /// StartLoad runs here, so the load is already under way when the constructor returns.
        /// </summary>
        internal LoadApplicationAsync(INetwork network, ISession session, string filePath, ISecurityPasswordProvider securityPasswordProvider, ISynchronizeInvoke dispatcher,
            Action<Progress> progressUpdated, Action finished) : this(network, session, filePath, dispatcher, progressUpdated, finished)
        {
            _securityPasswordProvider = securityPasswordProvider;
            StartLoad();
        }

        /// <summary>
        /// Variant for XCP devices, whose login uses the security dll path; no password is stored.
        /// </summary>
        internal LoadApplicationAsync(INetwork network, ISession session, string filePath, string securityDllPath, ISynchronizeInvoke dispatcher,
            Action<Progress> progressUpdated, Action finished) : this(network, session, filePath, dispatcher, progressUpdated, finished)
        {
            _securityDllPath = securityDllPath;
            StartLoad();
        }

        /// <summary>
        /// Variant for XCP devices whose login also needs a password.
        /// </summary>
        internal LoadApplicationAsync(INetwork network, ISession session, string filePath, string securityDllPath, string password, ISynchronizeInvoke dispatcher,
            Action<Progress> progressUpdated, Action finished)
            : this(network, session, filePath, dispatcher, progressUpdated, finished)
        {
            _securityDllPath = securityDllPath;
            _password = password;
            StartLoad();
        }

        /// <summary>
        /// Shared setup for the public constructors; a missing file throws ArgumentException before
        /// any field is set or event subscribed.
        /// </summary>
        private LoadApplicationAsync(INetwork network, ISession session, string filePath, ISynchronizeInvoke dispatcher,
            Action<Progress> progressUpdated, Action finished)
        {
            if (!File.Exists(filePath))
            {
                throw new ArgumentException("Invalid file path");
            }

            _network = network;
            _session = session;
            _filePath = filePath;
            _dispatcher = dispatcher;
            _progressUpdated = progressUpdated;
            _finished = finished;

            // SID requests can come from the session as well as from the procedure; both are
            // routed to SessionSidRequested.
            _session.SidRequested += SessionSidRequested;
            _session.Aborted += SessionDisconnected;
        }

        /// <summary>
        /// dispose firmwareUpdateProcedure
        /// </summary>
        public void Dispose()
        {
            // The null check and reset make repeated Dispose calls harmless, which matters because
            // both LoadFinished and Abort call it.
            if (_firmwareUpdateProcedure != null)
            {
                _firmwareUpdateProcedure.Dispose();
                _firmwareUpdateProcedure = null;
            }
        }

        /// <summary>
        /// Set only by Abort and stays null after a successful load.
        /// </summary>
        public Exception Exception { get; set; }

        private void ConnectFailed(Exception exception)
        {
            Abort(exception);
        }

        /// <summary>
        /// The procedure gets the completion callbacks and the dispatcher, all handlers are
        /// attached, and Start is called last so that no event is raised before its handler exists.
        /// </summary>
        private void StartLoad()
        {
            _currentProgress.Message = "Initializing...";
            SignalProgress();
            _firmwareUpdateProcedure = new FirmwareUpdateProcedure(LoadFinished, LoadFailed, LoadCancelled, IsResettingAfterSettingLoad, _dispatcher);
            _firmwareUpdateProcedure.FirmwareFileInvalid += InvalidApplicationFile;
            _firmwareUpdateProcedure.RequestForSettingsPreserve += PromptForPreserve;
            _firmwareUpdateProcedure.RequestForNetworkAndSession += GetNetworkAndSession;
            _firmwareUpdateProcedure.UpdateCompatibilityMismatch += ProductIdMismatch;
            _firmwareUpdateProcedure.RequestForProgrammingLogin += RequestForProgrammingLogin;
            _firmwareUpdateProcedure.RequestForSidDocument += SessionSidRequested;
            _firmwareUpdateProcedure.GettingProductInformation += GettingProductInformation;
            _firmwareUpdateProcedure.FirmwareLoadingStarted += FirmwareLoadingStarted;
            _firmwareUpdateProcedure.FirmwareLoadingStateChange += FirmwareLoadingStateChange;
            _firmwareUpdateProcedure.FirmwareWrite += FirmwareWrite;
            _firmwareUpdateProcedure.Start(_filePath);
        }

        /// <summary>
        /// Success path: final progress message, then the finished callback, then disposal of the
        /// procedure.
        /// </summary>
        private void LoadFinished()
        {
            Trace("Finished loading application");
            _currentProgress.Message = "Application loaded successfully.";
            SignalProgress();
            SignalFinished();
            Dispose();
        }

        private void LoadFailed(string failureDescription)
        {
            Abort(new Exception("Failed to load application: " + failureDescription));
        }

        private void LoadCancelled()
        {
            Abort(new Exception("Failed to load application: Load was cancelled"));
        }

        /// <summary>
        /// Always answers false to the procedure's query.
        /// </summary>
        private bool IsResettingAfterSettingLoad()
        {
            return false;
        }

        // Respond to the firmware file being invalid
        private void InvalidApplicationFile()
        {
            Abort(new Exception("Invalid application file"));
        }

        // Respond to the firmware file requesting whether to preserve settings
        private void PromptForPreserve()
        {
            Trace("PromptForPreserve");

            _firmwareUpdateProcedure.ContinueLoadWithoutSettingsPreserve();
        }

        // Respond to the firmware file requesting network and session objects
        private void GetNetworkAndSession()
        {
            // Hands over the network and session given to the constructor.
            Trace("GetNetworkAndSession");

            _firmwareUpdateProcedure.ContinueLoadWithNetworkAndSession(_network, _session);
        }

        // Respond to a device being found with a mismatch product Id
        private void ProductIdMismatch()
        {
            Trace("ProductIdMismatch");

            _firmwareUpdateProcedure.ContinueLoadAfterProductIdAcknowledge();
        }

        // Respond to a XCP or Servlink device requesting security login credentials
        private void RequestForProgrammingLogin(IProgrammingSecurityLoginOperationFactory securityLoginOperationFactory)
        {
            Trace("RequestForProgrammingLoginCredentials");

            if (securityLoginOperationFactory is Servlink.ProgrammingSecurityLoginOperationFactory)
            {
                var servlinkSecurityLoginOperationFactory = (Servlink.ProgrammingSecurityLoginOperationFactory) securityLoginOperationFactory;

                if (_securityPasswordProvider == null)
                {
                    Abort(new Exception("Programming login required and no security password provider assigned"));
                    return;
                }

                servlinkSecurityLoginOperationFactory.Key = _securityPasswordProvider.GetLogInCredentials(servlinkSecurityLoginOperationFactory.Seed);
            }
            else if (securityLoginOperationFactory is Xcp.ProgrammingSecurityLoginOperationFactory)
            {
                var xcpSecurityLoginOperationFactory = (Xcp.ProgrammingSecurityLoginOperationFactory) securityLoginOperationFactory;

                if (_securityDllPath == null)
                {
                    Abort(new Exception("Unable to continue programming because the path to the security dll was not assigned"));
                    return;
                }

                xcpSecurityLoginOperationFactory.SecurityDllPath = _securityDllPath;
                if (xcpSecurityLoginOperationFactory.RequiresPassword)
                {
                    xcpSecurityLoginOperationFactory.Password = _password;
                }
            }

            _currentProgress.Message = "Logging in to the device.";
            SignalProgress();
            // On success the login resumes the procedure through ContinueLoadAfterSecurityLogin;
            // on failure ProgrammingLoginFailed aborts the load.
            securityLoginOperationFactory.SecurityLoginOperation.Login(_firmwareUpdateProcedure.ContinueLoadAfterSecurityLogin, ProgrammingLoginFailed);
        }

        private void ProgrammingLoginFailed(string failure)
        {
            Trace("ProgrammingLoginFailed: " + failure);
            Abort(new Exception("Programming login failed: " + failure));
        }

        // Respond to the device requesting a SID document
        private void SessionSidRequested(ISession session)
        {
            Trace("SessionSidRequested - " + session.ApplicationId);

            if (_firmwareUpdateProcedure == null)
            {
                return;
            }

            _firmwareUpdateProcedure.ContinueWithSidDocument(new Sid.NullSidDocument(session.ApplicationId));
        }

        // Respond to application loader getting product information
        private void GettingProductInformation(long totalBytes)
        {
            _currentProgress.Message = "Getting product information.";
            // Sets the total that the counts from FirmwareWrite are measured against.
            _currentProgress.TotalCount = (int)totalBytes;
            SignalProgress();
        }

        // Respond to firmware loading started
        private void FirmwareLoadingStarted()
        {
            _currentProgress.Message = "Loading application...";
            SignalProgress();
        }

        // Respond to firmware loading state change
        private void FirmwareLoadingStateChange(string state)
        {
            _currentProgress.Message = state;
            SignalProgress();
        }

        // Respond to firmware written
        private void FirmwareWrite(long byteCount)
        {
            _currentProgress.Message = "Loading application...";
            // The byte count reported by the procedure becomes the progress count.
            _currentProgress.Count = (int)byteCount;
            SignalProgress();
        }

        /// <summary>
        /// Handles the session's Aborted event by queuing removal of both session handlers onto the
        /// dispatcher; it does not abort the load itself.
        /// </summary>
        private void SessionDisconnected(ISession session)
        {
            _dispatcher.BeginInvoke(new Action(() =>
                                                   {
                                                       StopListeningTo(session);
                                                   }), null);
        }

        private void StopListeningTo(ISession session)
        {
            session.SidRequested -= SessionSidRequested;
            session.Aborted -= SessionDisconnected;
        }

        /// <summary>
        /// Failure path, in the same order as LoadFinished: the exception is stored and its message
        /// shown as progress before the finished callback and disposal, so callers tell the two
        /// apart only by Exception.
        /// </summary>
        private void Abort(Exception exception)
        {
            Trace(exception.Message);

            Exception = exception;
            _currentProgress.Message = exception.Message;
            SignalProgress();
            SignalFinished();
            Dispose();
        }

        /// <summary>
        /// BeginInvoke only queues the call, so the thread raising the procedure event is not
        /// blocked by the progress handler.
        /// </summary>
        private void SignalProgress()
        {
            if (_progressUpdated != null)
            {
                // Send callback notification on the UI thread.
                _dispatcher.BeginInvoke(_progressUpdated, new object[] { _currentProgress });
            }
        }

        private void SignalFinished()
        {
            if (_finished != null)
            {
                // Send callback notification on the UI thread.
                _dispatcher.BeginInvoke(_finished, null);
            }
        }
        /// <summary>
        /// Trace output is tagged with the full type name as its category.
        /// </summary>
        private void Trace(string msg)
        {
            System.Diagnostics.Trace.WriteLine(msg, GetType().FullName);
        }
    }

    /// <summary>
    /// This class encapsulates the ability to save settings to a file asynchronously (not blocking the calling thread),
    /// potentially across multiple user interface threads.
    /// </summary>
    internal class SaveSettingsAsync : IDisposable
    {
        /// <summary>
        /// Invoked on both success and failure, because Abort ends in SaveFinished.
        /// </summary>
        private readonly Action _settingsSaved;

        private readonly SettingsFile _settings;

        private readonly ISynchronizeInvoke _dispatcher;

        /// <summary>
        /// Names are matched against the group descriptor names of the device's SID document in
        /// ReadyForGroups.
        /// </summary>
        private readonly string[] _settingsGroupNames;
        private readonly string _notes;
        private SaveSettingsProcedure _saveProcedure;
        private Device _device;

        /// <summary>
        /// Unlike the load classes, the target file is not checked for existence, since the save
        /// writes it.
        /// </summary>
        internal SaveSettingsAsync(Device device, string filePath, string[] settingsGroupNames, string notes, ISynchronizeInvoke dispatcher,
                                   Action settingsSaved)
        {
            _device = device;
            _settingsGroupNames = settingsGroupNames;
            _notes = notes;
            _dispatcher = dispatcher;
            _settingsSaved = settingsSaved;

            _settings = new SettingsFile(filePath);

            StartSave();
        }

        /// <summary>
        /// dispose save procedure
        /// </summary>
        public void Dispose()
        {
            // Also detaches Reconnecting, which StartSave attached to the device session.
            if (_saveProcedure != null)
            {
                _saveProcedure.Dispose();
            }
            _device.ParameterDocument.Session.Reconnecting -= Reconnecting;
        }

        /// <summary>
        /// Set only by Abort; null after a successful save.
        /// </summary>
        public Exception Exception { get; set; }
     
        /// <summary>
        /// All setup runs in the queued delegate, so the constructor returns at once. Any exception
        /// thrown while creating or starting the procedure is reported through Abort and Exception
        /// instead of reaching the dispatcher.
        /// </summary>
        private void StartSave()
        {
            // Must be called on the dispatcher thread.
           _dispatcher.BeginInvoke(new Action(() =>
           {
               try
               {
                   _saveProcedure = new SaveSettingsProcedure(_device.ParameterDocument, _settings, true, false, SaveFinished, SaveFailed);
                   _saveProcedure.ReadyForGroups += ReadyForGroups;
                   _saveProcedure.ReadyForNotes += ReadyForNotes;
                   // A reconnect of the session during the save aborts it through Reconnecting.
                   _device.ParameterDocument.Session.Reconnecting += Reconnecting;
 
                   Trace("Starting to save settings");
                   _saveProcedure.Start();
               }
               catch (Exception ex)
               {
                    Abort(new Exception("Failed to save settings", ex));
                }
            }), null);
        }

        private void SignalSettingsSaved()
        {
            if (_settingsSaved != null)
            {
                // Called directly on whatever thread the procedure reports completion from; it is
                // not marshalled through the dispatcher.
                _settingsSaved();
            }
        }
        private void SaveFinished()
        {
            Trace("Finished saving settings");
            SignalSettingsSaved();
            Dispose();
        }

        private void SaveFailed(string failureDescription)
        {
            Abort(new Exception("Failed to save settings: " + failureDescription));
        }

        /// <summary>
        /// Each requested name is looked up by exact string equality among the document's group
        /// descriptors. For names ["A","B"] where only A exists, A is added, then B fails and the
        /// save aborts with "Invalid group name: B", so ContinueSaveWithGroups is never called. An
        /// empty name array continues with an empty list.
        /// </summary>
        private void ReadyForGroups(IParameterDocument parameterDocument)
        {
            var groupsToSave = new List<GroupDescriptor>();

            foreach (string keyType in _settingsGroupNames)
            {
                bool valueExists = false;

                foreach (GroupDescriptor groupDescriptor in parameterDocument.SidDocument.GroupDescriptors.Values)
                {
                    if (groupDescriptor.Name.Equals(keyType))
                    {
                        groupsToSave.Add(groupDescriptor);
                        valueExists = true;
                        // Stops at the first match, so when several descriptors share a name only
                        // the first is added; a name listed twice adds its descriptor twice.
                        break;
                    }
                }

                if (!valueExists)
                {
                    Abort(new Exception("Invalid group name: " + keyType));
                    return;
                }
            }

            _saveProcedure.ContinueSaveWithGroups(groupsToSave);
        }

        private void ReadyForNotes()
        {
            // The notes given to the constructor are passed on with the dispatcher.
            _saveProcedure.ContinueSaveWithNotes(_notes, _dispatcher);
        }

        /// <summary>
        /// Any reconnect during the save is treated as a lost connection and aborts it.
        /// </summary>
        private void Reconnecting(ISession session)
        {
            Abort(new InvalidOperationException("Connect to device is lost."));
        }

        /// <summary>
        /// Routes failure through SaveFinished, so the saved callback and Dispose run exactly as on
        /// success, with Exception set first.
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

    /// <summary>
    /// This class encapsulates the ability to load settings from a file asynchronously (not blocking the calling thread),
    /// potentially across multiple user interface threads.
    /// </summary>
    internal class LoadSettingsAsync : IDisposable
    {
        // Constants
        private const string IncompatibleConversionMessage = "The settings file is not strictly compatible with the device's application.";

        /// <summary>
        /// Invoked on both success and failure, because Abort ends in LoadFinished.
        /// </summary>
        private readonly Action _settingsLoaded;

        private readonly SettingsFile _settings;

        private readonly ISynchronizeInvoke _dispatcher;

        /// <summary>
        /// When true, a conversion that leaves device settings without a value in the file fails
        /// the load.
        /// </summary>
        private readonly bool _strictCompatibilityRequired;

        private LoadSettingsProcedure _loadProcedure;
        private readonly Device _device;

        /// <summary>
        /// A missing file throws ArgumentException at once; otherwise the load is queued on the
        /// dispatcher.
        /// </summary>
        internal LoadSettingsAsync(Device device, string filePath, bool strictCompatibility, ISynchronizeInvoke dispatcher, Action settingsLoaded)
        {
            if (!File.Exists(filePath))
            {
                throw new ArgumentException("Invalid file path");
            }
            _device = device;
            _strictCompatibilityRequired = strictCompatibility;
            _dispatcher = dispatcher;
            _settingsLoaded = settingsLoaded;

            _settings = new SettingsFile(filePath);

            StartLoad();
        }

        /// <summary>
        /// dispose load  procedure
        /// </summary>
        public void Dispose()
        {
            // Handlers are detached before the procedure is disposed. Session is null-checked here
            // but not in StartLoad.
            if (_loadProcedure != null)
            {
                _loadProcedure.WaitingForPreloadMessageAcknowledge -= PreloadMessage;
                _loadProcedure.Converted -= Converted;
                _loadProcedure.LockIOWarning -= LockIOWarning;

                _loadProcedure.Dispose();
            }
            if (_device.ParameterDocument.Session != null)
            {
                _device.ParameterDocument.Session.Reconnecting -= Reconnecting;
            }
        }

        /// <summary>
        /// Set only by Abort; null after a successful load.
        /// </summary>
        public Exception Exception { get; set; }

        /// <summary>
        /// Setup runs in the queued delegate; any exception thrown while creating or starting the
        /// procedure is caught and reported through Abort.
        /// </summary>
        private void StartLoad()
        {
            // Must be called on the dispatcher thread.
           _dispatcher.BeginInvoke(new Action(() =>
           {
               try
               {
                   _loadProcedure = new LoadSettingsProcedure(_settings, _device.ParameterDocument, _dispatcher, LoadFinished, LoadFailed, null, null, true, true, null);
                   _loadProcedure.WaitingForPreloadMessageAcknowledge += PreloadMessage;
                   _loadProcedure.Converted += Converted;
                   _loadProcedure.LockIOWarning += LockIOWarning;
                   // A session reconnect during the load is routed to Reconnecting.
                   _device.ParameterDocument.Session.Reconnecting += Reconnecting;

                   Trace("Starting to load settings");
                   _loadProcedure.Start();
               }
               catch (Exception ex)
               {
                   Abort(new Exception("Failed to load settings", ex));
               }
           }), null);
        }

        private void SignalSettingsLoaded()
        {
            if (_settingsLoaded != null)
            {
                // Called directly on the thread that reported completion, not through the
                // dispatcher.
                _settingsLoaded();
            }
        }
        private void LoadFinished()
        {
            Trace("Finished loading settings");
            SignalSettingsLoaded();
            Dispose();
        }

        private void LoadFailed(string failureDescription)
        {
            Abort(new Exception("Failed to load settings: " + failureDescription));
        }

        /// <summary>
        /// Apart from a reset, a reconnect aborts the load, which through Abort also fires the
        /// loaded callback and disposes the procedure.
        /// </summary>
        private void Reconnecting(ISession session)
        {
            // Reset is not an error and may result in reconnecting, so ignore it in that case.
            if (_loadProcedure.IsResetting)
            {
                return;
            }
            Abort(new InvalidOperationException("Connection to device is lost."));
        }

        /// <summary>
        /// The preload message is acknowledged without being shown, and the file content is not
        /// inspected.
        /// </summary>
        private void PreloadMessage(SettingsFile settingsFile)
        {
            _loadProcedure.ContinueLoadWithPreloadMessage();
        }

        /// <summary>
        /// Fails only when the conversion reports missing target settings and strict compatibility
        /// was requested. With strictCompatibility false the same result continues, using the
        /// converted settings file rather than the original.
        /// </summary>
        private void Converted(ConversionResult result)
        {
            if (result.HasMissingTargetSettings && _strictCompatibilityRequired)
            {
                // LoadFailed leads through Abort to LoadFinished, so the callback and disposal
                // still happen.
                LoadFailed(IncompatibleConversionMessage);
                return;
            }

            _loadProcedure.ContinueLoadAfterConversion(result.SettingsFile);
        }

        private void LockIOWarning(string message)
        {
            // The lock IO warning is accepted without being shown, and loading continues.
            _loadProcedure.ContinueLoadWithLockIO();
        }

        /// <summary>
        /// Stores the exception and then reuses the success path, so callers tell a failure apart
        /// only by checking Exception.
        /// </summary>
        private void Abort(Exception exception)
        {
            Trace(exception.Message);

            Exception = exception;
            LoadFinished();
        }

        private void Trace(string msg)
        {
            System.Diagnostics.Trace.WriteLine(msg, GetType().FullName);
        }
    }
}
