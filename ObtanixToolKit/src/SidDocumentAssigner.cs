/*
 * Links each designed device application in a tool document to the SID document whose
 * specification matches its own. A BackgroundWorker does the search while a progress window is
 * shown. The worker reports each result through ReportProgress, and the assignment to the device
 * is made in ProgressChanged. On completion the window closes, and the user is warned if any
 * device got no SID or the worker failed. AssignSidDocuments must be called before a run; it
 * stores the owner, interaction and document the handlers use.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit
{
    public class SidDocumentAssigner
    {
        private readonly IServiceProvider _serviceProvider;
        private ToolDocument _toolDocument;
        private Window _owner;
        private IUserInteraction _userInteraction;
        private ProgressView _progressView;
        private ProgressViewModel _progressViewModel;
        private BackgroundWorker _assignSidBackgroundWorker;
        /// <summary>
        /// Carries one result from the worker to the ProgressChanged handler; a null SidDoc means
        /// no match was found.
        /// </summary>
        internal struct AssignSidProgressState
        {
            internal DesignedDeviceApplication DeviceApp;
            internal ISidDocument SidDoc;
            internal AssignSidProgressState(DesignedDeviceApplication deviceApp, ISidDocument sidDoc)
            {
                DeviceApp = deviceApp;
                SidDoc = sidDoc;
            }
        }

        public SidDocumentAssigner(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
            InitializeComponent();
        }

        /// <summary>
        /// Returns false without starting when a run is still in progress, and true once a new run
        /// has started.
        /// </summary>
        public bool AssignSidDocuments(Window owner, IUserInteraction userInteraction, ToolDocument toolDocument)
        {
            _owner = owner;
            _userInteraction = userInteraction;
            _toolDocument = toolDocument;
            if (_assignSidBackgroundWorker.IsBusy)
            {
                return false;
            }
            ShowProgressDialog();
            // The dialog is shown before the worker starts so the first progress report has a view
            // model to update.
            _assignSidBackgroundWorker.RunWorkerAsync();

            return true;
        }

        private void InitializeComponent()
        {
            _assignSidBackgroundWorker = new BackgroundWorker();
            _assignSidBackgroundWorker.WorkerReportsProgress = true;
            _assignSidBackgroundWorker.WorkerSupportsCancellation = true;
            _assignSidBackgroundWorker.DoWork += _assignSidBackgroundWorker_DoWork;
            _assignSidBackgroundWorker.RunWorkerCompleted += _assignSidBackgroundWorker_RunWorkerCompleted;
            _assignSidBackgroundWorker.ProgressChanged += _assignSidBackgroundWorker_ProgressChanged;
        }

        /// <summary>
        /// The SID is not set on the device here. It goes out as progress state, and even a null
        /// result is reported so the progress counter still moves. Returns false when nothing
        /// matched.
        /// </summary>
        private bool AssignSidDocument(List<ISidDocument> compatibleSidFiles, DesignedDeviceApplication designedDevice)
        {
            // Find the SID that's compatible                    
            ISidDocument sidDocument = GetCompatibleSid(compatibleSidFiles, designedDevice.Specification);
            AssignSidProgressState state = new AssignSidProgressState(designedDevice, sidDocument);
            _assignSidBackgroundWorker.ReportProgress(1, state);
            return sidDocument != null;
        }

        /// <summary>
        /// For the purposes of this tool to be able to open older SIDs, we don't want to throw an exception if a Tool is
        /// set past the point where the SID specification ends
        /// </summary>
        private ISidDocument GetCompatibleSid(List<ISidDocument> sids, string specification)
        {
            // The first SID whose specification string equals the device's exactly wins; there is
            // no version range matching.
            foreach (ISidDocument sidDocument in sids)
            {
                if (sidDocument.Specification.Equals(specification))
                {
                    return sidDocument;
                }
            }
            return null;
        }

        private void _assignSidBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            bool failedToFindSid = false;
            string[] associatedSidSpecifications = _toolDocument.AssociatedSidSpecifications;
            var sidDocumentProvider = (ISidDocumentProvider)_serviceProvider.GetService(typeof(ISidDocumentProvider));
            // The provider is looked up on each run, so every run uses the service provider's
            // current SID documents.
            List<ISidDocument> compatibleSidFiles = sidDocumentProvider.GetFirstCompatibleSidDocuments(associatedSidSpecifications);
            // Assign SID to device apps
            foreach (DesignedDeviceApplication designedDevice in _toolDocument.DeviceApplications)
            {
                if (!AssignSidDocument(compatibleSidFiles, designedDevice))
                {
                    failedToFindSid = true;
                }
            }
            // Assign SID to settings views
            foreach (Settings.SettingsView settingsView in _toolDocument.SettingsViews)
            {
                // Only the first device application of each settings view is given a SID, which
                // means each view must hold at least one.
                if (!AssignSidDocument(compatibleSidFiles, settingsView.DeviceApplications[0]))
                {
                    failedToFindSid = true;
                }
            }
            // True means at least one lookup found no SID, which triggers the warning on
            // completion.
            e.Result = failedToFindSid;
        }

        private void _assignSidBackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // The text is set before PerformStep, so it shows the count before this step is taken.
            _progressViewModel.ProgressText = _progressViewModel.ProgressValue + " of " + _progressViewModel.ProgressMaximum;
            _progressViewModel.PerformStep();
            if (e.UserState != null)
            {
                var state = (AssignSidProgressState) e.UserState;
                // BackgroundWorker raises ProgressChanged on the thread that started it, so the
                // device object is only changed on that thread, never from inside DoWork.
                state.DeviceApp.SidDocument = state.SidDoc;

            }
        }

        private void _assignSidBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            _progressView.Close();
            // e.Error is checked first because reading e.Result after a worker exception throws;
            // the || stops before reaching it.
            if (e.Error != null || (bool)e.Result)
            {
                _userInteraction.WarnUser(null, "One or more SID files referenced by the tool could not be found. Some editing functions may not be available.\n\n" +
                                                "Try changing the SID Files search path or reassociate the devices in the tool.");
            }
        }

        private void ShowProgressDialog()
        {
            _progressView = new ProgressView();
            _progressViewModel = new ProgressViewModel();
            _progressViewModel.MessageText = "Searching for tool specifications. Please wait...";
            // The maximum is one step for each AssignSidDocument call; for example, three device
            // applications and two settings views give 5.
            _progressViewModel.ProgressMaximum = _toolDocument.DeviceApplications.Count + _toolDocument.SettingsViews.Count;
            _progressViewModel.IsIndeterminate = true;
            _progressView.DataContext = _progressViewModel;
            _progressView.Topmost = true;
            _progressView.Owner = _owner;
            _progressView.Show();
        }
    }
}
