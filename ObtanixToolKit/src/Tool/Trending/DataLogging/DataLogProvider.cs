using System;

using Obtanix.DataAccess;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool.Trending.DataLogging
{
    /// <summary>
    /// Interface with the data logs
    /// </summary>
    public class DataLogProvider : IDisposable
    {
        #region Fields

        /// <summary>
        /// The tool document
        /// </summary>
        private readonly ToolDocument _toolDocument;

        /// <summary>
        /// Stores Data Logs
        /// </summary>
        private readonly IDataLogStore _dataLogStore;

        /// <summary>
        /// Parameter document user registry
        /// </summary>
        private readonly ParameterDocumentUserRegistry _trendLogParameterDocumentUserRegistry;

        /// <summary>
        /// Callback to invoke whenever logging to file starts or stops.
        /// </summary>
        private readonly Action<DataLog.LoggingState> _loggingChanged;
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="DataLogProvider"/> class.
        /// </summary>
        /// <param name="toolDocument">The tool document.</param>
        /// <param name="dataLogStore">The data log store.</param>
        /// <param name="networkProvider">The network provider.</param>
        /// <param name="loggingChanged">Callback to invoke whenever logging to file starts or stops.</param>
        public DataLogProvider(ToolDocument toolDocument, IDataLogStore dataLogStore, INetworkProvider networkProvider, Action<DataLog.LoggingState> loggingChanged)
        {
            _toolDocument = toolDocument;
            _dataLogStore = dataLogStore;

            _trendLogParameterDocumentUserRegistry = new ParameterDocumentUserRegistry(networkProvider);
            _loggingChanged = loggingChanged;

            _toolDocument.CurrentOnlineViewChanging += CurrentOnlineViewChanging;
            _toolDocument.CurrentOnlineViewChanged += CurrentOnlineViewChanged;

            CurrentOnlineViewChanged(_toolDocument.CurrentOnlineView);
        }

        #region Public methods

        /// <summary>
        /// Releases all resources used by the DataLogProvider.
        /// Invoked when changes databases or disconnect from ECM
        /// </summary>
        public void Dispose()
        {
            foreach (DataLog dataLog in _dataLogStore.DataLogs)
            {
                dataLog.Deactivate();
            }

            _trendLogParameterDocumentUserRegistry.ClearListeners();
            _trendLogParameterDocumentUserRegistry.Dispose();

            _toolDocument.CurrentOnlineViewChanged -= CurrentOnlineViewChanged;
            _toolDocument.CurrentOnlineViewChanging -= CurrentOnlineViewChanging;
        }

        /// <summary>
        /// Activates a data log
        /// </summary>
        /// <param name="dataLog">Data log to activate</param>
        public void Activate(DataLog dataLog)
        {
            dataLog.Activate(_trendLogParameterDocumentUserRegistry, _trendLogParameterDocumentUserRegistry.NetworkProvider);
            dataLog.IsFileNameChangeAllowed = IsFileNameChangeAllowed;
            dataLog.LoggingStateChanged += LoggingStateChanged;            
        }

        /// <summary>
        /// Adds a DataLog and activates it
        /// </summary>
        /// <param name="dataLog">Data log to add and activate</param>
        public void AddAndActivateDataLog(DataLog dataLog)
        {
            _dataLogStore.Add(dataLog);
            Activate(dataLog);
        }

        /// <summary>
        /// Removes a data log
        /// </summary>
        /// <param name="dataLog">Data log to remove</param>
        public void RemoveDataLog(DataLog dataLog)
        {
            _dataLogStore.Remove(dataLog);
        }

        #endregion

        #region Event handlers for document

        /// <summary>
        /// Handler for current online view changing event
        /// </summary>
        /// <param name="view">Current view</param>
        private void CurrentOnlineViewChanging(BaseView view)
        {
            if (view == null)
            {
                return;
            }

            var onlineView = (OnlineView)view;

            foreach (DataLog dataLog in _dataLogStore.DataLogs)
            {
                dataLog.LoggingStateChanged -= LoggingStateChanged;
                dataLog.IsFileNameChangeAllowed = null;
                dataLog.Deactivate();
            }

            onlineView.DataLogProvider = null; // Clear old references

        }

        /// <summary>
        /// Handler for current online view changed event
        /// </summary>
        /// <param name="view">Current view</param>
        private void CurrentOnlineViewChanged(BaseView view)
        {
            if (view == null)
            {
                return;
            }

            var onlineView = (OnlineView)view;
            onlineView.DataLogProvider = this;
        }

        #endregion

        #region Event handlers for DataLog


        /// <summary>
        /// Returns whether or not a data log's file name can be changed to the given name.
        /// </summary>
        /// <param name="dataLog">data log on which to check the name change.</param>
        /// <param name="newFileName">file name to check</param>
        /// <returns>True if a DataLog can use the new file name.</returns>
        private bool IsFileNameChangeAllowed(DataLog dataLog, string newFileName)
        {
            return _dataLogStore.AllowDataLogFileNameChange(dataLog, newFileName);
        }

        /// <summary>
        /// Updates the indicator when data logging state changes. True if any logger is logging to a file.
        /// </summary>
        private void LoggingStateChanged(DataLog.LoggingState loggingState)
        {
            DataLog.LoggingState logState = DataLog.LoggingState.NotLogging;

            foreach (DataLog dataLog in _dataLogStore.DataLogs)
            {
                switch (dataLog.State)
                {
                    case DataLog.LoggingState.ToFile:
                        logState = DataLog.LoggingState.ToFile;
                        break;

                    case DataLog.LoggingState.Error:
                        NotifyLoggingToFileChanged(DataLog.LoggingState.Error);
                        return;
                }
            }
            NotifyLoggingToFileChanged(logState);
        }
        #endregion

        /// <summary>
        /// Notifies interested parties that the logging to file state changed.
        /// </summary>
        /// <param name="loggingState">log state change.</param>
        private void NotifyLoggingToFileChanged(DataLog.LoggingState loggingState)
        {
            if (_loggingChanged != null)
            {
                _loggingChanged(loggingState);
            }
        }
    }
}
