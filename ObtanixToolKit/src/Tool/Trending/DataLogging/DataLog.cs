/*
 * Records sampled parameter values from connected devices into a buffer and exports them as an
 * XHTML table. With no file name the buffer is an in-memory circular buffer; with one it is backed
 * by a data log file plus a ".recovery" companion file. Activate builds the buffer, and the first
 * real buffer subscribes to network changes and registers this object and every ParameterValueLog
 * with the registry, which get a polling group lazily from GetPollingGroup. Sessions reported
 * through ParametersAvailable decide ConnectedToDevice, and losing the last one turns logging off.
 * WriteHTMLPlotData merges samples of different parameters into shared rows through a small
 * pending-sample map.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool.Trending.DataLogging
{
    /// <summary>
    /// Only name, sample rate, file name and the log collection are serialized. The buffer is not,
    /// so a deserialized instance holds the null buffer and stays inactive until Activate runs.
    /// </summary>
    [Serializable]
    public class DataLog : Node, ISerializable, IParameterDocumentUser, IParameterDocumentUserRegistryUser
    {
        /// <summary>
        /// The FileName setter calls this with the name after the ".wlog" suffix is applied, and a
        /// false result makes the setter throw ArgumentException. The setter calls it without a
        /// null check, so it must be assigned before any non-empty file name is set.
        /// </summary>
        public delegate bool AllowFileNameChangeDelegate(DataLog dataLog, String newFileName);

        /// <summary>
        /// State derives these in priority order: Error first, then NotLogging, then ToFile, then
        /// InMemory.
        /// </summary>
        public enum LoggingState
        {
            InMemory = 0,
            ToFile = 1,
            NotLogging = 2,
            Error = 3,
        }

        #region Data Members

        /// <summary>
        /// Milliseconds between samples. MinimumTimeSpan multiplies this by the buffer's minimum
        /// capacity, so 100 ms with a capacity of 600 covers 60 seconds.
        /// </summary>
        public const int DefaultSampleRate = 100;
        private AllowFileNameChangeDelegate _isFileNameChangeAllowed;

        private ParameterDocumentUserRegistry _parameterDocumentUserRegistry;
        private INetworkProvider _networkProvider;
        /// <summary>
        /// Null-object group until GetPollingGroup can create a real one from a known network.
        /// Deactivate disposes whichever group is held and restores the singleton.
        /// </summary>
        private IParameterPollingGroup _pollingGroup = NullParameterPollingGroup.Singleton;
        /// <summary>
        /// Sessions announced through ParametersAvailable and not yet disposed. A non-empty list is
        /// what ConnectedToDevice reports.
        /// </summary>
        private readonly List<ISession> _activeSessions = new List<ISession>();
        private readonly ParameterValueLogCollection _parameterValueLogs;
        private INetwork _network;
        private int _sampleRate = DefaultSampleRate;
        /// <summary>
        /// Holds NullDataLogBuffer.Singleton rather than null whenever no real buffer exists, and
        /// Active tests for that singleton.
        /// </summary>
        private DataLogBuffer _dataLogBuffer;
        private Action<bool> _connectionStatusChanged;
        private Action<LoggingState> _loggingStateChanged;
        private String _name;
        private String _fileName;

        #endregion

        #region Construction

        /// <summary>
        /// Begins with the null buffer, so the instance counts as inactive until Activate creates a
        /// real buffer.
        /// </summary>
        public DataLog()
        {
            _parameterValueLogs = new ParameterValueLogCollection(this);
            _dataLogBuffer = NullDataLogBuffer.Singleton;
        }

        /// <summary>
        /// Deactivate runs before base disposal so subscriptions, the polling group and the buffer
        /// are released first.
        /// </summary>
        public override void Dispose()
        {
            Deactivate();
            base.Dispose();
        }

        /// <summary>
        /// The keys read here must match those written by GetObjectData.
        /// </summary>
        public DataLog(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            _name = info.GetString("_name");
            _sampleRate = info.GetInt32("_sampleRate");
            _fileName = info.GetString("_fileName");
            _parameterValueLogs = info.Get<ParameterValueLogCollection>("_parameterValueLogs");

            _dataLogBuffer = NullDataLogBuffer.Singleton;
        }

        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("_name", _name);
            info.AddValue("_sampleRate", _sampleRate);
            info.AddValue("_fileName", _fileName);
            info.AddValue("_parameterValueLogs", _parameterValueLogs);
        }

        public AllowFileNameChangeDelegate IsFileNameChangeAllowed
        {
            set { _isFileNameChangeAllowed = value; }
        }
        #endregion

        public TimeSpan CurrentTimeSpan
        {
            get { return LastUpdateTime - OriginalStartTime; }
        }

        #region IParameterDocumentUser Members

        /// <summary>
        /// Returns early only when both a real buffer and a registry are present. A buffer creation
        /// failure is not thrown. The registry and provider stay assigned, CreateDataLogBuffer has
        /// already restored the previous buffer, and DataCacheStorageFailure pushes the resulting
        /// State to subscribers.
        /// </summary>
        public void Activate(ParameterDocumentUserRegistry parameterDocumentUserRegistry,
                             INetworkProvider networkProvider)
        {
            if (Active)
                return;
            _parameterDocumentUserRegistry = parameterDocumentUserRegistry;
            _networkProvider = networkProvider;

            try
            {
                CreateDataLogBuffer();
            }
            catch (Exception error)
            {
                DataCacheStorageFailure(error);
            }
        }

        /// <summary>
        /// Undoes activation in order: logs release the polling group, this object unregisters, the
        /// group is disposed, then network and session handlers are detached and the buffer is
        /// dropped. Each step is guarded by a null check or acts on a null-object singleton, so it
        /// can run on an instance that was never activated.
        /// </summary>
        public void Deactivate()
        {
            if (_parameterDocumentUserRegistry != null)
            {
                // Logs are deactivated against the current polling group before that group is
                // disposed below.
                foreach (ParameterValueLog parameterValueLog in _parameterValueLogs)
                    parameterValueLog.Deactivate(_pollingGroup, _parameterDocumentUserRegistry);

                Unregister(_parameterDocumentUserRegistry);
                _parameterDocumentUserRegistry = null;
            }

            _pollingGroup.Dispose();
            _pollingGroup = NullParameterPollingGroup.Singleton;

            if (_networkProvider != null)
            {
                _networkProvider.NetworkChanged -= NetworkChanged;
                _networkProvider = null;
            }

            if (_network != null)
            {
                // Only the DeviceCreated handler is detached here; _network keeps its reference.
                _network.DeviceCreated -= NetworkDeviceCreated;
            }

            // Both session handlers are detached before the list is cleared, because
            // SessionDisposed itself removes only the Reconnecting handler.
            foreach (ISession session in _activeSessions)
            {
                session.Reconnecting -= SessionReconnecting;
                session.Disposed -= SessionDisposed;
            }

            _activeSessions.Clear();

            // Restoring the singleton after disposal makes Active false and lets a later Activate
            // rebuild everything.
            if (_dataLogBuffer != null)
            {
                _dataLogBuffer.Dispose();
                _dataLogBuffer = NullDataLogBuffer.Singleton;
            }
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Array.IndexOf on the invocation list compares by delegate equality (same target and
        /// method), so adding the same handler again is ignored. After adding, the whole delegate
        /// is invoked with ConnectedToDevice, so subscribers already present are called again along
        /// with the new one.
        /// </summary>
        public event Action<bool> ConnectionStatusChanged
        {
            add
            {
                // We don't want duplicate additions to be stored or fired.
                if (_connectionStatusChanged != null && Array.IndexOf(_connectionStatusChanged.GetInvocationList(), value) >= 0)
                    return;
                _connectionStatusChanged += value;
                _connectionStatusChanged(ConnectedToDevice);
            }
            remove { _connectionStatusChanged -= value; }
        }

        /// <summary>
        /// Same duplicate rule as ConnectionStatusChanged. Each successful add invokes every
        /// current subscriber with State.
        /// </summary>
        public event Action<LoggingState> LoggingStateChanged
        {
            add
            {
                // We don't want duplicate additions to be stored or fired.
                if (_loggingStateChanged != null && Array.IndexOf(_loggingStateChanged.GetInvocationList(), value) >= 0)
                    return;
                _loggingStateChanged += value;
                _loggingStateChanged(State);
            }
            remove { _loggingStateChanged -= value; }
        }

        #endregion

        #region Accessors

        /// <summary>
        /// The setter does nothing when the value is unchanged. Otherwise it records an undoable
        /// edit with the old and new values, pushes the rate to the polling group and logs a
        /// SampleRateChanged event in the buffer.
        /// </summary>
        public int SampleRate
        {
            get { return _sampleRate; }
            set
            {
                if (_sampleRate == value)
                {
                    return;
                }
                // Runs before _sampleRate changes because MinimumTimeSpan reads the old rate,
                // which keeps the covered time constant. At 100 ms with capacity 600 the span is
                // 60 s, so switching to 200 ms sets the capacity to ceil(60000/200) = 300.
                SetBufferCapacity(value, MinimumTimeSpan);

                EditOperation<int> editOperation = new EditOperation<int>(this, "SampleRate", _sampleRate, value);

                _sampleRate = value;
                SignalPropertyChanged(editOperation);

                _pollingGroup.UpdateRate = value;

                LogEvent(new DataLogBuffer.EventInstance(DataLogBuffer.Event.SampleRateChanged, DateTime.Now));
            }
        }

        /// <summary>
        /// Polling is forced off while no real buffer exists. The buffer is started or stopped only
        /// on an actual transition, but subscribers are notified on every assignment.
        /// </summary>
        public bool LoggingEnabled
        {
            get { return _pollingGroup.Enabled; }
            set
            {
                _pollingGroup.Enabled = (_dataLogBuffer != NullDataLogBuffer.Singleton) && value;
                if (_dataLogBuffer != NullDataLogBuffer.Singleton)
                {
                    if (value && !_dataLogBuffer.IsDataLogStarted)
                    {
                        _dataLogBuffer.Start();
                    }
                    else if (!value && _dataLogBuffer.IsDataLogStarted)
                    {
                        _dataLogBuffer.Stop();
                    }
                }
                NotifyLoggingStateChanged();
            }
        }

        /// <summary>
        /// A storage failure on the buffer, including the shared null buffer, outranks every other
        /// state.
        /// </summary>
        public LoggingState State
        {
            get
            {
                if (_dataLogBuffer.HasStorageFailure)
                    return LoggingState.Error;
                if (!LoggingEnabled)
                    return LoggingState.NotLogging;
                if (!String.IsNullOrEmpty(_fileName))
                    return LoggingState.ToFile;
                return LoggingState.InMemory;
            }
        }

        public bool ConnectedToDevice
        {
            get { return _activeSessions.Count > 0; }
        }

        /// <summary>
        /// Export needs a buffer without storage failure that reports data.
        /// </summary>
        public bool ExportAllowed
        {
            get { return State != LoggingState.Error && _dataLogBuffer.HasData; }
        }

        /// <summary>
        /// There is no equality check, so every assignment records an edit operation, even one with
        /// the same name.
        /// </summary>
        public String Name
        {
            get { return _name; }
            set
            {
                EditOperation<String> editOperation = new EditOperation<String>(this, "Name", _name, value);
                _name = value;
                SignalPropertyChanged(editOperation);
            }
        }

        /// <summary>
        /// Changing the name rebuilds the buffer, which switches between in-memory and file-backed
        /// logging or to a different file.
        /// </summary>
        public String FileName
        {
            get{
                return _fileName;
            }
            set
            {
                // The raw value is compared, so assigning "run1" when the stored name is
                // "run1.wlog" still continues and rebuilds the buffer.
                if (String.Equals(value, _fileName))
                {
                    return;
                }

                // The suffix is added only when missing: "run1" becomes "run1.wlog" and
                // "run1.wlog" stays unchanged. Null or empty stays as it is and selects the
                // in-memory buffer.
                string newFileName = string.IsNullOrEmpty(value) || value.EndsWith(".wlog") ? value : value + ".wlog";
                if (!string.IsNullOrEmpty(newFileName) && !_isFileNameChangeAllowed(this, newFileName))
                {
                    throw new ArgumentException("Another DataLog is already using this file.");
                }

                // If the buffer cannot be rebuilt, the previous name is restored before the
                // exception is rethrown. CreateDataLogBuffer has already put the previous buffer
                // back, so name and buffer stay consistent.
                String originalFileName = _fileName;
                _fileName = newFileName;
                try
                {
                    CreateDataLogBuffer();
                }
                catch (Exception error)
                {
                    Trace.WriteLine("Error in datalog cache: " + error.Message);
                    _fileName = originalFileName;
                    throw error;
                }

                // The edit is recorded only after the new buffer is in place, so undo never holds
                // a name that failed to open.
                EditOperation<String> editOperation = new EditOperation<String>(this, "FileName", originalFileName, _fileName);
                SignalPropertyChanged(editOperation);

                NotifyLoggingStateChanged();
            }
        }

        /// <summary>
        /// Reading this has a side effect. When sessions are tracked but none reports IsConnected,
        /// the buffer is told the sessions are reconnecting before its time is returned.
        /// </summary>
        public DateTime LastUpdateTime
        {
            get
            {
                if (_activeSessions.Count > 0)
                {
                    if (!_activeSessions.Exists(session => session.IsConnected))
                    {
                        _dataLogBuffer.SessionsReconnecting();
                    }
                }
                return _dataLogBuffer.LastUpdateTime;
            }
        }

        public bool HasData
        {
            get { return _dataLogBuffer.HasData; }
        }

        public DateTime OriginalStartTime
        {
            get 
            { 
                return _dataLogBuffer.OriginalStartTime;
            }
        }

        /// <summary>
        /// Both directions are in milliseconds. The getter gives rate × capacity, and the setter
        /// recomputes capacity for the current rate.
        /// </summary>
        public TimeSpan MinimumTimeSpan
        {
            get { return TimeSpan.FromMilliseconds(_sampleRate * _dataLogBuffer.MinimumCapacity); }
            set { SetBufferCapacity(_sampleRate, value); }
        }

        /// <summary>
        /// Capacity is only changed when no file name is set; a file-backed buffer keeps its own
        /// size. The count is rounded up so the span is fully covered, for example 1050 ms at 100
        /// ms gives ceil(10.5) = 11. The double is clamped to int.MaxValue before the cast so very
        /// long spans do not overflow.
        /// </summary>
        private void SetBufferCapacity(int sampleRate, TimeSpan timeSpan)
        {
            if (String.IsNullOrEmpty(_fileName))
            {
                _dataLogBuffer.MinimumCapacity =(int) Math.Min(Math.Ceiling(timeSpan.TotalMilliseconds / sampleRate),
                                                           int.MaxValue);
            }
        }

        #endregion

        #region Methods

        public void IterateSamples(ToolParameterName toolParameterName, DateTime startTime, TimeSpan duration, Action<ParameterValueSample> method)
        {
            _dataLogBuffer.IterateSamples(toolParameterName, startTime, duration, method);
        }

        public void IterateEvents(DateTime startTime, TimeSpan duration, Action<DataLogBuffer.EventInstance> method)
        {
            _dataLogBuffer.IterateEvents(startTime, duration, method);
        }

        /// <summary>
        /// The label comes from the application's default identifier for the parameter, and the
        /// units come from the descriptor's Units or are null when no descriptor is given.
        /// </summary>
        public ParameterValueLog AddParameterValueLog(ToolParameterName toolParameterName,
            ParameterDescriptor parameterDescriptor, LocalizedEnumeration enumeration)
        {
            return AddParameterValueLog(toolParameterName, ApplicationProperties.Singleton.DefaultParameterIdentifier(toolParameterName),
                                        parameterDescriptor == null ? null : new LocalizedString(parameterDescriptor.Units),
                                        parameterDescriptor, enumeration);
        }

        /// <summary>
        /// An existing log with the same parameter name is reused, and in that case the label,
        /// units, descriptor and enumeration passed in are not applied to it.
        /// </summary>
        public ParameterValueLog AddParameterValueLog(ToolParameterName toolParameterName,
            LocalizedString label, LocalizedString units, ParameterDescriptor paramDescriptor, LocalizedEnumeration enumeration)
        {

            ParameterValueLog parameterValueLog = _parameterValueLogs.GetLogWithName(toolParameterName);
            if (parameterValueLog == null)  
            {
                parameterValueLog = new ParameterValueLog(toolParameterName, label, units, paramDescriptor, enumeration);
            }
            Add(parameterValueLog);

            return parameterValueLog;
        }

        /// <summary>
        /// The Contains check keeps the collection free of duplicates. While inactive, only the
        /// collection changes, because CreateDataLogBuffer wires every collected log to the buffer
        /// and registry on first activation.
        /// </summary>
        public void Add(ParameterValueLog parameterValueLog)
        {
            if (!_parameterValueLogs.Contains(parameterValueLog))
            {
                _parameterValueLogs.Add(parameterValueLog);
            }
            if (Active)
            {
                parameterValueLog.SetDataLogBuffer(_dataLogBuffer);
                parameterValueLog.Register(_parameterDocumentUserRegistry, GetPollingGroup);
            }
        }

        /// <summary>
        /// The log releases the current polling group and registry before it leaves the collection.
        /// </summary>
        public void Remove(ParameterValueLog parameterValueLog)
        {
            parameterValueLog.Deactivate(_pollingGroup, _parameterDocumentUserRegistry);
            _parameterValueLogs.Remove(parameterValueLog);
        }

        /// <summary>
        /// A real group is created only once a network is known, and later calls return it
        /// unchanged. It takes the current SampleRate and the Enabled flag the null group reported,
        /// so a setting made before creation carries over.
        /// </summary>
        private IParameterPollingGroup GetPollingGroup()
        {
            if (_pollingGroup == NullParameterPollingGroup.Singleton && _network != null)
            {
                bool wasEnabled = _pollingGroup.Enabled;
                _pollingGroup = _network.CreatePollingGroup();
                _pollingGroup.UpdateRate = SampleRate;
                _pollingGroup.Enabled = wasEnabled;
            }
            return _pollingGroup;
        }

        private bool Active
        {
            get { return (!ReferenceEquals(_dataLogBuffer, NullDataLogBuffer.Singleton) && _parameterDocumentUserRegistry != null); }
        }

        private string FilePath
        {
            get { return ApplicationProperties.Singleton.DataLogFileDirectory + @"//" + _fileName; }
        }

        /// <summary>
        /// Clearing the failure flag on the shared null buffer first lets a retry start clean. With
        /// a file name the file buffer is opened or created. On failure the old buffer is restored,
        /// the flag is set again if that buffer is the null one, and the exception is rethrown.
        /// Without a file name a new circular buffer takes over the old minimum capacity. Every log
        /// is moved to the new buffer before the old one is disposed.
        /// </summary>
        private void CreateDataLogBuffer()
        {
            DataLogBuffer oldDataLogBuffer = _dataLogBuffer;
            if (ReferenceEquals(_dataLogBuffer, NullDataLogBuffer.Singleton))
            {
                _dataLogBuffer.HasStorageFailure = false;
            }

            if (!String.IsNullOrEmpty(_fileName))
            {
                try
                {
                    _dataLogBuffer = GetDataLogFile();
                }
                catch (Exception error)
                {
                    _dataLogBuffer = oldDataLogBuffer;
                    if (ReferenceEquals(_dataLogBuffer, NullDataLogBuffer.Singleton))
                    {
                        _dataLogBuffer.HasStorageFailure = true;
                    }
                    throw error;
                }
            }
            else
            {
                _dataLogBuffer = new CircularDataLogBuffer(DataCacheStorageFailure);
                // This keeps the configured span across a rebuild. Coming from the null buffer,
                // the capacity is whatever that buffer reports.
                _dataLogBuffer.MinimumCapacity = oldDataLogBuffer.MinimumCapacity;
            }

            foreach (ParameterValueLog log in _parameterValueLogs)
                log.SetDataLogBuffer(_dataLogBuffer);

            // Only the first transition from the null buffer subscribes to network changes and
            // registers this object and its logs, so rebuilding for a new file name does not
            // register anything twice.
            if (ReferenceEquals(oldDataLogBuffer, NullDataLogBuffer.Singleton))
            {
                _networkProvider.NetworkChanged += NetworkChanged;
                Register(_parameterDocumentUserRegistry, null);
                foreach (ParameterValueLog parameterValueLog in _parameterValueLogs)
                    parameterValueLog.Register(_parameterDocumentUserRegistry, GetPollingGroup);
            }

            // The old buffer is disposed last, after no log refers to it.
            oldDataLogBuffer.Dispose();
        }

        /// <summary>
        /// An existing file is reopened so its data is kept; otherwise a new file and recovery file
        /// are created.
        /// </summary>
        private FileBackedDataLogBuffer GetDataLogFile()
        {
            if (File.Exists(FilePath))
            {
                return OpenDataLogFile(FilePath);
            }
            return CreateDataLogFile(FilePath);
        }

        /// <summary>
        /// Both files use format version 1. FileMode.Create in CreateFormattedStream truncates any
        /// existing recovery file of the same name.
        /// </summary>
        private FileBackedDataLogBuffer CreateDataLogFile(string fileName)
        {
            FormattedStream formattedStream =
                CreateFormattedStream(fileName, FormattedStream.FormatTypes.DataLog, 1);
            FormattedStream recoveryFormattedStrem = CreateFormattedStream(GetRecoveryFileName(fileName), FormattedStream.FormatTypes.DataLogRecovery, 1);
            return FileBackedDataLogBuffer.Create(formattedStream, recoveryFormattedStrem, DataCacheStorageFailure);
        }

        /// <summary>
        /// For example, "run1.wlog" maps to "run1.wlog.recovery".
        /// </summary>
        private static string GetRecoveryFileName(string fileName)
        {
            return fileName + ".recovery";
        }

        /// <summary>
        /// The file is opened exclusively with FileMode.Create, which overwrites any existing file.
        /// If the FormattedStream constructor fails, whichever stream was opened is closed, close
        /// errors are swallowed, and the original exception is rethrown by the bare throw.
        /// </summary>
        private FormattedStream CreateFormattedStream(string fileName, FormattedStream.FormatTypes formatTypes, ushort formatVersion)
        {
            FormattedStream formattedStream = null;
            FileStream fileStream = null;
            try
            {
                fileStream = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite, FileShare.None);
                formattedStream = new FormattedStream(fileStream, formatTypes, formatVersion);
            }
            catch (Exception)
            {
                if (formattedStream != null)
                {
                    try
                    {
                        // closes fileStream and stream
                        formattedStream.Close();
                        formattedStream = null;
                    }
                    catch (Exception)
                    {
                        // do nothing, fall throw the exception
                    }
                }
                else if (fileStream != null)
                {
                    try
                    {
                        fileStream.Close();
                        fileStream = null;
                    }
                    catch (Exception)
                    {
                        // do nothing, fall throw the exception
                    }
                }
                throw;
            }
            return formattedStream;
        }

        /// <summary>
        /// The file is opened exclusively and must carry the DataLog format type. A wrong type
        /// closes the formatted stream in the inner catch and the raw stream in the outer one
        /// before rethrowing. A recovery stream is opened or created next to it. If the buffer
        /// reports a partial file, the data is recovered, both streams are closed, and the method
        /// calls itself to open the repaired file.
        /// </summary>
        private FileBackedDataLogBuffer OpenDataLogFile(string fileName)
        {
            FormattedStream formattedStream = null;
            Stream stream = new FileStream(fileName, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            try
            {
                formattedStream = new FormattedStream(stream);
                try
                {
                    if (formattedStream.FormatType != FormattedStream.FormatTypes.DataLog)
                    {
                        throw new FormatException("Unsupported file type.");
                    }
                }
                catch (Exception error)
                {
                    formattedStream.Close();
                    Trace.WriteLine(String.Format("Error reading data log file {0}: {1}", _fileName, error.Message), "DataLog");
                    throw;
                }
            }
            catch
            {
                // This catch also covers a failure of the FormattedStream constructor itself,
                // where no formatted stream exists to close the file.
                stream.Close();
                throw;   // Rethrow the exception.  Potential Exceptions caught here are System.FormatException and System.IO.EndOfStreamException.
            }
            string recoveryFileName = GetRecoveryFileName(fileName);
            FormattedStream recoveryFormattedStream = null;
            // A missing recovery file is created empty, with the same version as in
            // CreateDataLogFile.
            if (File.Exists(recoveryFileName))
            {
                recoveryFormattedStream = OpenRecoveryFormattedStream(recoveryFileName);
            }
            else
            {
                recoveryFormattedStream = CreateFormattedStream(recoveryFileName, FormattedStream.FormatTypes.DataLogRecovery, 1);
            }
            try
            {
                return FileBackedDataLogBuffer.Open(formattedStream, recoveryFormattedStream, DataCacheStorageFailure);
            }
            catch (PartialDataLogFileException)
            {
                // Both streams are closed before the recursive call because the files are opened
                // with FileShare.None and could not be reopened while held.
                FileBackedDataLogBuffer.RecoverPartialFile(formattedStream, recoveryFormattedStream);
                formattedStream.Close();
                recoveryFormattedStream.Close();
                return OpenDataLogFile(fileName);
            }
        }

        /// <summary>
        /// Mirrors the open-and-validate steps of OpenDataLogFile but requires the DataLogRecovery
        /// format type.
        /// </summary>
        private FormattedStream OpenRecoveryFormattedStream(String recoveryFileName)
        {
            FormattedStream recoveryFormattedStream = null;
            Stream stream = new FileStream(recoveryFileName, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            try
            {
                recoveryFormattedStream = new FormattedStream(stream);
                try
                {
                    if (recoveryFormattedStream.FormatType != FormattedStream.FormatTypes.DataLogRecovery)
                    {
                        throw new FormatException("Unsupported file type.");
                    }
                }
                catch (Exception error)
                {
                    recoveryFormattedStream.Close();
                    Trace.WriteLine(String.Format("Error reading data log recovery file {0}: {1}", recoveryFileName, error.Message), "DataLog");
                    throw;
                }
            }
            catch
            {
                stream.Close();
                throw;   // Rethrow the exception.  Potential Exceptions caught here are System.FormatException and System.IO.EndOfStreamException.
            }
            return recoveryFormattedStream;
        }

        /// <summary>
        /// Passed to every buffer as its failure callback. Subscribers then read State, which
        /// reports Error when the buffer has flagged a storage failure.
        /// </summary>
        private void DataCacheStorageFailure(Exception failure)
        {
            Trace.WriteLine("Error in datalog cache: " + failure.Message);
            NotifyLoggingStateChanged();
        }

        #region IParameterDocumentUser Members

        /// <summary>
        /// Moves the DeviceCreated subscription from the previous network to the new one; a null
        /// network only unsubscribes.
        /// </summary>
        private void NetworkChanged(INetwork network)
        {
            // Unsubscribe
            if (_network != null)
            {
                _network.DeviceCreated -= NetworkDeviceCreated;
            }

            // Subscribe
            _network = network;
            if (_network != null)
            {
                _network.DeviceCreated += NetworkDeviceCreated;
            }
        }

        /// <summary>
        /// The handler removes itself, so only the first device created on a network triggers the
        /// attempt to create the polling group.
        /// </summary>
        private void NetworkDeviceCreated(Device device)
        {
            GetPollingGroup();
            _network.DeviceCreated -= NetworkDeviceCreated;
        }

        /// <summary>
        /// The first call for a session subscribes to its events and reports the new connection. A
        /// later call for a session already tracked is logged as a Reconnected event. The polling
        /// group argument is not used.
        /// </summary>
        public void ParametersAvailable(IParameterDocument paramDocument, IParameterPollingGroup pollingGroup)
        {
            ISession session = paramDocument.Session;
            if (!_activeSessions.Contains(session))
            {
                session.Disposed += SessionDisposed; 
                session.Reconnecting +=SessionReconnecting;
                _activeSessions.Add(session); 
                NotifyConnectedToDeviceChanged();
            }
            else
            {
                LogEvent(new DataLogBuffer.EventInstance(DataLogBuffer.Event.Reconnected, DateTime.Now));
            }
        }

        public void ParametersUnavailable(IParameterPollingGroup pollingGroup)
        { }

        /// <summary>
        /// Subscribers are re-sent ConnectedToDevice, and an event is logged in the buffer.
        /// </summary>
        public void SecurityLevelChanged(IParameterPollingGroup pollingGroup)
        {
            NotifyConnectedToDeviceChanged();
            LogEvent(new DataLogBuffer.EventInstance(DataLogBuffer.Event.SecurityLevelChaged, DateTime.Now));
        }

        /// <summary>
        /// The provider argument is ignored, and GetPollingGroup is always registered, which is why
        /// CreateDataLogBuffer can pass null.
        /// </summary>
        public void Register(ParameterDocumentUserRegistry registry, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider)
        {
            registry.RegisterIndependentParameterDocumentUser(this, GetPollingGroup);
        }

        public void Unregister(ParameterDocumentUserRegistry registry)
        {
            registry.UnregisterIndependentParameterDocumentUser(this);
        }

        #endregion

        private void NotifyConnectedToDeviceChanged()
        {
            if (_connectionStatusChanged != null)
                _connectionStatusChanged(ConnectedToDevice);
        }

        private void NotifyLoggingStateChanged()
        {
            if (_loggingStateChanged != null)
                _loggingStateChanged(State);
        }

        /// <summary>
        /// Losing the last session turns logging off, which stops the buffer and reports the
        /// logging state, and then the connection change is reported.
        /// </summary>
        private void SessionDisposed(ISession session)
        {
            session.Reconnecting -=SessionReconnecting;
            _activeSessions.Remove(session);
            if (!ConnectedToDevice)
                LoggingEnabled = false;
            NotifyConnectedToDeviceChanged();
        }

        private void SessionReconnecting(ISession session)
        {
            LogEvent(new DataLogBuffer.EventInstance(DataLogBuffer.Event.SampleRateChanged, DateTime.Now));
        }

        /// <summary>
        /// Events go to whichever buffer is current, including the null buffer while inactive.
        /// </summary>
        private void LogEvent(DataLogBuffer.EventInstance eventInstance)
        {
            _dataLogBuffer.LogEvent(eventInstance);
        }

        /// <summary>
        /// Writes an XHTML 1.0 Transitional document in UTF-8 with an empty title element. A
        /// one-row table with the start time comes first, then the main table with its label row,
        /// units row and data rows. The writer is closed in the finally block, and closing it
        /// closes the StreamWriter and, through it, the caller's stream.
        /// </summary>
        public void WriteHTMLPlotData(Stream stream, DateTime startTime, TimeSpan duration)
        {
            XhtmlTextWriter writer = null;
            try
            {
                writer = new XhtmlTextWriter(new StreamWriter(stream, Encoding.UTF8), "\t");
                writer.WriteLine(@"<?xml version=""1.0"" encoding=""utf-8"" standalone=""no""?>");
                writer.WriteLine(@"<!DOCTYPE html PUBLIC ""-//W3C//DTD XHTML 1.0 Transitional//EN"" ""http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd"">");
                writer.AddAttribute("xmlns", "http://www.w3.org/1999/xhtml");
                writer.AddAttribute("xml:lang", CultureInfo.CurrentCulture.ToString());
                writer.RenderBeginTag(HtmlTextWriterTag.Html);
                writer.RenderBeginTag(HtmlTextWriterTag.Head);
                writer.RenderBeginTag(HtmlTextWriterTag.Title);
                writer.RenderEndTag();
                writer.RenderEndTag();

                writer.RenderBeginTag(HtmlTextWriterTag.Body);
                // The main table is built in memory and rendered only after every row is added,
                // while WriteTitle renders its own table straight away, so the title table comes
                // first.
                HtmlTable table = new HtmlTable();
                table.Border = 1;
                table.CellSpacing = 0;
                table.CellPadding = 1;
                WriteTitle(writer, startTime);
                WriteHeader(writer, table);
                WriteUnits(writer, table);
                WritePlotData(writer, table, startTime, duration);
                table.RenderControl(writer);
                writer.RenderEndTag();  // end body
                writer.RenderEndTag();  // end html
                writer.Flush();

            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error trying to create HTML Plot Data.  " + ex.ToString());
                throw ex;
            }
            finally
            {
                if (writer != null)
                {
                    writer.Close();
                    writer = null;
                }
            }
           
        }

        private void WriteTitle(HtmlTextWriter writer, DateTime startTime)
        {
            HtmlTable table = new HtmlTable();
            HtmlTableRow htmlTableRow = new HtmlTableRow();

            HtmlTableCell htmlTableCell = new HtmlTableCell();
            htmlTableCell.Controls.Add(new LiteralControl("Time started:"));
            htmlTableRow.Cells.Add(htmlTableCell);

            htmlTableCell = new HtmlTableCell();
            htmlTableCell.Controls.Add(new LiteralControl(startTime.ToString()));
            htmlTableRow.Cells.Add(htmlTableCell);

            table.Rows.Add(htmlTableRow);
            table.RenderControl(writer);
        }

        private void WriteHeader(HtmlTextWriter writer, HtmlTable table)
        {
            HtmlTableRow htmlTableRow = new HtmlTableRow();

            foreach (ParameterValueLog parameterValueLog in _parameterValueLogs)
            {
                HtmlTableCell htmlTableCell = new HtmlTableCell();
                // The column span must match the cells WriteRow emits per log: seconds and value,
                // plus the value name when that is exported.
                htmlTableCell.ColSpan = parameterValueLog.ExportIncludesValueNames ? 3 : 2;
                htmlTableCell.Controls.Add(new LiteralControl(parameterValueLog.Label.ToString()));
                htmlTableRow.Cells.Add(htmlTableCell);
            }
            table.Rows.Add(htmlTableRow);
        }

        private void WriteUnits(HtmlTextWriter writer, HtmlTable table)
        {
            HtmlTableRow htmlTableRow = new HtmlTableRow();
            HtmlTableCell htmlTableCell = new HtmlTableCell();
            
            foreach (ParameterValueLog parameterValueLog in _parameterValueLogs)
            {
                htmlTableCell = new HtmlTableCell();
                // Each log gets its own seconds column because samples of different parameters
                // keep their own timestamps.
                htmlTableCell.Controls.Add(new LiteralControl("Seconds"));
                htmlTableRow.Cells.Add(htmlTableCell);

                htmlTableCell = new HtmlTableCell();
                htmlTableCell.Controls.Add(new LiteralControl(parameterValueLog.Units.ToString()));
                htmlTableCell.ColSpan = parameterValueLog.ExportIncludesValueNames ? 2 : 1;
                htmlTableRow.Cells.Add(htmlTableCell);
            }
            table.Rows.Add(htmlTableRow);
        }

        /// <summary>
        /// State shared by WritePlotData, WriteOneDataPoint and WriteRow during one export. The map
        /// holds at most one pending sample per parameter, waiting to be placed in a row.
        /// </summary>
        private HtmlTable _exportTable;
        private readonly Dictionary<ToolParameterName, ParameterValueSample> _exportRowSamples = new Dictionary<ToolParameterName, ParameterValueSample>();

        private void WritePlotData(HtmlTextWriter writer, HtmlTable table, DateTime startTime, TimeSpan duration)
        {
            _exportTable = table;
            // Samples of all parameters are fed through WriteOneDataPoint in buffer order.
            _dataLogBuffer.IterateSamples(startTime, duration, WriteOneDataPoint);

            // Write out the remaining rows in the buffer
            while (_exportRowSamples.Count > 0)
            {
                WriteRow();
            }
        }

        /// <summary>
        /// A second sample for a parameter that still has one pending forces rows out until that
        /// parameter's slot is free. Samples for parameters that have no log in this DataLog are
        /// dropped.
        /// </summary>
        private void WriteOneDataPoint(ToolParameterName paramName, ParameterValueSample sample)
        {
            while (_exportRowSamples.ContainsKey(paramName))
            {
                WriteRow();
            }

            foreach (ParameterValueLog parameterValueLog in _parameterValueLogs)
            {
                if (parameterValueLog.ToolParameterName.Equals(paramName))
                {
                    _exportRowSamples.Add(paramName, sample);
                    return;
                }
            }
        }

        /// <summary>
        /// Cells follow the collection order of the logs, and empty cells fill in for logs with no
        /// pending sample or with a newer one. A sample is written when no sample still pending at
        /// that moment is older. With A at 1 s and B at 2 s and logs ordered A then B, A is written
        /// and removed, so B is then written in the same row. In the order B then A, B gets empty
        /// cells.
        /// </summary>
        private void WriteRow()
        {
            HtmlTableRow exportRow = new HtmlTableRow();

            foreach (ParameterValueLog parameterValueLog in _parameterValueLogs)
            {
                if (_exportRowSamples.ContainsKey(parameterValueLog.ToolParameterName))
                {
                    ParameterValueSample sample = _exportRowSamples[parameterValueLog.ToolParameterName];

                    if (IsSampleTimeGreaterThanExistingRowSamples(sample.Time))
                    {
                        AddEmptyCells(exportRow, parameterValueLog.ExportIncludesValueNames ? 3 : 2); 
                    }
                    else         
                    {
                        HtmlTableCell tableCell = new HtmlTableCell();
                        // Times are seconds since the buffer's original start rather than since
                        // the export start, so a sample 2.5 s after the original start shows "2.5"
                        // whatever startTime is.
                        var timeDiff = sample.Time - _dataLogBuffer.OriginalStartTime;
                        tableCell.Controls.Add(new LiteralControl(timeDiff.TotalSeconds.ToString()));
                        exportRow.Cells.Add(tableCell);

                        tableCell = new HtmlTableCell();
                        tableCell.Controls.Add(new LiteralControl(sample.Value.ToString()));
                        exportRow.Cells.Add(tableCell);

                        if (parameterValueLog.ExportIncludesValueNames)
                        {
                            tableCell = new HtmlTableCell();
                            tableCell.Controls.Add(new LiteralControl(parameterValueLog.GetValueName(sample.Value)));
                            exportRow.Cells.Add(tableCell);
                        }
                        _exportRowSamples.Remove(parameterValueLog.ToolParameterName);
                    }
                }
                else
                {
                    AddEmptyCells(exportRow, parameterValueLog.ExportIncludesValueNames ? 3 : 2); 
                }
            }

            // A row is added only when there is at least one log, since empty cells are still
            // cells.
            if (exportRow.Cells.Count > 0)
                _exportTable.Rows.Add(exportRow);
        }

        /// <summary>
        /// The comparison is strict, so samples with equal timestamps share a row.
        /// </summary>
        private bool IsSampleTimeGreaterThanExistingRowSamples(DateTime sampleTime)
        {
            foreach (ParameterValueSample existingSample in _exportRowSamples.Values)
            {
                if (sampleTime > existingSample.Time)
                    return true;
            }
            return false;
        }

        private void AddEmptyCells(HtmlTableRow tableRow, int count)
        {
            for (int x = 0; x < count; x++)
            {
                tableRow.Cells.Add(new HtmlTableCell());
            }
        }

        #endregion
    }
}
