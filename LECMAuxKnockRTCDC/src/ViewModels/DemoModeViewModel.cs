/*
 * Runs a demo mode in which cylinder pressure waveforms are edited locally and the selected one
 * can be sent to the control over XCP. One observable waveform list is the single source. Its
 * change handler keeps matching list, chart and table view models in step, so every add or remove
 * must go through that list. Waveforms come from built-in resources when the RTCDC data interface
 * turns active, from a cached user file, from a loaded .mat record log, or from the add and
 * duplicate commands. A 500 ms dispatcher timer polls the connection and the demo data interface,
 * sets IsDemoModeAvailable, and syncs the control's demo-enable flag and watchdog on a worker
 * task.
 */
using ObdaFen.Common.Commands;
using ObdaFen.Common.Extensions;
using ObdaFen.Protocols.Xcp;
using ObdaFen.Protocols.Xcp.Commands;
using LECMAuxPlatform.Core.Enumerations;
using LECMAuxPlatform.Core.Interfaces;
using LECMAuxPlatform.Core.Models;
using LECMAuxPlatform.Core.ViewModels;
using LECMAuxPlatform.Core.Views;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace LECMAuxKnockRTCDC.ViewModels
{
    /// <summary>
    /// Exposes commands, selection and filter settings for binding, and raises PropertyChanged
    /// through UpdateProperty.
    /// </summary>
    public sealed class DemoModeViewModel : INotifyPropertyChanged
    {
        #region --- Members ---

        private AppCacheManagerViewModel mAppCacheManagerViewModel;
        private LECMAuxCANConnectionViewModel mAux;
        private UserNotificationListViewModel mUserNotificationListViewModel;
        private PressureWaveformScalingRibbonViewModel mPressureScalingRibbonViewModel;
        /// <summary>
        /// Master waveform list. The three view model collections below are built only from its
        /// CollectionChanged events, so adding or removing elsewhere would put them out of step.
        /// </summary>
        private ObservableCollection<PressureWaveform> mPressureWaveforms;
        private ObservableCollection<PressureWaveformListViewModel> mPressureWaveformListViewModels;
        private ObservableCollection<PressureWaveformChartViewModel> mPressureWaveformChartViewModels;
        private ObservableCollection<PressureWaveformTableViewModel> mPressureWaveformTableViewModels;
        /// <summary>
        /// The selected list, chart and table view models are not stored. Their getters look them
        /// up from this field on each read.
        /// </summary>
        private PressureWaveform mSelectedPressureWaveform;
        private RTCDCDataRecordLog mDataRecordLog;
        private bool mEnableFilter;
        /// <summary>
        /// Two-element array with the filter start angle at index 0 and the stop angle at index 1.
        /// </summary>
        private double[] mFilterAngles;
        private DemoModeDownloadState mDownloadState;
        private System.Windows.Threading.DispatcherTimer mBackgroundTimer;
        private bool mIsDemoModeActive;
        /// <summary>
        /// Captured in the constructor and used to post property changes from the worker task back
        /// to the UI thread. The constructor must therefore run on a thread that has a
        /// synchronization context.
        /// </summary>
        private SynchronizationContext mUIContext;
        /// <summary>
        /// Holds 0 when no status request is running and 1 while one is. Interlocked calls read and
        /// write it so that timer ticks do not overlap a request.
        /// </summary>
        private int mUpdateLock;
        private bool mIsDemoModeAvailable;
        private ICommand mAddPressureWaveformCommand;
        private ICommand mLoadDataRecordLogCommand;
        private ICommand mInsertPressureWaveformFromDataRecordLogCommand;
        private ICommand mDuplicatePressureWaveformCommand;
        private ICommand mDeletePressureWaveformCommand;
        private ICommand mDownloadWaveformToControlCommand;
        private ICommand mAddNoiseToWaveformCommand;
        private ICommand mSaveUserWaveformsCommand;
        private ICommand mLoadUserWaveformsCommand;

        #endregion

        #region --- Commands ---

        public ICommand AddPressureWaveformCommand
        { get { return mAddPressureWaveformCommand; } }

        public ICommand DeletePressureWaveformCommand
        { get { return mDeletePressureWaveformCommand; } }

        public ICommand DuplicatePressureWaveformCommand
        { get { return mDuplicatePressureWaveformCommand; } }

        public ICommand DownloadWaveformToControlCommand
        { get { return mDownloadWaveformToControlCommand; } }

        public ICommand AddNoiseToWaveformCommand
        { get { return mAddNoiseToWaveformCommand; } }

        public ICommand LoadDataRecordLogCommand
        { get { return mLoadDataRecordLogCommand; } }

        public ICommand InsertPressureWaveformFromDataRecordLogCommand
        { get { return mInsertPressureWaveformFromDataRecordLogCommand; } }

        public ICommand SaveUserWaveformsCommand
        { get { return mSaveUserWaveformsCommand; } }

        public ICommand LoadUserWaveformsCommand
        { get { return mLoadUserWaveformsCommand; } }

        #endregion

        #region ---Properties---

        public IEnumerable<PressureWaveform> PressureWaveforms
        { get { return mPressureWaveforms; } }

        public IEnumerable<PressureWaveformListViewModel> PressureWaveformListViewModels
        { get { return mPressureWaveformListViewModels; } }

        public IEnumerable<PressureWaveformChartViewModel> PressureWaveformChartViewModels
        { get { return mPressureWaveformChartViewModels; } }

        public IEnumerable<PressureWaveformTableViewModel> PressureWaveformTableViewModels
        { get { return mPressureWaveformTableViewModels; } }

        /// <summary>
        /// The three derived selections are computed from this field, so the setter raises change
        /// notifications for them as well.
        /// </summary>
        public PressureWaveform SelectedPressureWaveform
        {
            get { return mSelectedPressureWaveform; }
            set
            {
                mSelectedPressureWaveform = value;
                UpdateProperty("SelectedPressureWaveform");
                UpdateProperty("SelectedPressureWaveformListViewModel");
                UpdateProperty("SelectedPressureWaveformChartViewModel");
                UpdateProperty("SelectedPressureWaveformTableViewModel");
            }
        }

        /// <summary>
        /// The setter maps a list view model back to its waveform. Null clears the selection, and a
        /// value not found in the collection leaves the selection unchanged.
        /// </summary>
        public PressureWaveformListViewModel SelectedPressureWaveformListViewModel
        {
            get { return mPressureWaveformListViewModels.FirstOrDefault(x => x.Waveform == mSelectedPressureWaveform); }
            set
            {
                if (value == null)
                {
                    SelectedPressureWaveform = null;
                }
                else
                {
                    foreach (var lvm in mPressureWaveformListViewModels)
                    {
                        if (lvm == value)
                        {
                            SelectedPressureWaveform = lvm.Waveform;
                            break;
                        }
                    }
                }
            }
        }

        public PressureWaveformChartViewModel SelectedPressureWaveformChartViewModel
        { get { return mPressureWaveformChartViewModels.FirstOrDefault(x => x.Waveform == mSelectedPressureWaveform); } }

        public PressureWaveformTableViewModel SelectedPressureWaveformTableViewModel
        { get { return mPressureWaveformTableViewModels.FirstOrDefault(x => x.Waveform == mSelectedPressureWaveform); } }

        public PressureWaveformScalingRibbonViewModel PressureSensorScalingRibbonViewModel
        { get { return mPressureScalingRibbonViewModel; } }

        public DemoModeDownloadState DownloadState
        {
            get { return mDownloadState; }
            private set
            {
                mDownloadState = value;
                UpdateProperty("DownloadState");
            }
        }

        /// <summary>
        /// The setter pushes to the tables every time, so switching the filter off also clears it
        /// on each table view model.
        /// </summary>
        public bool EnableFilter
        {
            get { return mEnableFilter; }
            set
            {
                mEnableFilter = value;
                UpdateFilter();
                UpdateProperty("EnableFilter");
            }
        }

        /// <summary>
        /// The angle reaches the tables only while the filter is enabled. Otherwise it is stored
        /// and applied the next time EnableFilter is set.
        /// </summary>
        public double FilterStartAngle
        {
            get { return mFilterAngles[0]; }
            set
            {
                mFilterAngles[0] = value;

                if (EnableFilter)
                {
                    UpdateFilter();
                }

                UpdateProperty("FilterStartAngle");
            }
        }

        public double FilterStopAngle
        {
            get { return mFilterAngles[1]; }
            set
            {
                mFilterAngles[1] = value;

                if (EnableFilter)
                {
                    UpdateFilter();
                }

                UpdateProperty("FilterStopAngle");
            }
        }

        /// <summary>
        /// Holds the local wish for demo mode. The background request sends it to the control, and
        /// it is set back to the control's value if that send fails.
        /// </summary>
        public bool IsDemoModeActive
        {
            get { return mIsDemoModeActive; }
            set
            {
                mIsDemoModeActive = value;
                UpdateProperty("IsDemoModeActive");
            }
        }

        /// <summary>
        /// Set only by the background timer, from the connection state and the demo data interface
        /// status.
        /// </summary>
        public bool IsDemoModeAvailable
        {
            get { return mIsDemoModeAvailable; }
            private set
            {
                mIsDemoModeAvailable = value;
                UpdateProperty("IsDemoModeAvailable");
            }
        }

        /// <summary>
        /// Holds the .mat log loaded by LoadDataRecordLogCommand. Its records feed
        /// InsertPressureWaveformFromDataRecordLogCommand, and it is set to null when a load fails.
        /// </summary>
        public RTCDCDataRecordLog DataRecordLog
        {
            get { return mDataRecordLog; }
            set
            {
                mDataRecordLog = value;
                UpdateProperty("DataRecordLog");
            }
        }

        #endregion

        #region --- Constructors ---

        public DemoModeViewModel(LECMAuxCANConnectionViewModel connectionViewModel, UserNotificationListViewModel userNotificationListViewModel, AppCacheManagerViewModel appCacheManagerViewModel)
        {
            mUIContext = SynchronizationContext.Current;
            mAux = connectionViewModel;
            mAppCacheManagerViewModel = appCacheManagerViewModel;
            // Default waveforms are loaded and crank angles refreshed whenever this interface
            // reports a status change.
            mAux.RTCDCDataInterface.DataInterfaceStatusChanged += OnRTCDCDataInterfaceStatusChanged;
            mUserNotificationListViewModel = userNotificationListViewModel;
            mPressureScalingRibbonViewModel = new PressureWaveformScalingRibbonViewModel(new PressureWaveformScaling());
            mDownloadState = DemoModeDownloadState.Inactive;
            // The default range runs from -360 to 360, a 720-degree span.
            mFilterAngles = new double[] { -360.0, 360.0 };
            mEnableFilter = false;
            mPressureWaveforms = new ObservableCollection<PressureWaveform>();
            // The handler is subscribed before any waveform is added, so every waveform gets its
            // list, chart and table view models.
            mPressureWaveforms.CollectionChanged += OnPressureWaveformsCollectionChanged;
            mPressureWaveformListViewModels = new ObservableCollection<PressureWaveformListViewModel>();
            mPressureWaveformChartViewModels = new ObservableCollection<PressureWaveformChartViewModel>();
            mPressureWaveformTableViewModels = new ObservableCollection<PressureWaveformTableViewModel>();
            // Each command pairs an execute method with a can-execute check defined below.
            mAddPressureWaveformCommand = new RelayCommand(ExecuteAddPressureWaveformCommand, CanExecuteAddPressureWaveformCommand);
            mDeletePressureWaveformCommand = new RelayCommand(ExecuteDeletePressureWaveformCommand, CanExecuteDeletePressureWaveformCommand);
            mDuplicatePressureWaveformCommand = new RelayCommand(ExecuteDuplicatePressureWaveformCommand, CanExecuteDuplicatePressureWaveformCommand);
            mDownloadWaveformToControlCommand = new RelayCommand(ExecuteDownloadWaveformToControlCommand, CanExecuteDownloadWaveformToControlCommand);
            mAddNoiseToWaveformCommand = new RelayCommand(ExecuteAddNoiseToWaveformCommand, CanExecuteAddNoiseToWaveformCommand);
            mLoadDataRecordLogCommand = new RelayCommand(ExecuteLoadDataRecordLogCommand, CanExecuteLoadDataRecordLogCommand);
            mInsertPressureWaveformFromDataRecordLogCommand = new RelayCommand(ExecuteInsertPressureWaveformFromDataRecordLog, CanExecuteInsertPressureWaveformFromDataRecordLog);
            mSaveUserWaveformsCommand = new RelayCommand(ExecuteSaveUserWaveformsCommand, CanExecuteSaveUserWaveformsCommand);
            mLoadUserWaveformsCommand = new RelayCommand(ExecuteLoadUserWaveformsCommand, CanExecuteLoadUserWaveformsCommand);

            // Setup updater timer
            mBackgroundTimer = new System.Windows.Threading.DispatcherTimer(TimeSpan.FromMilliseconds(500.0), System.Windows.Threading.DispatcherPriority.Background, OnBackgroundTimerEvent, System.Windows.Threading.Dispatcher.CurrentDispatcher)
            {
                IsEnabled = true
            };

            // Set is demo mode available to false initially.  The background timer will
            // update it when the demo data interface is available
            IsDemoModeAvailable = false;
        }

        #endregion

        #region --- Event Handlers ---

        /// <summary>
        /// Runs on the dispatcher every 500 ms. It is async void so that it can await the worker
        /// task without blocking the UI thread.
        /// </summary>
        private async void OnBackgroundTimerEvent(object sender, EventArgs e)
        {
            // Demo mode counts as available only while the connection is up and the demo data
            // interface is ACTIVE. Losing either one clears it in the else branch.
            if (mAux.Connection.IsConnected && mAux.RTCDCDemoDataInterface.DataInterfaceStatus == DataInterfaceStatus.ACTIVE)
            {
                if (!IsDemoModeAvailable)
                {
                    IsDemoModeAvailable = true;
                }

                // Lock needed to prevent next background cycle
                if (Interlocked.CompareExchange(ref mUpdateLock, 1, 0) == 0)
                {
                    // If a request outlasts a tick, the lock makes later ticks skip it. For
                    // example, a 1.2 s request starting at 0 ms causes the ticks at 500 and 1000
                    // ms to do nothing.
                    await RequestStatusUpdateFromControl();
                    Interlocked.Exchange(ref mUpdateLock, 0);
                }
            }
            else if (IsDemoModeAvailable)
            {
                IsDemoModeAvailable = false;
            }
        }

        /// <summary>
        /// Reacts to any status change, not only a change to ACTIVE. When the interface is no
        /// longer active, each waveform's crank angle is set to null.
        /// </summary>
        private void OnRTCDCDataInterfaceStatusChanged(object sender, EventArgs e)
        {
            if (mAux.RTCDCDataInterface.DataInterfaceStatus == DataInterfaceStatus.ACTIVE)
            {
                // Can run on each reactivation. Resource waveforms already present are matched by
                // name and refreshed, not added twice.
                AddDefaultWaveforms();
            }

            foreach (var waveform in mPressureWaveforms)
            {
                UpdateCrankAngle(waveform);
            }
        }

        #endregion

        #region --- Private Methods ---

        /// <summary>
        /// Each resource item gives a name (Item1), a second constructor argument (Item2) and bar
        /// values (Item3). Bars are scaled with a fresh default scaling, not the ribbon's. A user
        /// waveform that shares a resource name is overwritten and becomes read-only, which blocks
        /// delete and noise and leaves it out of saves.
        /// </summary>
        private void AddDefaultWaveforms()
        {
            PressureWaveformScaling defaultScaling = new PressureWaveformScaling();
            foreach (var item in PressureWaveform.LoadFromResources())
            {
                var waveform = mPressureWaveforms.FirstOrDefault(x => x.Name == item.Item1);
                if (waveform != null)
                {
                    waveform.UpdateBar(item.Item3, defaultScaling);
                }
                else
                {
                    waveform = new PressureWaveform(item.Item1, item.Item2);
                    waveform.UpdateBar(item.Item3, defaultScaling);
                    mPressureWaveforms.Add(waveform);
                }

                waveform.IsReadOnly = true;
            }
        }

        /// <summary>
        /// Gives the waveform the data interface's full-cycle crank angle vector, converted with
        /// Convert&lt;double, float&gt;. It clears the angle when the interface is inactive or has
        /// no vector.
        /// </summary>
        private void UpdateCrankAngle(PressureWaveform waveform)
        {
            if (mAux.RTCDCDataInterface.DataInterfaceStatus == DataInterfaceStatus.ACTIVE &&
                mAux.RTCDCDataInterface.FullCycleCrankAngleVector != null)
            {
                waveform.SetCrankAngle(mAux.RTCDCDataInterface.FullCycleCrankAngleVector.Convert<double, float>());
            }
            else
            {
                waveform.SetCrankAngle(null);
            }
        }

        /// <summary>
        /// Keeps the list, chart and table collections mirroring mPressureWaveforms. Removals are
        /// applied before additions, so a Replace action is handled as a remove plus an add.
        /// </summary>
        private void OnPressureWaveformsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Reset carries no item lists, so all three mirrors are cleared at once.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                mPressureWaveformListViewModels.Clear();
                mPressureWaveformChartViewModels.Clear();
                mPressureWaveformTableViewModels.Clear();
                return;
            }

            // Remove first
            if (e.OldItems != null)
            {
                foreach (PressureWaveform waveform in e.OldItems)
                {
                    // Matches view models to the removed waveform through their Waveform property.
                    // Each is copied to an array first so that removing from the collection does
                    // not disturb the query.
                    var listViewModels = mPressureWaveformListViewModels.Where(x => x.Waveform == waveform)?.ToArray();
                    if (listViewModels != null && listViewModels.Count() > 0)
                    {
                        foreach (var subModel in listViewModels)
                        {
                            mPressureWaveformListViewModels.Remove(subModel);
                        }
                    }

                    var chartViewModels = mPressureWaveformChartViewModels.Where(x => x.Waveform == waveform)?.ToArray();
                    if (chartViewModels != null && chartViewModels.Count() > 0)
                    {
                        foreach (var subModel in chartViewModels)
                        {
                            mPressureWaveformChartViewModels.Remove(subModel);
                        }
                    }

                    var tableViewModels = mPressureWaveformTableViewModels.Where(x => x.Waveform == waveform)?.ToArray();
                    if (tableViewModels != null && tableViewModels.Count() > 0)
                    {
                        foreach (var subModel in tableViewModels)
                        {
                            mPressureWaveformTableViewModels.Remove(subModel);
                        }
                    }
                }
            }

            // Add new items
            if (e.NewItems != null)
            {
                foreach (PressureWaveform waveform in e.NewItems)
                {
                    // New waveforms get crank angles before their view models are built.
                    UpdateCrankAngle(waveform);
                    mPressureWaveformListViewModels.Add(new PressureWaveformListViewModel(waveform));
                    mPressureWaveformChartViewModels.Add(new PressureWaveformChartViewModel(waveform));
                    // Table view models share the ribbon's scaling object, unlike the list and
                    // chart view models.
                    mPressureWaveformTableViewModels.Add(new PressureWaveformTableViewModel(waveform, mPressureScalingRibbonViewModel.Scaling));
                }
            }
        }

        /// <summary>
        /// Queues the work on the current dispatcher at Background priority. The angles are read
        /// when the queued action runs, not when it is queued.
        /// </summary>
        async private void UpdateFilter()
        {
            await System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(
                        new Action(() =>
                        {
                            foreach (var waveform in mPressureWaveformTableViewModels)
                            {
                                // Each table is disabled first and re-enabled last, so it sees the
                                // enable flag change only after both angles have been set.
                                waveform.EnableFilter = false;
                                waveform.FilterStartAngle = FilterStartAngle;
                                waveform.FilterStopAngle = FilterStopAngle;
                                waveform.EnableFilter = EnableFilter;
                            }

                        }), System.Windows.Threading.DispatcherPriority.Background, null);
        }

        #endregion

        #region --- Private Methods: Commands ---

        /// <summary>
        /// CanExecuteAddPressureWaveformCommand has already required a non-blank string name.
        /// </summary>
        private void ExecuteAddPressureWaveformCommand(object parameter)
        {
            string name = parameter as string;
            mPressureWaveforms.Add(new PressureWaveform(name));
        }

        private bool CanExecuteAddPressureWaveformCommand(object parameter)
        {
            return !string.IsNullOrWhiteSpace(parameter as string);
        }

        /// <summary>
        /// CanExecuteDeletePressureWaveformCommand rejects read-only waveforms, so resource
        /// defaults cannot be removed here.
        /// </summary>
        private void ExecuteDeletePressureWaveformCommand(object parameter)
        {
            var waveform = parameter as PressureWaveform;
            if (waveform != null)
            {
                mPressureWaveforms.Remove(waveform);
            }
        }

        private bool CanExecuteDeletePressureWaveformCommand(object parameter)
        {
            return parameter is PressureWaveform && !((PressureWaveform)parameter).IsReadOnly;
        }

        /// <summary>
        /// The copy keeps the same name. Later name-based merges, such as loading user waveforms,
        /// update only the first waveform with that name.
        /// </summary>
        private void ExecuteDuplicatePressureWaveformCommand(object parameter)
        {
            var waveform = parameter as PressureWaveform;
            if (waveform != null)
            {
                PressureWaveform newWaveform = new PressureWaveform(waveform.Name);
                UpdateCrankAngle(newWaveform);
                // Copies the source's bar values, rescaled with the ribbon's current scaling.
                newWaveform.UpdateBar(waveform.Bar, mPressureScalingRibbonViewModel.Scaling);
                mPressureWaveforms.Add(newWaveform);
            }
        }

        private bool CanExecuteDuplicatePressureWaveformCommand(object parameter)
        {
            return parameter is PressureWaveform;
        }

        /// <summary>
        /// A download needs a selected waveform, demo mode switched on locally, a live connection,
        /// no download already running, no application identifier conflict and an ACTIVE RTCDC data
        /// interface.
        /// </summary>
        private bool CanExecuteDownloadWaveformToControlCommand(object parameter)
        {
            return SelectedPressureWaveform != null &&
                   mIsDemoModeActive &&
                   mAux.Connection.IsConnected &&
                   DownloadState != DemoModeDownloadState.Downloading &&
                   mAux.Model.IsApplicationIdentifierConflicted == false &&
                   mAux.RTCDCDataInterface.DataInterfaceStatus == DataInterfaceStatus.ACTIVE;
        }

        /// <summary>
        /// Setting Downloading first makes the can-execute check fail, which blocks a second
        /// download while this one runs. A false result becomes Failed and adds an error
        /// notification.
        /// </summary>
        private async void ExecuteDownloadWaveformToControlCommand(object parameter)
        {
            DownloadState = DemoModeDownloadState.Downloading;
            bool result = await DownloadWaveformToControl();
            DownloadState = result ? DemoModeDownloadState.DownloadComplete : DemoModeDownloadState.Failed;

            if (DownloadState == DemoModeDownloadState.Failed)
            {
                mUserNotificationListViewModel.AddNotification(new UserNotificationViewModel(new UserNotificationModel(UserNotificationType.Error, "Download Failed", "Selected waveform failed to download to the control."), null));
            }
        }

        private bool CanExecuteAddNoiseToWaveformCommand(object parameter)
        {
            return SelectedPressureWaveform != null && !SelectedPressureWaveform.IsReadOnly && parameter is PressureWaveformNoise;
        }

        /// <summary>
        /// Adds one noise sample to each point whose crank angle lies within StartAngle and
        /// StopAngle, both ends included. For example, with a range of 10 to 20 and angles 9.5, 10,
        /// 15, 20 and 20.5, three points change and GetNextNoiseSample is called three times.
        /// </summary>
        private void ExecuteAddNoiseToWaveformCommand(object parameter)
        {
            var noise = parameter as PressureWaveformNoise;
            if (SelectedPressureWaveform != null && !SelectedPressureWaveform.IsReadOnly && noise != null)
            {
                for (int i = 0; i < SelectedPressureWaveform.Count; ++i)
                {
                    if (SelectedPressureWaveform.CrankAngle.ElementAt(i) >= noise.StartAngle && SelectedPressureWaveform.CrankAngle.ElementAt(i) <= noise.StopAngle)
                    {
                        var pressure = SelectedPressureWaveform.Bar.ElementAt(i) + noise.GetNextNoiseSample();
                        SelectedPressureWaveform.UpdateBar(i, pressure, PressureSensorScalingRibbonViewModel.Scaling);
                    }
                }
            }
        }

        private bool CanExecuteLoadDataRecordLogCommand(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Any exception, whether from the dialog or from ReadFromFile, shows a message and clears
        /// DataRecordLog. Cancelling the dialog leaves the current log in place.
        /// </summary>
        private void ExecuteLoadDataRecordLogCommand(object parameter)
        {
            try
            {
                var dialog = new OpenFileDialog
                {
                    Title = "Load Save *.mat File",
                    Filter = "Recorder File (*.mat) | *.mat",
                    CheckFileExists = true,
                    Multiselect = false
                };

                // ShowDialog returns a nullable bool, so only an explicit true loads the file.
                if (dialog.ShowDialog() == true)
                {
                    DataRecordLog = RTCDCDataRecordLog.ReadFromFile(dialog.FileName);
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(string.Format("FATAL ERROR: {0}", ex.Message), "Recorder File Load Error", MessageBoxButton.OK, MessageBoxImage.Error);
                DataRecordLog = null;
            }
        }

        /// <summary>
        /// The parameter is turned into text and parsed, so both the string "3" and a boxed 3 work.
        /// The index must lie in the range 0 up to DataRecordLog.Count minus 1.
        /// </summary>
        private bool CanExecuteInsertPressureWaveformFromDataRecordLog(object parameter)
        {
            if (DataRecordLog != null)
            {
                int index;
                if (int.TryParse((parameter != null ? parameter.ToString() : null), out index))
                {
                    return index >= 0 && index < DataRecordLog.Count;
                }
            }
            return false;
        }

        private void ExecuteInsertPressureWaveformFromDataRecordLog(object parameter)
        {
            // Relies on the can-execute check having validated the index and the loaded log.
            int index = int.Parse(parameter.ToString());
            // The view models are created on Add, before the bar values are set on the line below.
            mPressureWaveforms.Add(new PressureWaveform(string.Format("Record{0}", index)));
            // Last() is the waveform just added, because Add appends to the end.
            mPressureWaveforms.Last().UpdateBar(DataRecordLog[index].CylinderPressure.Convert<double, float>(), PressureSensorScalingRibbonViewModel.Scaling);
        }

        #endregion

        #region --- Private Methods: Control Communications ---

        /// <summary>
        /// Runs on a worker task and reads SelectedPressureWaveform when the task runs. It writes
        /// that waveform's ADC vector to the demo model's ADCVector variable and returns the
        /// Download result. The detailed XCP result is discarded.
        /// </summary>
        private Task<bool> DownloadWaveformToControl()
        {
            return Task.Factory.StartNew<bool>(() =>
            {
                XCPDownloadResult result;
                var adc = new XCPNumericVectorValue(SelectedPressureWaveform.ADC);
                return mAux.Connection.Download(mAux.RTCDCDemoDataInterface.Model.ADCVector.Variable, adc, out result);
            });
        }

        /// <summary>
        /// Runs on a worker task. A failed upload, or one that reports an error, skips the whole
        /// cycle.
        /// </summary>
        private Task RequestStatusUpdateFromControl()
        {

            return Task.Run(() =>
            {
                XCPUploadResult result;
                XCPDownloadResult download;

                IDataItem enableDemoMode = mAux.RTCDCDemoDataInterface.Model.EnableDemoMode;
                IDataItem updateWatchDog = mAux.RTCDCDemoDataInterface.Model.ResetDemoModeWatchdog;

                if (mAux.Connection.Upload(enableDemoMode.Variable, out result) && !result.HasError)
                {
                    var isDemoModeActiveInControl = result.Value.ToBoolean(null);
                    // When the control's flag differs from the local wish, the local value is sent
                    // to the control. The watchdog is reset only if demo mode is on.
                    if (isDemoModeActiveInControl != mIsDemoModeActive)
                    {
                        if (mAux.Connection.Download(enableDemoMode.Variable, mIsDemoModeActive, out download))
                        {
                            //Download of value to control successful
                            if (mIsDemoModeActive)
                            {
                                mAux.Connection.Download(updateWatchDog.Variable, true, out download);
                            }
                        }
                        else
                        {
                            //Download of value to control failed
                            mUIContext.Post(x => IsDemoModeActive = isDemoModeActiveInControl, null);
                        }
                    }
                    else if (mIsDemoModeActive)
                    {
                        mAux.Connection.Download(updateWatchDog.Variable, true, out download);
                    }
                }
            });
        }

        /// <summary>
        /// Load is enabled only while the app cache reports a cached user waveform file.
        /// </summary>
        private bool CanExecuteLoadUserWaveformsCommand(object parameter)
        {
            return mAppCacheManagerViewModel.HasCachedUserPressureWaveformsFile;
        }

        /// <summary>
        /// Merges the cached file by name. Names not yet present are added. Existing waveforms get
        /// new bar values, read-only resource defaults included, scaled with the ribbon's scaling.
        /// </summary>
        private void ExecuteLoadUserWaveformsCommand(object parameter)
        {
            if (mAppCacheManagerViewModel.HasCachedUserPressureWaveformsFile)
            {
                foreach (var item in PressureWaveform.LoadFromFiles(new string[] { mAppCacheManagerViewModel.CachedUserPressureWaveformsFile }))
                {
                    var waveform = mPressureWaveforms.FirstOrDefault(x => x.Name == item.Item1);
                    if (waveform == null)
                    {
                        waveform = new PressureWaveform(item.Item1, item.Item2);
                        waveform.UpdateBar(item.Item3, mPressureScalingRibbonViewModel.Scaling);
                        mPressureWaveforms.Add(waveform);
                    }
                    else
                    {
                        waveform.UpdateBar(item.Item3, mPressureScalingRibbonViewModel.Scaling);
                    }
                }
            }
        }

        /// <summary>
        /// Save is enabled only when at least one editable waveform exists, and
        /// ExecuteSaveUserWaveformsCommand passes only those waveforms to the cache.
        /// </summary>
        private bool CanExecuteSaveUserWaveformsCommand(object parameter)
        {
            return mPressureWaveforms.Any(x => !x.IsReadOnly);
        }

        private void ExecuteSaveUserWaveformsCommand(object parameter)
        {
            mAppCacheManagerViewModel.UpdateUserPressureWaveformsCache(mPressureWaveforms.Where(x => !x.IsReadOnly));
        }

        #endregion

        #region --- INotifyPropertyChanged Interface Methods ---

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Property names are passed as string literals, so they must match the public property
        /// names exactly for bindings to refresh.
        /// </summary>
        private void UpdateProperty(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
