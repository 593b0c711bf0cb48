/*
 * Wraps a device connection in a blocking API. Each public call creates a hidden form and shows it
 * modally, so the caller's thread waits inside ShowDialog. Meanwhile, the form's Load event queues
 * the real work onto the dispatcher form with BeginInvoke. The reader, writer or async operation
 * created there gets a completion callback that ends the modal loop through CompleteFor; a tray
 * cancel or a failure ends it as well, and any stored Exception is then rethrown on the caller's
 * thread. The constructor connects the same way, with DeviceBuilt supplying the session and device
 * that later calls use, and Dispose clears the dispatcher so later calls throw
 * ObjectDisposedException.
 */
namespace Obtanix.Automation {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Drawing;
    using System.Globalization;
    using System.Windows.Forms;
    using Obtanix.DataAccess;
    using Obtanix.Servlink;
    using Obtanix.Sid;
    using Obtanix.Tcp;
    using Obtanix.ToolKit.Xcp.IO.Packet;
    using ISession = Obtanix.DataAccess.ISession;

    /// <summary>
    /// The Session handles the connection and communication between the client and device.
    /// </summary>
    public class Session : IDisposable {
        private const string DefaultMessage = "ToolKit Automation";
        private const string ConnectedText = "Connected";
        private const string ConnectingText = "Connecting";
        private const string ReadingText = "Reading Values";
        private const string ReadingArraysText = "Reading Arrays";
        private const string ReadingEventText = "Reading Events";
        private const string WritingText = "Writing Values";
        private const string LoadSettingsText = "Loading Settings";
        private const string SaveSettingsText = "Saving Settings";
        private const string CompareSettingsText = "Matching Device Settings";
        private const string LoadApplicationText = "Loading Application";
        private const string SaveToNonvolatileText = "Saving To Nonvolatile Memory";
        /// <summary>
        /// SetNotificationText trims any message longer than this many characters, first by
        /// dropping the text before the first dash, then by cutting the rest to this length.
        /// </summary>
        private const int MaxNotifyIconTextLength = 63;

        /// <summary>
        /// Replaced by a new form at the start of every operation. CompleteFor compares callbacks
        /// against it, so a completion from an earlier operation cannot close the current one, and
        /// ErrorStatus reads its DialogResult after the wait ends.
        /// </summary>
        private Form _threadBlocker;
        /// <summary>
        /// All device work is marshalled onto this form's thread with BeginInvoke. Dispose sets it
        /// to null, which ValidateDispatcher treats as the disposed state.
        /// </summary>
        private Form _dispatcher;
        private readonly string _deviceId;
        private readonly ISidDocumentProvider _sidDocumentProvider;
        private readonly IServiceProvider _serviceProvider;
        private INetwork _network;
        /// <summary>
        /// Assigned only in DeviceBuilt. ValidateConnection and ActiveText dereference it, so they
        /// rely on the constructor having connected.
        /// </summary>
        private ISession _session;
        /// <summary>
        /// Handed to each writer constructor when the writer is created; reads do not use it.
        /// </summary>
        private CultureInfo _cultureInfo = CultureInfo.CurrentCulture;
        private Device _device;
        private DeviceBuilder _deviceBuilder;
        private readonly NotifyIcon _notifyIcon;
        /// <summary>
        /// Shown in the tray while idle; the cancel menu replaces it while an operation is waiting.
        /// </summary>
        private ContextMenu _closeContextMenu;
        private ContextMenu _cancelContextMenu;
        /// <summary>
        /// Only passed on to DeviceBuilder; the constructor's trace records just its type name, or
        /// an empty string when it is null.
        /// </summary>
        private object _securityCredentials;

        /// <summary>
        /// Waits modally on the first blocker while the dispatcher creates the DeviceBuilder. The
        /// wait ends when DeviceBuilt sets OK, or when a failure routed through Abort stores an
        /// error and ends it; a stored Exception is then thrown from the constructor.
        /// </summary>
        internal Session(INetwork network, string deviceId, ISidDocumentProvider sidDocumentProvider, object securityCredentials, Form dispatcher, IServiceProvider serviceProvider) {
            if (network == null)
                throw new ArgumentException("Network cannot be null.");
            Trace(String.Format("network={0}; device={1}; {2}", network.ToString(), deviceId, securityCredentials == null ? "" : securityCredentials.GetType().Name));


            // Closing from the tray disposes the whole session, which also closes any blocker
            // still waiting.
            _closeContextMenu = new ContextMenu(
                new[] {
                    new MenuItem("&Close Session", (sender, e) => this.Dispose())
                }
            );

            _cancelContextMenu = new ContextMenu(
                new[] {
                    new MenuItem("&Cancel", this.ContextMenuClick)
                }
            );

            _notifyIcon = new NotifyIcon();
            _notifyIcon.Icon = Properties.Resources.ToolKit;
            _notifyIcon.Visible = true;
            SetNotificationText("ToolKit Automation - " + ConnectingText);
            ResetContextMenu();

            // The blocker must exist before the Load handler below is attached to it.
            SetupThreadBlocker();

            _network = network;
            _dispatcher = dispatcher;
            _sidDocumentProvider = sidDocumentProvider;
                        _serviceProvider = serviceProvider;
            _deviceId = deviceId;
            _securityCredentials = securityCredentials;

            try {
                // Queueing from Load means the builder is only created once the blocker is shown,
                // so its callbacks that set DialogResult run while the modal loop they end is
                // active.
                _threadBlocker.Load += (sender, ea) => {
                    _dispatcher.BeginInvoke( (Action) CreateDeviceBuilder );
                };
                _threadBlocker.ShowDialog();
            }
            catch(Exception e) {
                // Abort logs the error, stores it in Exception and disposes the session, so the
                // check below throws it.
                this.Abort(e);
            }

            // Also set when ConnectFailed or a lost connection aborted the session during the
            // wait.
            if(Exception != null) {
                throw Exception;
            }
        }

        /// <summary>
        /// Clearing _dispatcher first makes ValidateDispatcher reject any call made after this
        /// point. Closing the blocker ends a modal wait still in progress. The Disposed callback is
        /// invoked with this session and then cleared, so a second Dispose does not notify again.
        /// </summary>
        public void Dispose()
        {
            _dispatcher = null;

           if(_deviceBuilder != null) {
                _deviceBuilder.Dispose();
            }

            if(_device != null) {
                _device.Dispose();
            }

            if(_sidDocumentProvider != null) {
                ((IDisposable)_sidDocumentProvider).Dispose();
            }

            if(_threadBlocker != null) {
                _threadBlocker.Close();
            }
            _notifyIcon.Dispose();

            if(Disposed != null) {
                Disposed(this);
                Disposed = null;
            }            
        }

        /// <summary>
        /// Invoked once by Dispose with this session, then reset to null.
        /// </summary>
        internal Action<Session> Disposed {
            get;
            set;
        }

        private void Connect()
        {
        }

        /// <summary>
        /// After the main dispatcher has been setup create the device builder to
        /// allow the client to select the device.
        /// </summary>
        private void CreateDeviceBuilder() {
            try {
                // The builder reports back through DeviceBuilt on success and ConnectFailed on
                // failure. An exception from the constructor itself aborts the session instead.
                _deviceBuilder = new DeviceBuilder(
                    _network,
                    _deviceId,
                    _sidDocumentProvider,
                    _securityCredentials,
                    this.DeviceBuilt,
                    this.ConnectFailed,
                    this.SelectDevice,
                    _dispatcher,
                    _serviceProvider
                );                 
            }
            catch(Exception e) {
                this.Abort(e);
            }
        }

        /// <summary>
        /// Cleared at the start of each operation and set by SwitchExceptionContext or
        /// LogException. A non-null value after the wait is rethrown to the caller.
        /// </summary>
        public Exception Exception {
            get;
            private set;
        }

        /// <summary>
        /// Dereferences _session, so it is only valid after DeviceBuilt has run.
        /// </summary>
        private string ActiveText {
            get {
                return "Connected - " + _session.DeviceNetworkId;
            }
        }

        /// <summary>
        /// Used as filler text for results that never arrived. A cancelled blocker takes precedence
        /// over a stored error. Since the read and write calls throw whenever Exception is set,
        /// their padding normally shows either 'User cancelled.' or 'Operation failed.'.
        /// </summary>
        private string ErrorStatus {
            get {
                if(_threadBlocker.DialogResult == DialogResult.Cancel) return "User cancelled.";
                if(Exception != null) return Exception.Message;
                return "Operation failed.";                
            }
        }

        /// <summary>
        /// Closes the device automation session.
        /// </summary>
        public void Close() {
            this.Dispose();
        }

        /// <summary>
        /// Gets or sets the culture of the current thread.
        /// </summary>
        /// <value>The culture.</value>
        public CultureInfo Culture {
            get { return _cultureInfo; }
            set { _cultureInfo = value; }
        }

        /// <summary>
        /// Reads the parameter values according to the specified parameter names.
        /// </summary>
        /// <param name="parameterNames">List of parameter names to read.</param>
        /// <returns>An array of values.</returns>
        public Value[] ReadValues(string[] parameterNames) {
            // Throws ObjectDisposedException once the session has been disposed.
            ValidateDispatcher();
            ValueReader valueReader = null;
            // Reset so that an error from a previous call is not rethrown here.
            Exception = null;
            try {
                // A fresh blocker per call, which CompleteFor uses to ignore completions that
                // belong to older calls.
                this.SetupThreadBlocker();
                this.SetupNotifyIcon(Session.ReadingText);
                // The reader is created on the dispatcher thread after the blocker is shown. Its
                // completion callback captures this blocker as sender, so it can only end this
                // call's wait.
                _threadBlocker.Load += (sender, ea) => {
                    _dispatcher.BeginInvoke( (Action)( ()=> {
                        try {
                            // Sets the blocker's result to Abort before throwing when the device
                            // is not connected.
                            ValidateConnection();
                            valueReader = new BasicReader(parameterNames, _device.ParameterDocument, () => this.CompleteFor((Form)sender), _network.ApplicationProtocolFactory);
                        }
                        catch(Exception e) {
                            // Stores the error for the waiting caller and ends its modal loop with
                            // Abort.
                            this.SwitchExceptionContext(e);
                        }
                    }));
                };
                // Blocks this thread in a modal loop until OperationComplete, a tray cancel or an
                // abort sets DialogResult.
                _threadBlocker.ShowDialog();

                if(Exception != null) {
                    throw Exception;
                }
            }
            catch(Exception e) {
                // Records the error and shows it in the tray before passing it to the caller.
                this.LogException(e);
                throw e;
            }

            // valueReader is still null if the wait ended before the dispatcher created it. In
            // that case every returned entry is a filler value, one per requested name.
            return this.ReadValues<Value>(valueReader, parameterNames.Length);
        }

        /// <summary>
        /// Reads the parameter values according to the specified parameter names.
        /// </summary>
        public ArrayValue[] ReadArrays(string[] parameterNames) {
            ValidateDispatcher();
            ArrayReader arrayReader = null;
            Exception = null;
            try {
                this.SetupThreadBlocker();
                this.SetupNotifyIcon(Session.ReadingArraysText);
                _threadBlocker.Load += (sender, ea) => {
                    _dispatcher.BeginInvoke( (Action)( ()=> {
                        try {
                            ValidateConnection();
                            // Same sequence as ReadValues, but with ArrayReader; the results are
                            // padded in the same way to one entry per name.
                            arrayReader = new ArrayReader(parameterNames, _device.ParameterDocument, () => this.CompleteFor((Form)sender), _network.ApplicationProtocolFactory);
                        }
                        catch(Exception e) {
                            this.SwitchExceptionContext(e);
                        }
                    }), null);
                };
                _threadBlocker.ShowDialog();

                if(Exception != null) {
                    throw Exception;
                }
            }
            catch(Exception e) {
                this.LogException(e);
                throw e;
            }

            return this.ReadValues<ArrayValue>(arrayReader, parameterNames.Length);
        }

        /// <summary>
        /// Same blocking sequence as ReadValues, using LookupTableReader.
        /// </summary>
        public LookupTableValue[] ReadLookupTables(string[] parameterNames) {
            ValidateDispatcher();
            LookupTableReader tableReader = null;
            Exception = null;
            try
            {
                this.SetupThreadBlocker();
                // The tray shows the arrays status text for lookup tables as well.
                this.SetupNotifyIcon(Session.ReadingArraysText);
                _threadBlocker.Load += (sender, ea) =>
                {
                    _dispatcher.BeginInvoke((Action) (() =>
                    {
                        try {
                            ValidateConnection();
                            tableReader = new LookupTableReader(parameterNames, _device.ParameterDocument, () => this.CompleteFor((Form)sender), _network.ApplicationProtocolFactory);
                        }
                        catch(Exception e) {
                            this.SwitchExceptionContext(e);
                        }
                    }), null);
                };
                _threadBlocker.ShowDialog();

                if (Exception != null)
                {
                    throw Exception;
                }
            }
            catch (Exception e)
            {
                this.LogException(e);
                throw e;
            }
            return this.ReadValues<LookupTableValue>(tableReader, parameterNames.Length);
        }

        /// <summary>
        /// Pads the reader's results with error values so the caller always gets at least
        /// expectedCount entries, one per requested name. Each filler value is built by reflection,
        /// so TValue must have a constructor taking (DateTime, string status, null). Results beyond
        /// expectedCount are kept rather than trimmed. The reader is still null when creating it threw.
        /// </summary>
        private TValue[] ReadValues<TValue>(ValueReader reader, int expectedCount) where TValue : IValue {
            // The list stays empty when the reader was never created or reports no values.
            ICollection values = reader == null ? null : reader.Values;
            List<TValue> list = new List<TValue>();
            int valueCount = 0;
            if (values != null) {
                // The cast yields null if the collection does not implement IEnumerable<TValue>, and
                // the List constructor then throws.
                list = new List<TValue>(values as IEnumerable<TValue>);
                valueCount = list.Count;
            }

            // For example, 5 names with 3 values read add 2 filler values at indexes 3 and 4, each
            // stamped with the current local time.
            if (valueCount < expectedCount) {
                for (int i=valueCount; i<expectedCount; i++) {
                    // ErrorStatus is read once per filler value, so every filler gets the status
                    // current at this point.
                    TValue value = (TValue)Activator.CreateInstance(typeof(TValue), System.DateTime.Now, this.ErrorStatus, null);
                    list.Add(value);
                }
            }

            return list.ToArray();
        }

        /// <summary>
        /// Reads the event values according to the specified parameter name.
        /// </summary>
        /// <returns>An TimestampedValue of events.</returns>
        public EventValue ReadEvents(string parameterName) {
            ValidateDispatcher();
            EventReader eventReader = null;
            Exception = null;
            try {
                // Events use the same blocking sequence as values, but the reader takes a single
                // parameter name.
                this.SetupThreadBlocker();
                this.SetupNotifyIcon(Session.ReadingEventText);
                _threadBlocker.Load += (sender, ea) => {
                    _dispatcher.BeginInvoke( (Action)( ()=> {
                        try {
                            ValidateConnection();
                            eventReader = new EventReader(parameterName, _device.ParameterDocument, () => this.CompleteFor((Form)sender));
                        }
                        catch(Exception e) {
                            this.SwitchExceptionContext(e);
                        }
                    }));
                };
                _threadBlocker.ShowDialog();

                if(Exception != null) {
                    throw Exception;
                }
            }
            catch(Exception e) {
                this.LogException(e);
                throw e;
            }

            // A reader that was never created yields one error EventValue with an empty event list
            // instead of an exception.
            if (eventReader == null)
            {
                return new EventValue(System.DateTime.Now, this.ErrorStatus, new List<Event>());
            }

            return eventReader.Events;
        }

        /// <summary>
        /// Writes the parameter values according to the specified parameter names.
        /// </summary>
        public string[] WriteValues(string[] parameterNames, string[] values) {
            // Passes the string array as an IList so that both overloads share one implementation.
            return WriteValues(parameterNames, (IList)values);
        }

        /// <summary>
        /// Writes through BasicWriter with the session culture. Returns one message per name: the
        /// writer's error messages first, then ErrorStatus for each missing entry.
        /// </summary>
        public string[] WriteValues(string[] parameterNames, IList values) {
            ValidateDispatcher();
            ValueWriter valueWriter = null;
            Exception = null;
            try {
                this.SetupThreadBlocker();
                this.SetupNotifyIcon(Session.WritingText);
                _threadBlocker.Load += (sender, ea) => {
                    _dispatcher.BeginInvoke( (Action)( ()=> {
                        try {
                            ValidateConnection();
                            // The culture in _cultureInfo at this moment is handed to the writer.
                            valueWriter = new BasicWriter(parameterNames, values, _device.ParameterDocument, () => this.CompleteFor((Form)sender), _cultureInfo, _network.ApplicationProtocolFactory);
                        }
                        catch(Exception e) {
                            this.SwitchExceptionContext(e);
                        }
                    }) );
                };
                _threadBlocker.ShowDialog();

                if(Exception != null) {
                    throw Exception;
                }
            }
            catch(Exception e) {
                this.LogException(e);
                throw e;
            }

            return this.GetErrorMessages(valueWriter, parameterNames.Length);
        }

        /// <summary>
        /// Writes the parameter values according to the specified parameter names.
        /// </summary>
        public string[] WriteArrays(string[] parameterNames, string[][] values) {
            // The jagged array is passed as an IList, with one inner array per name.
            return WriteArrays(parameterNames, (IList)values);
        }

        /// <summary>
        /// Same sequence as the general WriteValues, but using ArrayWriter.
        /// </summary>
        public string[] WriteArrays(string[] parameterNames, IList values) {
            ValidateDispatcher();
            ValueWriter arrayWriter = null;
            Exception = null;
            try {
                this.SetupThreadBlocker();
                this.SetupNotifyIcon(Session.WritingText);
                _threadBlocker.Load += (sender, ea) => {
                    _dispatcher.BeginInvoke( (Action)( ()=> {
                        try {
                            ValidateConnection();
                            arrayWriter = new ArrayWriter(parameterNames, values, _device.ParameterDocument, () => this.CompleteFor((Form)sender), _cultureInfo, _network.ApplicationProtocolFactory);
                        }
                        catch(Exception e) {
                            this.SwitchExceptionContext(e);
                        }
                    }) );
                };
                _threadBlocker.ShowDialog();

                if(Exception != null) {
                    throw Exception;
                }
            }
            catch(Exception e) {
                this.LogException(e);
                throw e;
            }

            return this.GetErrorMessages(arrayWriter, parameterNames.Length);
        }

        public string[] WriteLookupTables(string[] parameterNames, LookupTableValue[] values) {
            // The typed array is passed as an IList so that both overloads share one
            // implementation.
            return WriteLookupTables(parameterNames, (IList)values);
        }

        /// <summary>
        /// Same sequence as the general WriteValues, but using LookupTableWriter.
        /// </summary>
        public string[] WriteLookupTables(string[] parameterNames, IList values) {
            ValidateDispatcher();
            LookupTableWriter lookupWriter = null;
            Exception = null;
            try {
                this.SetupThreadBlocker();
                this.SetupNotifyIcon(Session.WritingText);
                _threadBlocker.Load += (sender, ea) => {
                    _dispatcher.BeginInvoke( (Action)( ()=> {
                        try {
                            ValidateConnection();
                            lookupWriter = new LookupTableWriter(parameterNames, values, _device.ParameterDocument, () => this.CompleteFor((Form)sender), _cultureInfo, _network.ApplicationProtocolFactory);
                        }
                        catch(Exception e) {
                            this.SwitchExceptionContext(e);
                        }
                    }) );
                };
                _threadBlocker.ShowDialog();

                if(Exception != null) {
                    throw Exception;
                }
            }
            catch(Exception e) {
                this.LogException(e);
                throw e;
            }

            return this.GetErrorMessages(lookupWriter, parameterNames.Length);
        }

        /// <summary>
        /// Pads the writer's messages up to expectedCount. For example, 4 names with a null writer
        /// give four ErrorStatus strings, and a writer with 2 messages gets 2 more. Messages beyond
        /// expectedCount are kept.
        /// </summary>
        private string[] GetErrorMessages(ValueWriter valueWriter, int expectedCount) {
            List<string> list = new List<string>();
            int errorCount = 0;
            if (valueWriter != null) {
                list = new List<string>(valueWriter.ErrorMessages);
                errorCount = list.Count;
            }
            if (errorCount < expectedCount) {
                for (int i=errorCount; i<expectedCount; i++) {
                    list.Add(this.ErrorStatus);
                }
            }
            return list.ToArray();
        }

            /// <summary>
            /// Gets the Application ID of loaded application.
            /// </summary>
            /// <value>The application identifier.</value>
        public string ApplicationIdentifier {
            // Checks only that the session is not disposed, not that the connection is still live,
            // and reads the id through the device's session.
            get {
                ValidateDispatcher();
                return _device.Session.ApplicationId.ToString();
            }
        }

        #region Sync Methods

        /// <summary>
        /// Saves the device settings to non-volatile memory.
        /// </summary>
        public void SaveToNonvolatileMemory() {
            // The settings and application operations below share this pattern. They wait like the
            // reads, then check the operation's own Exception, and dispose the operation whatever
            // the outcome.
            ValidateDispatcher();            
            SaveToNonVolatileAsync asyncOperation = null;
            Exception = null;
            try {
                this.SetupThreadBlocker();
                this.SetupNotifyIcon(Session.SaveToNonvolatileText);
                _threadBlocker.Load += (sender, ea) => {
                    _dispatcher.BeginInvoke((Action)(() =>
                        {
                            try
                            {
                                ValidateConnection();
                                // The operation gets the dispatcher and the completion callback
                                // that ends this call's wait.
                                asyncOperation = new SaveToNonVolatileAsync(_device, _dispatcher, () => this.CompleteFor((Form)sender));
                            }
                            catch (Exception e)
                            {
                                this.SwitchExceptionContext(e);
                            }
                        }));
                };
                _threadBlocker.ShowDialog();

                // An error reported by the operation is thrown before any error stored on the
                // session.
                if (asyncOperation != null && asyncOperation.Exception != null)
                {
                    throw asyncOperation.Exception;
                }
                if(Exception != null) {
                    throw Exception;
                }
            }
            catch(Exception e) {
                this.LogException(e);
                throw e;
            }
            finally {
                // Runs on every path, including after an exception is rethrown.
                if (asyncOperation != null)
                {
                    asyncOperation.Dispose();
                }
            }
        }

        /// <summary>
        /// Loads the device settings from the file.
        /// </summary>
        /// <param name="settingsFilePath">The settings file path.</param>
        /// <param name="strictCompatibility">if set to <c>true</c> [strict settings compatibility]; otherwise <c>false</c></param>
        public void LoadSettings(string settingsFilePath, bool strictCompatibility) {
            ValidateDispatcher();
            LoadSettingsAsync asyncOperation = null;
            Exception = null;
            try {
                this.SetupThreadBlocker();
                this.SetupNotifyIcon(Session.LoadSettingsText);
                _threadBlocker.Load += (sender, ea) => {
                    _dispatcher.BeginInvoke((Action)(() =>
                    {
                        try
                        {
                            ValidateConnection();
                            // Both the file path and strictCompatibility are handed to
                            // LoadSettingsAsync when the dispatcher runs this.
                            asyncOperation = new LoadSettingsAsync(_device, settingsFilePath, strictCompatibility, _dispatcher, () => this.CompleteFor((Form)sender));
                        }
                        catch (Exception e)
                        {
                            this.SwitchExceptionContext(e);
                        }
                    }));
                };
                _threadBlocker.ShowDialog();
                // Checks the operation's own error first, then the session's, in the same order as
                // SaveToNonvolatileMemory.
                if (asyncOperation != null && asyncOperation.Exception != null)
                {
                    throw asyncOperation.Exception;
                }
                if(Exception != null) {
                    throw Exception;
                }
            }
            catch(Exception e) {
                this.LogException(e);
                throw e;
            }
            finally {
                if (asyncOperation != null)
                {
                    asyncOperation.Dispose();
                }
            }
        }


        /// <summary>
        /// Saves the device settings to a file.
        /// </summary>
        /// <param name="settingsFilePath">The settings file path.</param>
        /// <param name="settingsGroupNames"></param>
        /// <param name="notes"></param>
        public void SaveSettings(string settingsFilePath, string[] settingsGroupNames, string notes) {
            ValidateDispatcher();
            SaveSettingsAsync asyncOperation = null;
            Exception = null;
            try {
                this.SetupThreadBlocker();
                this.SetupNotifyIcon(Session.SaveSettingsText);
                _threadBlocker.Load += (sender, ea) => {
                    _dispatcher.BeginInvoke((Action)(() =>
                     {
                         try
                         {
                             ValidateConnection();
                             // The group names and notes are handed to SaveSettingsAsync along
                             // with the file path.
                             asyncOperation = new SaveSettingsAsync(_device, settingsFilePath, settingsGroupNames, notes, _dispatcher, () => this.CompleteFor((Form)sender));
                         }
                         catch (Exception e)
                         {
                             this.SwitchExceptionContext(e);
                         }
                    }));
                };
                _threadBlocker.ShowDialog();

                // Checks the operation's own error first, then the session's.
                if (asyncOperation != null && asyncOperation.Exception != null)
                {
                    throw asyncOperation.Exception;
                }
                if(Exception != null) {
                    throw Exception;
                }
            }
            catch(Exception e) {
                this.LogException(e);
                throw e;
            }
            finally {
                if (asyncOperation != null)
                {
                    asyncOperation.Dispose();
                }
            }
        }

        /// <summary>
        /// Determines whether the specified device settings match.
        /// </summary>
        /// <param name="settingsFilePath">The settings file path.</param>
        /// <param name="settingsGroupNames">List of Settings Groups to match</param>
        /// <returns>
        ///  <c>true</c> if the specified settings file path device settings match; otherwise, <c>false</c>.
        ///</returns>
        public bool DeviceSettingsMatch(string settingsFilePath, string[] settingsGroupNames) {
            ValidateDispatcher();
            CompareSettingsAsync asyncCompare = null;
            Exception = null;
            try {
                this.SetupThreadBlocker();
                this.SetupNotifyIcon(Session.CompareSettingsText);
                _threadBlocker.Load += (sender, ea) => {
                    _dispatcher.BeginInvoke((Action)(() =>
                     {
                         try
                         {
                             ValidateConnection();
                             // The group names select which settings the comparison covers.
                             asyncCompare = new CompareSettingsAsync(_device, settingsFilePath, settingsGroupNames, _dispatcher, () => this.CompleteFor((Form)sender));
                         }
                         catch (Exception e)
                         {
                             this.SwitchExceptionContext(e);
                         }
                     }));
                };
                _threadBlocker.ShowDialog();
                if (asyncCompare != null && asyncCompare.Exception != null)
                {
                    throw asyncCompare.Exception;
                }
                if(Exception != null) {
                    throw Exception;
                }
                // Reached only when no exception is set. A comparison object that was never
                // created gives false rather than an error.
                return asyncCompare != null && asyncCompare.SettingsMatch;
            }
            catch(Exception e) {
                this.LogException(e);
                throw e;
            }
            finally{
                // Runs after SettingsMatch has been read for the return value, so disposal cannot
                // affect the result.
                if(asyncCompare != null){
                    asyncCompare.Dispose();
                }
            }
        }


        /// <summary>
        /// Loads the application file.
        /// </summary>
        /// <param name="filePath">The application .wdf.xml file path.</param>
        /// <param name="securityPasswordProvider">The security password provider.</param>
        /// <param name="progressUpdated">The progress updated.</param>
        internal void LoadApplication(string filePath, ISecurityPasswordProvider securityPasswordProvider, Action<Progress> progressUpdated)
        {
            // The factory delays creating LoadApplicationAsync until the dispatcher runs it, when
            // the completion callback for the current blocker exists. This overload passes a
            // password provider, and the loader takes _network and _session rather than the
            // device.
            this.LoadApplication(completed => new LoadApplicationAsync(_network, _session, filePath, securityPasswordProvider, _dispatcher, progressUpdated, completed));
        }

        /// <summary>
        /// Loads the application file.
        /// </summary>
        /// <param name="filePath">The application .wdf.xml file path.</param>
        /// <param name="securityDllPath">The security DLL path.</param>
        /// <param name="progressUpdated">The progress updated.</param>
        internal void LoadApplication(string filePath, string securityDllPath, Action<Progress> progressUpdated)
        {
            // Same as the overload above, but passes a security DLL path instead of a password
            // provider.
            this.LoadApplication(completed => new LoadApplicationAsync(_network, _session, filePath, securityDllPath, _dispatcher, progressUpdated, completed));
        }

        /// <summary>
        /// Loads the application file.
        /// </summary>
        /// <param name="filePath">The application .wdf.xml file path.</param>
        /// <param name="securityDllPath">The security DLL path.</param>
        /// <param name="password">The password.</param>
        /// <param name="progressUpdated">The progress updated.</param>
        internal void LoadApplication(string filePath, string securityDllPath, string password, Action<Progress> progressUpdated)
        {
            // Passes an explicit password along with the security DLL path.
            this.LoadApplication(completed => new LoadApplicationAsync(_network, _session, filePath, securityDllPath, password, _dispatcher, progressUpdated, completed));
        }

        /// <summary>
        /// Shared blocking sequence for all application loads. The factory receives the completion
        /// action and returns the operation whose Exception is checked after the wait and which is
        /// then disposed.
        /// </summary>
        private void LoadApplication(Func<Action, LoadApplicationAsync> createLoadApplicationAsync)
        {
            ValidateDispatcher();
            LoadApplicationAsync asyncOperation = null;
            Exception = null;
            try
            {
                this.SetupThreadBlocker();
                this.SetupNotifyIcon(Session.LoadApplicationText);
                _threadBlocker.Load += (sender, ea) => {
                    _dispatcher.BeginInvoke((Action)(() =>
                    {
                        try
                        {
                            ValidateConnection();
                            // The completion action captures this call's blocker, so only this
                            // load can end this wait.
                            asyncOperation = createLoadApplicationAsync(() => this.CompleteFor((Form)sender));
                        }
                        catch (Exception e)
                        {
                            this.SwitchExceptionContext(e);
                        }
                    }));
                };
                _threadBlocker.ShowDialog();
                if (asyncOperation != null && asyncOperation.Exception != null)
                {
                    throw asyncOperation.Exception;
                }
                if (Exception != null)
                {
                    throw Exception;
                }
            }
            catch (Exception e)
            {
                this.LogException(e);
                throw e;
            }
            finally
            {
                if (asyncOperation != null)
                {
                    asyncOperation.Dispose();
                }
            }
        }
        #endregion




        /// <summary>
        /// Ends the current wait with OK, closes the blocker, and returns the tray to the connected
        /// text and the close menu.
        /// </summary>
        private void OperationComplete() {
            _threadBlocker.DialogResult = DialogResult.OK;
            // The result is read back after being set, and a trace is written if it did not hold.
            if(_threadBlocker.DialogResult!= DialogResult.OK) {
                Trace("Threadblocker is still blocking. This is bad. Very bad.");
            }
            _threadBlocker.Close();
            this.SetNotificationText(ActiveText);
            this.ResetContextMenu();
        }

        /// <summary>
        /// Completes the operation only if its blocker is still the current one.
        /// </summary>
        private void CompleteFor(Form blocker) {
            // A completion that arrives after the user cancelled, once a later call has already
            // created a new blocker, fails this check and is ignored.
            if(blocker == _threadBlocker) {
                this.OperationComplete();
            }
        }

        /// <summary>
        /// Ends the wait with Cancel but does not stop the reader or writer already running.
        /// ErrorStatus then reports 'User cancelled.' for any padded results.
        /// </summary>
        private void ContextMenuClick(Object sender, EventArgs e) {
            _threadBlocker.DialogResult = DialogResult.Cancel;
            this.SetNotificationText(ActiveText);
            this.ResetContextMenu();
        }

        private void ResetContextMenu() {
            _notifyIcon.ContextMenu = _closeContextMenu;
        }

        /// <summary>
        /// The cancel item names the running operation, for example '&amp;Cancel Writing Values'.
        /// </summary>
        private void SetupNotifyIcon(string message) {
            SetNotificationText("ToolKit Automation - " + message);
            _cancelContextMenu.MenuItems[0].Text = "&Cancel " + message;
            _notifyIcon.ContextMenu = _cancelContextMenu;
        }

        /// <summary>
        /// A plain form kept out of the taskbar and minimized. It serves only for its modal message
        /// loop and its DialogResult.
        /// </summary>
        private void SetupThreadBlocker() {
            _threadBlocker = new Form();
            _threadBlocker.ShowInTaskbar = false;
            _threadBlocker.WindowState = FormWindowState.Minimized;
        }

        /// <summary>
        /// Runs on the dispatcher side. It stores the error for the caller waiting in ShowDialog
        /// and ends that wait with Abort.
        /// </summary>
        private void SwitchExceptionContext(Exception e) {
            this.Exception = e;
            _threadBlocker.DialogResult = DialogResult.Abort;
        }

        /// <summary>
        /// Stores the error and switches the tray back to the close menu. The tray text shows the
        /// inner exception's message when there is one, otherwise the exception's own message.
        /// </summary>
        private void LogException(Exception exception) {
            this.Trace(exception.Message);
            this.Exception = exception;
            ResetContextMenu();
            String message = "ToolKit Automation - Error: ";
            if(exception.InnerException != null) {
                message += " " + exception.InnerException.Message;
            } else {
                message += " " + exception.Message;
            }
            this.SetNotificationText(message);
        }

        /// <summary>
        /// For example, 'ToolKit Automation - Saving To Nonvolatile Memory' has 49 characters and
        /// is kept whole. An 80-character message has its first dash at index 19, so it starts at
        /// index 21 and keeps 59 characters. With no dash, IndexOf gives -1, so only the first
        /// character is dropped.
        /// </summary>
        private void SetNotificationText(string message) {
            int start = 0;
            int length = message.Length;
            if(message.Length > MaxNotifyIconTextLength) {
                start = message.IndexOf('-') + 2;
                length -= start;
            }
            _notifyIcon.Text = message.Substring(start, Math.Min(length, MaxNotifyIconTextLength));
        }

        /// <summary>
        /// The message includes the device id to show which session was already disposed.
        /// </summary>
        private void ValidateDispatcher() {
            if(_dispatcher == null) {
                throw new ObjectDisposedException(GetType().FullName + "; " + _deviceId);
            }
        }

        /// <summary>
        /// Runs on the dispatcher thread inside each operation. It sets Abort before throwing, so
        /// the caller's wait ends with the error that the catch stores.
        /// </summary>
        private void ValidateConnection() {
            if(_session.IsConnected == false) {
                _threadBlocker.DialogResult = DialogResult.Abort;
                throw new InvalidOperationException("Session is not connected.");
            }
        }

        /// <summary>
        /// Failure callback from DeviceBuilter; it aborts the whole session.
        /// </summary>
        private void ConnectFailed(Exception exception) {
            Abort(exception);
        }

        /// <summary>
        /// Success callback from DeviceBuilder. It stores the session, subscribes to Aborted,
        /// obtains the device, and ends the constructor's wait with OK.
        /// </summary>
        private void DeviceBuilt(INetwork network, ISession session, IParameterDocument parameterDocument) {
            _session = session;
            _session.Aborted += this.ConnectionAborted;
            _device = network.GetDevice(session);
            this.Trace(Session.ConnectedText);
            _threadBlocker.DialogResult = DialogResult.OK;
            this.SetNotificationText(ActiveText);
        }

        /// <summary>
        /// Unsubscribes before aborting, so this handler will not run again for the same session.
        /// </summary>
        private void ConnectionAborted(ISession session) {
            this.StopListeningTo(session);
            this.Abort(new InvalidOperationException("Connection to device was lost"));
        }

        private void SelectDevice(ISession session) {
        }

        private void StopListeningTo(ISession session) {
            session.Aborted -= this.ConnectionAborted;
        }

        /// <summary>
        /// The order matters. The error is first logged and stored, then the session is disposed
        /// (which closes the blocker), and finally DialogResult is set to Abort so a waiting caller
        /// sees a failure.
        /// </summary>
        private void Abort(Exception exception) {
            LogException(exception);
            this.Dispose();
            _threadBlocker.DialogResult = DialogResult.Abort;
        }

        /// <summary>
        /// Writes to the System.Diagnostics trace listeners, using the type's full name as the
        /// category.
        /// </summary>
        private void Trace(string msg) {
            System.Diagnostics.Trace.WriteLine(msg, GetType().FullName);
        }

       
    }
}
