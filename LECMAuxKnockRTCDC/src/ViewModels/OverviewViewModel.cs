/*
 * Polls a connected device over XCP for three data streams: per-cycle RTCDC combustion data,
 * knock-window data and knock-reference-window data. It then feeds the results into chart, metrics
 * and recorder view models. A 50 ms DispatcherTimer runs while State is Run and starts a
 * background Task, using an Interlocked flag to skip ticks while a task is still running. For each
 * stream the task first arms the device by writing the selection and resetting the visualization
 * state, then polls until new data is reported, batch-uploads the Upload-type items and refreshes
 * whichever charts sit in the four chart slots. The slot array is shared by the visibility checks,
 * the snapshot commands and the per-layout cache. Selections, reset flags and the
 * combustion-metric conditional are written by UI-side setters and read by the polling task.
 */
using LECMAuxKnockRTCDC.Globals;
using LECMAuxKnockRTCDC.Models;
using LECMAuxPlatform.Core.Enumerations;
using LECMAuxPlatform.Core.Extensions;
using LECMAuxPlatform.Core.Interfaces;
using LECMAuxPlatform.Core.Models;
using LECMAuxPlatform.Core.ViewModels;
using Microsoft.Win32;
using ObdaFen.Common.Commands;
using ObdaFen.Common.Extensions;
using ObdaFen.Common.Settings;
using ObdaFen.Protocols.Xcp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace LECMAuxKnockRTCDC.ViewModels {
    /// <summary>
    /// Raises PropertyChanged through UpdateProperty with literal property names, so renaming a
    /// property also means editing the matching string. Some setters are reached from the
    /// thread-pool task, so those notifications fire on that thread.
    /// </summary>
    public sealed class OverviewViewModel : System.ComponentModel.INotifyPropertyChanged {
        /// <summary>
        /// Number of chart slots. It sizes mChartDataContexts and the trend chart array, and bounds
        /// the 1-based chartNumber accepted by SetChartDataContext and
        /// RestoreChartDataContextSettings, so valid slot numbers are 1 to 4.
        /// </summary>
        public const int CHART_DATACONTEXT_COUNT = 4;
        /// <summary>
        /// Zero-based positions in mChartDataContexts behind Chart1DataContext to
        /// Chart4DataContext. Chart number N maps to index N-1.
        /// </summary>
        private const int CHART1_DATACONTEXT_INDEX = 0;
        private const int CHART2_DATACONTEXT_INDEX = 1;
        private const int CHART3_DATACONTEXT_INDEX = 2;
        private const int CHART4_DATACONTEXT_INDEX = 3;

        /// <summary>
        /// Source of every data interface, the engine configuration and the XCP connection used by
        /// the polling task. The constructor subscribes to its DataInterfaceChanged and
        /// StateChanged events.
        /// </summary>
        private LECMAuxCANConnectionViewModel mAux;
        private AppCacheManagerViewModel mAppCacheManagerViewModel;

        private PVDiagramChartViewModel mPVChartViewModel;
        private PressureTraceChartViewModel mPressureTraceViewModel;
        private VolumeVsCrankAngleChartViewModel mVolumeVsCrankAngleViewModel;
        private MotoredPressureVsCrankAngleChartViewModel mMotoredPressureVsCrankAngleViewModel;
        private ThermodynamicsVsCrankAngleChartViewModel mThermodynamicsVsCrankAngleChartViewModel;
        /// <summary>
        /// Four separate trend chart instances, one per slot. This lets SetChartDataContext give
        /// slot N the Nth instance, so each slot keeps its own trend history.
        /// </summary>
        private CombustionMetricsTrendChartViewModel[] mCombustionMetricsTrendChartViewModels;
        private CombustionPressureHistoricalChartViewModel mCombustionPressureHistoricalChartViewModel;
        private CombustionMetricsViewModel mCombustionMetricsViewModel;

        private KnockWindowMetricsViewModel mKnockWindowMetricsViewModel;
        private KnockSignalVsSampleChartViewModel mKnockSignalVsSampleChartViewModel;
        private KnockFFTVsFrequencyChartViewModel mKnockFFTVsFrequencyChartViewModel;

        /// <summary>
        /// Poll lock: 0 when idle, 1 while a background poll task owns it. It is taken with
        /// Interlocked.CompareExchange in the timer handler and released by the task continuation,
        /// or by the timer when the connection is found down.
        /// </summary>
        private Int32 mUpdateLock;
        /// <summary>
        /// Created disabled in the constructor. The State setter turns it on only for
        /// OverviewState.Run, so polling stops as soon as State changes.
        /// </summary>
        private DispatcherTimer mBackgroundDataItemUpdateTimer;
        /// <summary>
        /// Current content of the four chart slots, with null meaning an empty slot. Charts are
        /// updated or requested from the device only when their instance is found here by reference
        /// (IsChartContextVisible).
        /// </summary>
        private Object[] mChartDataContexts;
        private GenericChartOptionsViewModel mChartOptionsViewModel;
        private OverviewState mState;
        /// <summary>
        /// Per-stream status shown to the user. These are set both directly from the polling task
        /// and through mUIContext.Post, and forced back to Stopped by the timer when not running.
        /// </summary>
        private OverviewCommunicationStatus mRTCDCCommunicationStatus;
        private OverviewCommunicationStatus mKnockCommunicationStatus;
        private OverviewCommunicationStatus mKnockReferenceCommunicationStatus;
        private OverviewWindowLayout mWindowLayout;
        /// <summary>
        /// One-shot reset requests. The matching handshake writes true to the device's reset item,
        /// then posts the flag back to false on the UI context, so the reset is applied to the next
        /// armed event.
        /// </summary>
        private Boolean mResetRTCDCCycleCounterOnNextEvent;
        private Boolean mResetKnockCycleCounterOnNextEvent;
        private Boolean mResetKnockReferenceCycleCounterOnNextEvent;
        /// <summary>
        /// Captured from the constructing thread. The view model must be built on the UI thread so
        /// this is non-null, because the polling task calls Post on it without a check.
        /// </summary>
        private SynchronizationContext mUIContext;

        private CylinderViewModel mCylinder;
        private KnockWindowViewModel mKnockWindow;
        private KnockWindowViewModel mKnockReferenceWindow;
        private Boolean mAutoSetKnockReferenceWindow;
        private RTCDCDataRecorderViewModel mRTCDCRecorder;
        private KnockDataRecorderViewModel mKnockRecorder;
        /// <summary>
        /// When true, the next completed upload clears the affected charts instead of drawing them,
        /// and the task then sets it back to false.
        /// </summary>
        private Boolean mClearChartsWhenUpdateIsComplete;
        /// <summary>
        /// Remembers slot contents per window layout so switching layouts and back restores the
        /// previous charts; see the WindowLayout setter.
        /// </summary>
        private OverviewViewModelWindowLayoutChartDataContextCache mChartDataContextCache;

        private SequencerRibbonViewModel mSequencerRibbonViewModel;

        private Boolean mShowKnockTheoreticalFrequencyCalculator;
        private TheoreticalKnockSpectrumBandsFormulaViewModel mTheoreticalKnockSpectrumBandsFormulaViewModel;

        /// <summary>
        /// Condition, threshold and pause option that RequestNewRTCDCData downloads to the device
        /// before and while waiting for an event. Any disables the pause-after-upload check in the
        /// timer task.
        /// </summary>
        private RTCDCCombustionMetricConditional mRTCDCCombustionMetricConditional;
        private float mRTCDCCombustionMetricConditionalValue;
        private Boolean mRTCDCCombustionMetricConditionalPauseAfterUpload;

        private String mLastSelectedUserView;

        /// <summary>
        /// Subscribes to the connection events first, then builds the shared metrics and options
        /// view models before the charts that receive them. Every chart gets the same
        /// GenericChartOptionsViewModel instance.
        /// </summary>
        public OverviewViewModel(LECMAuxCANConnectionViewModel aux, AppCacheManagerViewModel appCacheManagerViewModel) {
            mAux = aux;
            mAux.DataInterfaceChanged += OnDataInterfaceChanged;
            mAux.StateChanged += OnAuxStateChanged;
            mAppCacheManagerViewModel = appCacheManagerViewModel;

            mCombustionMetricsViewModel = new CombustionMetricsViewModel();
            mKnockWindowMetricsViewModel = new KnockWindowMetricsViewModel();

            mChartOptionsViewModel = new GenericChartOptionsViewModel();

            mRTCDCRecorder = new RTCDCDataRecorderViewModel();
            mTheoreticalKnockSpectrumBandsFormulaViewModel = new TheoreticalKnockSpectrumBandsFormulaViewModel();
            // Both recorders share one handler, which raises change notifications for both
            // recorder properties.
            mRTCDCRecorder.PropertyChanged += OnRecorderPropertyChanged;

            mKnockRecorder = new KnockDataRecorderViewModel();
            mKnockRecorder.PropertyChanged += OnRecorderPropertyChanged;

            // chart viewmodels

            mPVChartViewModel = new PVDiagramChartViewModel(mChartOptionsViewModel, mCombustionMetricsViewModel);

            // Must be created before the pressure trace chart, which takes it as a constructor
            // argument.
            mMotoredPressureVsCrankAngleViewModel = new MotoredPressureVsCrankAngleChartViewModel(mChartOptionsViewModel);
            mPressureTraceViewModel = new PressureTraceChartViewModel(mChartOptionsViewModel, mMotoredPressureVsCrankAngleViewModel, mCombustionMetricsViewModel);

            mVolumeVsCrankAngleViewModel = new VolumeVsCrankAngleChartViewModel(mChartOptionsViewModel);

            mThermodynamicsVsCrankAngleChartViewModel = new ThermodynamicsVsCrankAngleChartViewModel(mChartOptionsViewModel, mCombustionMetricsViewModel);

            mCombustionMetricsTrendChartViewModels = new CombustionMetricsTrendChartViewModel[CHART_DATACONTEXT_COUNT] {
                new CombustionMetricsTrendChartViewModel(mChartOptionsViewModel),
                new CombustionMetricsTrendChartViewModel(mChartOptionsViewModel),
                new CombustionMetricsTrendChartViewModel(mChartOptionsViewModel),
                new CombustionMetricsTrendChartViewModel(mChartOptionsViewModel)
            };

            mCombustionPressureHistoricalChartViewModel = new CombustionPressureHistoricalChartViewModel(mChartOptionsViewModel);

            mKnockSignalVsSampleChartViewModel = new KnockSignalVsSampleChartViewModel(mChartOptionsViewModel, mKnockWindowMetricsViewModel);

            // Depends on mKnockWindowMetricsViewModel and
            // mTheoreticalKnockSpectrumBandsFormulaViewModel, both created above.
            mKnockFFTVsFrequencyChartViewModel = new KnockFFTVsFrequencyChartViewModel(mChartOptionsViewModel, mKnockWindowMetricsViewModel, mTheoreticalKnockSpectrumBandsFormulaViewModel);



            mUpdateLock = 0;
            // Initial state is Stopped with all statuses Stopped and all four slots empty. The
            // default OneByTwo layout has no cache entry yet.
            mUIContext = SynchronizationContext.Current;
            mState = OverviewState.Stopped;
            mRTCDCCommunicationStatus = OverviewCommunicationStatus.Stopped;
            mKnockCommunicationStatus = OverviewCommunicationStatus.Stopped;
            mKnockReferenceCommunicationStatus = OverviewCommunicationStatus.Stopped;
            mWindowLayout = OverviewWindowLayout.OneByTwo;
            mChartDataContexts = new Object[CHART_DATACONTEXT_COUNT];

            // commands

            mSelectChart1Command = new RelayCommand(ExecuteSelectChart1Command, CanExecuteSelectChart1Command);
            mSelectChart2Command = new RelayCommand(ExecuteSelectChart2Command, CanExecuteSelectChart2Command);
            mSelectChart3Command = new RelayCommand(ExecuteSelectChart3Command, CanExecuteSelectChart3Command);
            mSelectChart4Command = new RelayCommand(ExecuteSelectChart4Command, CanExecuteSelectChart4Command);
            mSetStateCommand = new RelayCommand(ExecuteSetState, CanExecuteSetState);
            mSaveCurrentViewCommand = new RelayCommand(ExecuteSaveCurrentViewCommand, CanExecuteSaveCurrentViewCommand);
            mDeleteViewCommand = new RelayCommand(ExecuteDeleteViewCommand, CanExecuteDeleteViewCommand);
            mSetViewCommand = new RelayCommand(ExecuteSetViewCommand, CanExecuteSetViewCommand);
            mExportDataRecordsToFileCommand = new RelayCommand(ExecuteExportDataRecordsToFile, CanExecuteExportDataRecordsToFile);
            mClearDataRecordsCommand = new RelayCommand(ExecuteClearDataRecords, CanExecuteClearDataRecords);
            mSetWindowLayoutCommand = new RelayCommand(ExecuteSetWindowLayout, CanExecuteSetWindowLayout);
            mSnapAllCommand = new RelayCommand(ExecuteSnapAllCommand, CanExecuteSnapAllCommand);
            mClearSnapAllCommand = new RelayCommand(ExecuteClearSnapAllCommand, CanExecuteClearSnapAllCommand);
            mClearChartsCommand = new RelayCommand(ExecuteClearChartsCommand, CanExecuteClearChartsCommand);

            // internals

            mChartDataContextCache = new OverviewViewModelWindowLayoutChartDataContextCache();
            mSequencerRibbonViewModel = new SequencerRibbonViewModel();
            // Fires every 50 ms at ContextIdle priority on the current dispatcher, so ticks are
            // processed after higher-priority UI work. IsEnabled false keeps it idle until State
            // becomes Run.
            mBackgroundDataItemUpdateTimer = new DispatcherTimer(TimeSpan.FromMilliseconds(50), DispatcherPriority.ContextIdle, OnBackgroundDataItemUpdateTimerEvent, Dispatcher.CurrentDispatcher) { IsEnabled = false };

            mShowKnockTheoreticalFrequencyCalculator = false;

            // Any combined with value 0 means no conditional filtering is sent to the device until
            // the user chooses one.
            mRTCDCCombustionMetricConditional = RTCDCCombustionMetricConditional.Any;
            mRTCDCCombustionMetricConditionalValue = 0.0f;
            mAutoSetKnockReferenceWindow = false;
        }

        /// <summary>
        /// The sender is not inspected, so a change on either recorder re-raises both RTCDCRecorder
        /// and KnockRecorder for the bindings.
        /// </summary>
        private void OnRecorderPropertyChanged(Object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            UpdateProperty("RTCDCRecorder");
            UpdateProperty("KnockRecorder");
        }

        /// <summary>
        /// Selects the first supported cylinder, or null when the list is empty. This goes through
        /// the Cylinder setter, which clears the RTCDC charts unless the sequencer is enabled.
        /// </summary>
        private void OnDataInterfaceChanged(Object sender, EventArgs e) {
            Cylinder = mAux.EngineConfigurationDataInterface.SupportedCylinders.FirstOrDefault();
        }

        /// <summary>
        /// On connection, empty selections are filled: cylinder number 1, and the Off entry for
        /// both knock windows. A selection already made is kept. If no cylinder has number 1,
        /// Cylinder stays null and RTCDC polling does not start.
        /// </summary>
        private void OnAuxStateChanged(Object sender, EventArgs e) {
            if (mAux.State == LECMConnectionState.Connected) {
                if (mAux.RTCDCDataInterface.DataInterfaceStatus == DataInterfaceStatus.Supported) {
                    if (Cylinder == null) {
                        foreach (CylinderViewModel cylinder in SupportedCylinders) {
                            if (cylinder.Number == 1) {
                                Cylinder = cylinder;
                                break;
                            }
                        }
                    }
                }

                // Defaulting to the Off entry means knock polling stays idle after connecting,
                // because updateKnock in the timer task requires a window other than Off.
                if (mAux.KnockDataInterface.DataInterfaceStatus == DataInterfaceStatus.Supported) {
                    if (KnockWindow == null) {
                        foreach (KnockWindowViewModel kw in SupportedKnockWindows) {
                            if (kw.KnockWindow == KnockWindowSelect.Off) {
                                KnockWindow = kw;
                                break;
                            }
                        }
                    }
                }

                if (mAux.KnockReferenceDataInterface.DataInterfaceStatus == DataInterfaceStatus.Supported) {
                    if (KnockReferenceWindow == null) {
                        foreach (KnockWindowViewModel kw in SupportedKnockReferenceWindows) {
                            if (kw.KnockWindow == KnockWindowSelect.Off) {
                                KnockReferenceWindow = kw;
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Timer tick. When not running it resets the statuses. Otherwise it starts one background
        /// poll task if the lock is free, and skips the tick while an earlier task still holds it.
        /// </summary>
        private void OnBackgroundDataItemUpdateTimerEvent(Object sender, EventArgs e) {
            // Each status is compared before assignment, so PropertyChanged is raised only for
            // statuses that actually change.
            if (State != OverviewState.Run) {
                if (RTCDCCommunicationStatus != OverviewCommunicationStatus.Stopped) {
                    RTCDCCommunicationStatus = OverviewCommunicationStatus.Stopped;
                }

                if (KnockCommunicationStatus != OverviewCommunicationStatus.Stopped) {
                    KnockCommunicationStatus = OverviewCommunicationStatus.Stopped;
                }

                if (KnockReferenceCommunicationStatus != OverviewCommunicationStatus.Stopped) {
                    KnockReferenceCommunicationStatus = OverviewCommunicationStatus.Stopped;
                }

                return;
            }

            // Releases a lock left held when the connection dropped, so a new task can start once
            // the connection returns.
            if (!mAux.Connection.IsConnected && mUpdateLock == 1) {
                mUpdateLock = 0;
            }
            
            if (mAux.Connection.IsConnected && mAux.State == LECMConnectionState.Connected) {
                // CompareExchange returns the previous value. Only the tick that sees 0 (and
                // stores 1) starts a task; the others fall through.
                if (Interlocked.CompareExchange(ref mUpdateLock, 1, 0) == 0) {
                    // The body runs on the thread pool because the handshake loops block with
                    // Thread.Sleep while polling the device. Exceptions are swallowed by the empty
                    // catch, so the continuation below still runs.
                    Task.Run(() => {
                        try {
                            Boolean rtcdcOnly = false;
                            Boolean knockOnly = false;
                            Boolean knockReferenceOnly = false;

                            // A stream is polled only when something consumes it. For example,
                            // with no RTCDC chart in any slot and the RTCDC recorder not
                            // recording, updateRTCDC is false and no RTCDC request is made. A null
                            // or invalid cylinder also blocks it.
                            Boolean updateRTCDC = (IsAnyRTCDCChartVisible || mRTCDCRecorder.IsRecordingEnabled) && Cylinder != null && Cylinder.IsValid;
                            // The reference window uses the same chart-visibility and recording
                            // test as the knock window, because both feed the same two knock
                            // charts and the knock recorder.
                            Boolean updateKnock = (IsAnyKnockChartVisible || mKnockRecorder.IsRecordingEnabled) && KnockWindow != null && KnockWindow.KnockWindow != KnockWindowSelect.Off;
                            Boolean updateKnockReference = (IsAnyKnockChartVisible || mKnockRecorder.IsRecordingEnabled) && KnockReferenceWindow != null && KnockReferenceWindow.KnockWindow != KnockWindowSelect.Off;


                            // Streams are requested in order: knock, then reference, then RTCDC.
                            // Each request call can block until its data is ready, so the later
                            // streams wait behind the earlier handshakes within the same tick.
                            if (mAux.KnockDataInterface.DataInterfaceStatus == DataInterfaceStatus.Supported && updateKnock) {
                                knockOnly = RequestNewKnockData();
                            }

                            if (mAux.KnockReferenceDataInterface.DataInterfaceStatus == DataInterfaceStatus.Supported && updateKnockReference) {
                                knockReferenceOnly = RequestNewKnockReferenceData();
                            }

                            if (mAux.RTCDCDataInterface.DataInterfaceStatus == DataInterfaceStatus.Supported && updateRTCDC) {
                                // InvalidCylinder is left in place so RequestNewRTCDCData can
                                // decide whether to re-post it. This assignment runs on the pool
                                // thread, so its PropertyChanged fires there.
                                if (Cylinder != null && Cylinder.IsValid && RTCDCCommunicationStatus != OverviewCommunicationStatus.InvalidCylinder) {
                                    RTCDCCommunicationStatus = OverviewCommunicationStatus.RequestingNewEvent;
                                }

                                // True only when the device reported EventDataAvailable for the
                                // requested cylinder.
                                rtcdcOnly = RequestNewRTCDCData();
                            }

                            // For each stream with fresh data, the sequence is: set the status,
                            // upload every item whose UpdateType is Upload in one batch, block
                            // until the values are stored, then refresh the displays.
                            if (knockOnly) {
                                KnockCommunicationStatus = OverviewCommunicationStatus.UploadingEventData;
                                IDataItem[] items = mAux.KnockDataInterface.Model.GetDataItems().Where(x => x.UpdateType == DataItemValueUpdateType.Upload).ToArray();
                                // Wait blocks this pool thread until UpdateData's continuation has
                                // written the uploaded values into the items. The chart updates
                                // below read those item values.
                                UpdateData(items).Wait();

                                if (!mClearChartsWhenUpdateIsComplete) {
                                    // Metrics are refreshed before charts and the recorder, so
                                    // consumers of mKnockWindowMetricsViewModel see this event's
                                    // values.
                                    UpdateKnockWindowMetrics();
                                    UpdateKnockCharts();
                                    UpdateKnockRecorder();
                                }
                                else {
                                    ClearKnockCharts();
                                }

                                KnockCommunicationStatus = OverviewCommunicationStatus.UpdateComplete;
                            }

                            if (knockReferenceOnly) {
                                KnockReferenceCommunicationStatus = OverviewCommunicationStatus.UploadingEventData;
                                IDataItem[] items = mAux.KnockReferenceDataInterface.Model.GetDataItems().Where(x => x.UpdateType == DataItemValueUpdateType.Upload).ToArray();
                                UpdateData(items).Wait();

                                if (!mClearChartsWhenUpdateIsComplete) {
                                    // The reference stream has no metrics or recorder step here;
                                    // its traces go into the same knock chart view models as
                                    // reference series.
                                    UpdateKnockReferenceCharts();
                                }
                                else {
                                    // Reference traces live in the knock charts, so the clear case
                                    // clears the knock charts as a whole.
                                    ClearKnockCharts();
                                }

                                KnockReferenceCommunicationStatus = OverviewCommunicationStatus.UpdateComplete;
                            }

                            if (rtcdcOnly) {
                                RTCDCCommunicationStatus = OverviewCommunicationStatus.UploadingEventData;
                                IDataItem[] items = mAux.RTCDCDataInterface.Model.GetDataItems().Where(x => x.UpdateType == DataItemValueUpdateType.Upload).ToArray();
                                UpdateData(items).Wait();

                                if (!mClearChartsWhenUpdateIsComplete) {
                                    // Combustion metrics come first because the historical chart
                                    // update receives mCombustionMetricsViewModel and reads this
                                    // cycle's values from it.
                                    UpdateCombustionMetrics();
                                    UpdateRTCDCCharts();
                                    UpdateRTCDCRecorder();
                                }
                                else {
                                    ClearRTCDCCharts();
                                }

                                RTCDCCommunicationStatus = OverviewCommunicationStatus.UpdateComplete;

                                // With the sequencer enabled, each completed RTCDC upload advances
                                // the sequencer and selects the cylinder whose Number equals its
                                // Current value. The Cylinder setter skips chart clearing in this
                                // mode, so the charts keep data across cylinders. If no cylinder
                                // matches, the selection is unchanged.
                                if (mSequencerRibbonViewModel.IsEnabled) {
                                    if (SupportedCylinders.Count() > 0) {
                                        mSequencerRibbonViewModel.Next();

                                        foreach (CylinderViewModel cylinder in SupportedCylinders) {
                                            if (cylinder.Number == mSequencerRibbonViewModel.Current) {
                                                Cylinder = cylinder;
                                                break;
                                            }
                                        }
                                    }
                                }

                                // Pausing needs three things: a conditional other than Any, the
                                // pause option, and RTCDC recording enabled. Setting State to
                                // Stopped from this pool thread disables the timer, so no further
                                // tick starts a task.
                                if (RTCDCCombustionMetricConditional != RTCDCCombustionMetricConditional.Any) {
                                    if (RTCDCCombustionMetricConditionalPauseAfterUpload) {
                                        if (mRTCDCRecorder.IsRecordingEnabled) {
                                            State = OverviewState.Stopped;
                                        }
                                    }
                                }
                            }

                            // Reset once all three streams have been handled in this tick, so a
                            // pending clear affects every stream that completed in the same pass.
                            if (mClearChartsWhenUpdateIsComplete) {
                                mClearChartsWhenUpdateIsComplete = false;
                            }
                        }
                        catch {
                        }
                    })
                    .ContinueWith(x => {
                        // ContinueWith with no continuation options runs after the task finishes
                        // in any way, so the lock returns to 0 even if the body threw.
                        Interlocked.Exchange(ref mUpdateLock, 0);
                    }, CancellationToken.None);
                }
            }
        }

        /// <summary>
        /// Copies each RTCDC scalar into the metrics view model. Valid values are converted to
        /// Double and invalid ones are shown as null. When the interface is unsupported or no
        /// cylinder is selected, every metric is nulled and the method returns early.
        /// </summary>
        private void UpdateCombustionMetrics() {
            if (mAux.RTCDCDataInterface.DataInterfaceStatus != DataInterfaceStatus.Supported || Cylinder == null) {
                mCombustionMetricsViewModel.UpdateCylinder(null);
                mCombustionMetricsViewModel.UpdateSOC(null);
                mCombustionMetricsViewModel.UpdateCA10(null);
                mCombustionMetricsViewModel.UpdateCAx1(null);
                mCombustionMetricsViewModel.UpdateCA50(null);
                mCombustionMetricsViewModel.UpdateCAx2(null);
                mCombustionMetricsViewModel.UpdateCA90(null);
                mCombustionMetricsViewModel.UpdateBurnDuration(null);
                mCombustionMetricsViewModel.UpdateHRRMax(null);
                mCombustionMetricsViewModel.UpdateHRRMaxCrankAngle(null);
                mCombustionMetricsViewModel.UpdateIMEPGross(null);
                mCombustionMetricsViewModel.UpdateIMEPNet(null);
                mCombustionMetricsViewModel.UpdatePeakPressure(null);
                mCombustionMetricsViewModel.UpdatePeakPressureCrankAngle(null);
                mCombustionMetricsViewModel.UpdatePMEP(null);
                mCombustionMetricsViewModel.UpdateRateOfPressureRise(null);
                mCombustionMetricsViewModel.UpdateCycleNumber(null);
                mCombustionMetricsViewModel.UpdateCompressionGamma(null);
                mCombustionMetricsViewModel.UpdateExpansionGamma(null);
                mCombustionMetricsViewModel.UpdateKnockIntensity(null);
                mCombustionMetricsViewModel.UpdateKnockMaxPressure(null);
                mCombustionMetricsViewModel.UpdateKnockMaxRipple(null);
                mCombustionMetricsViewModel.UpdateKnockRippleSum(null);
                mCombustionMetricsViewModel.UpdateCombustionIntensity(null);
                mCombustionMetricsViewModel.UpdateHRSlopeChange(null);
                mCombustionMetricsViewModel.UpdateAverageSpeed(null);
                return;
            }

            // The cylinder number is published only for a valid cylinder. An invalid selection
            // shows no cylinder even though the metrics below still come from the device model.
            if (Cylinder?.IsValid == true) {
                mCombustionMetricsViewModel.UpdateCylinder((uint)Cylinder.Number);
            }
            else {
                mCombustionMetricsViewModel.UpdateCylinder(null);
            }

            if (mAux.RTCDCDataInterface.Model.SOC.IsDataValid) {
                // The value is converted to Single before widening to Double. If Value holds a
                // boxed float, unboxing straight to Double would throw InvalidCastException. For
                // example, a stored 12.5f becomes 12.5.
                mCombustionMetricsViewModel.UpdateSOC((Double)(Single)mAux.RTCDCDataInterface.Model.SOC.Value);
            }
            else {
                mCombustionMetricsViewModel.UpdateSOC(null);
            }

            if (mAux.RTCDCDataInterface.Model.CA10.IsDataValid) {
                mCombustionMetricsViewModel.UpdateCA10((Double)(Single)mAux.RTCDCDataInterface.Model.CA10.Value);
            }
            else {
                mCombustionMetricsViewModel.UpdateCA10(null);
            }

            if (mAux.RTCDCDataInterface.Model.CAx1.IsDataValid) {
                mCombustionMetricsViewModel.UpdateCAx1((Double)(Single)mAux.RTCDCDataInterface.Model.CAx1.Value);
            }
            else {
                mCombustionMetricsViewModel.UpdateCAx1(null);
            }

            if (mAux.RTCDCDataInterface.Model.CA50.IsDataValid) {
                mCombustionMetricsViewModel.UpdateCA50((Double)(Single)mAux.RTCDCDataInterface.Model.CA50.Value);
            }
            else {
                mCombustionMetricsViewModel.UpdateCA50(null);
            }

            if (mAux.RTCDCDataInterface.Model.CAx2.IsDataValid) {
                mCombustionMetricsViewModel.UpdateCAx2((Double)(Single)mAux.RTCDCDataInterface.Model.CAx2.Value);
            }
            else {
                mCombustionMetricsViewModel.UpdateCAx2(null);
            }

            if (mAux.RTCDCDataInterface.Model.CA90.IsDataValid) {
                mCombustionMetricsViewModel.UpdateCA90((Double)(Single)mAux.RTCDCDataInterface.Model.CA90.Value);
            }
            else {
                mCombustionMetricsViewModel.UpdateCA90(null);
            }

            if (mAux.RTCDCDataInterface.Model.BurnDuration.IsDataValid) {
                mCombustionMetricsViewModel.UpdateBurnDuration((Double)(Single)mAux.RTCDCDataInterface.Model.BurnDuration.Value);
            }
            else {
                mCombustionMetricsViewModel.UpdateBurnDuration(null);
            }

            if (mAux.RTCDCDataInterface.Model.HRRMax.IsDataValid) {
                mCombustionMetricsViewModel.UpdateHRRMax((Double)(Single)mAux.RTCDCDataInterface.Model.HRRMax.Value);
            }
            else {
                mCombustionMetricsViewModel.UpdateHRRMax(null);
            }

            if (mAux.RTCDCDataInterface.Model.HRRMaxCrankAngle.IsDataValid) {
                mCombustionMetricsViewModel.UpdateHRRMaxCrankAngle((Double)(Single)mAux.RTCDCDataInterface.Model.HRRMaxCrankAngle.Value);
            }
            else {
                mCombustionMetricsViewModel.UpdateHRRMaxCrankAngle(null);
            }

            if (mAux.RTCDCDataInterface.Model.IMEPGross.IsDataValid) {
                mCombustionMetricsViewModel.UpdateIMEPGross((Double)(Single)mAux.RTCDCDataInterface.Model.IMEPGross.Value);
            }
            else {
                mCombustionMetricsViewModel.UpdateIMEPGross(null);
            }

            if (mAux.RTCDCDataInterface.Model.IMEPNet.IsDataValid) {
                mCombustionMetricsViewModel.UpdateIMEPNet((Double)(Single)mAux.RTCDCDataInterface.Model.IMEPNet.Value);
            }
            else {
                mCombustionMetricsViewModel.UpdateIMEPNet(null);
            }

            if (mAux.RTCDCDataInterface.Model.PeakPressure.IsDataValid) {
                mCombustionMetricsViewModel.UpdatePeakPressure((Double)(Single)mAux.RTCDCDataInterface.Model.PeakPressure.Value);
            }
            else {
                mCombustionMetricsViewModel.UpdatePeakPressure(null);
            }

            if (mAux.RTCDCDataInterface.Model.PeakPressureCrankAngle.IsDataValid) {
                mCombustionMetricsViewModel.UpdatePeakPressureCrankAngle((Double)(Single)mAux.RTCDCDataInterface.Model.PeakPressureCrankAngle.Value);
            }
            else {
                mCombustionMetricsViewModel.UpdatePeakPressureCrankAngle(null);
            }

            if (mAux.RTCDCDataInterface.Model.PMEP.IsDataValid) {
                mCombustionMetricsViewModel.UpdatePMEP((Double)(Single)mAux.RTCDCDataInterface.Model.PMEP.Value);
            }
            else {
                mCombustionMetricsViewModel.UpdatePMEP(null);
            }

            if (mAux.RTCDCDataInterface.Model.RateOfPressureRise.IsDataValid) {
                mCombustionMetricsViewModel.UpdateRateOfPressureRise((Double)(Single)mAux.RTCDCDataInterface.Model.RateOfPressureRise.Value);
            }
            else {
                mCombustionMetricsViewModel.UpdateRateOfPressureRise(null);
            }

            if (mAux.RTCDCDataInterface.Model.CycleNumber.IsDataValid) {
                // The cycle number is passed as UInt32 rather than Double, and the trend charts
                // use it as their x-axis value.
                mCombustionMetricsViewModel.UpdateCycleNumber((UInt32)mAux.RTCDCDataInterface.Model.CycleNumber.Value);
            }
            else {
                mCombustionMetricsViewModel.UpdateCycleNumber(null);
            }

            if (mAux.RTCDCDataInterface.Model.CompressionGamma.IsDataValid) {
                mCombustionMetricsViewModel.UpdateCompressionGamma((Double)(Single)mAux.RTCDCDataInterface.Model.CompressionGamma.Value);
            }
            else {
                mCombustionMetricsViewModel.UpdateCompressionGamma(null);
            }

            if (mAux.RTCDCDataInterface.Model.ExpansionGamma.IsDataValid) {
                mCombustionMetricsViewModel.UpdateExpansionGamma((Double)(Single)mAux.RTCDCDataInterface.Model.ExpansionGamma.Value);
            }
            else {
                mCombustionMetricsViewModel.UpdateExpansionGamma(null);
            }

            if (mAux.RTCDCDataInterface.Model.KnockIntensity.IsDataValid) {
                mCombustionMetricsViewModel.UpdateKnockIntensity((Double)(Single)mAux.RTCDCDataInterface.Model.KnockIntensity.Value);
            }
            else {
                mCombustionMetricsViewModel.UpdateKnockIntensity(null);
            }

            if (mAux.RTCDCDataInterface.Model.KnockMaxPressure.IsDataValid) {
                mCombustionMetricsViewModel.UpdateKnockMaxPressure((Double)(Single)mAux.RTCDCDataInterface.Model.KnockMaxPressure.Value);
            }
            else {
                mCombustionMetricsViewModel.UpdateKnockMaxPressure(null);
            }

            if (mAux.RTCDCDataInterface.Model.KnockMaxRipple.IsDataValid) {
                mCombustionMetricsViewModel.UpdateKnockMaxRipple((Double)(Single)mAux.RTCDCDataInterface.Model.KnockMaxRipple.Value);
            }
            else {
                mCombustionMetricsViewModel.UpdateKnockMaxRipple(null);
            }

            if (mAux.RTCDCDataInterface.Model.KnockRippleSum.IsDataValid) {
                mCombustionMetricsViewModel.UpdateKnockRippleSum((Double)(Single)mAux.RTCDCDataInterface.Model.KnockRippleSum.Value);
            }
            else {
                mCombustionMetricsViewModel.UpdateKnockRippleSum(null);
            }

            if (mAux.RTCDCDataInterface.Model.CombustionIntensity.IsDataValid) {
                mCombustionMetricsViewModel.UpdateCombustionIntensity((Double)(Single)mAux.RTCDCDataInterface.Model.CombustionIntensity.Value);
            }
            else {
                mCombustionMetricsViewModel.UpdateCombustionIntensity(null);
            }

            if (mAux.RTCDCDataInterface.Model.HRSlopeChange.IsDataValid) {
                mCombustionMetricsViewModel.UpdateHRSlopeChange((Double)(Single)mAux.RTCDCDataInterface.Model.HRSlopeChange.Value);
            }
            else {
                mCombustionMetricsViewModel.UpdateHRSlopeChange(null);
            }

            if (mAux.RTCDCDataInterface.Model.AverageSpeed.IsDataValid) {
                mCombustionMetricsViewModel.UpdateAverageSpeed((Double)(Single)mAux.RTCDCDataInterface.Model.AverageSpeed.Value);
            }
            else {
                mCombustionMetricsViewModel.UpdateAverageSpeed(null);
            }
        }

        /// <summary>
        /// Publishes the knock window's scalars to the knock metrics view model. When the knock
        /// interface is unsupported, all of them are set to null and the method returns.
        /// </summary>
        private void UpdateKnockWindowMetrics() {
            if (mAux.KnockDataInterface.DataInterfaceStatus != DataInterfaceStatus.Supported) {
                mKnockWindowMetricsViewModel.UpdateEventNumber(null);
                mKnockWindowMetricsViewModel.UpdateNumberOfSamples(null);
                mKnockWindowMetricsViewModel.UpdateCylinder(null);
                mKnockWindowMetricsViewModel.UpdateSensor(null);
                mKnockWindowMetricsViewModel.UpdateStartAngle(null);
                mKnockWindowMetricsViewModel.UpdateStopAngle(null);
                mKnockWindowMetricsViewModel.UpdateSamplingFrequency(null);
                mKnockWindowMetricsViewModel.UpdateIntegral(null);
                mKnockWindowMetricsViewModel.UpdateMean(null);
                mKnockWindowMetricsViewModel.UpdatePeak(null);
                mKnockWindowMetricsViewModel.UpdateKnockRatio(null);
                mKnockWindowMetricsViewModel.UpdateKnockSaturation(null);

                return;
            }

            // Each value is converted with a null format provider and published only when its item
            // reports valid data; otherwise the field is set to null.
            if (mAux.KnockDataInterface.Model.KnockWindowEventNumber.IsDataValid)
                mKnockWindowMetricsViewModel.UpdateEventNumber(mAux.KnockDataInterface.Model.KnockWindowEventNumber.Value.ToUInt32(null));
            else
                mKnockWindowMetricsViewModel.UpdateEventNumber(null);

            // The cylinder shown is the numeric value of the selected window's KnockWindowSelect,
            // not a device value. mKnockWindow must be non-null here; the caller reaches this
            // after a knock request that required a selected window.
            mKnockWindowMetricsViewModel.UpdateCylinder((Int32)mKnockWindow.KnockWindow);

            if (mAux.KnockDataInterface.Model.KnockWindowSensorNumber.IsDataValid)
                mKnockWindowMetricsViewModel.UpdateSensor(mAux.KnockDataInterface.Model.KnockWindowSensorNumber.Value.ToInt32(null));
            else
                mKnockWindowMetricsViewModel.UpdateSensor(null);

            if (mAux.KnockDataInterface.Model.KnockWindowNumberOfSamples.IsDataValid)
                mKnockWindowMetricsViewModel.UpdateNumberOfSamples(mAux.KnockDataInterface.Model.KnockWindowNumberOfSamples.Value.ToInt32(null));
            else
                mKnockWindowMetricsViewModel.UpdateNumberOfSamples(null);

            if (mAux.KnockDataInterface.Model.KnockWindowStartAngle.IsDataValid)
                mKnockWindowMetricsViewModel.UpdateStartAngle(mAux.KnockDataInterface.Model.KnockWindowStartAngle.Value.ToDouble(null));
            else
                mKnockWindowMetricsViewModel.UpdateStartAngle(null);

            if (mAux.KnockDataInterface.Model.KnockWindowStopAngle.IsDataValid)
                mKnockWindowMetricsViewModel.UpdateStopAngle(mAux.KnockDataInterface.Model.KnockWindowStopAngle.Value.ToDouble(null));
            else
                mKnockWindowMetricsViewModel.UpdateStopAngle(null);

            if (mAux.KnockDataInterface.Model.SamplingFrequencyHz.IsDataValid)
                mKnockWindowMetricsViewModel.UpdateSamplingFrequency(mAux.KnockDataInterface.Model.SamplingFrequencyHz.Value.ToInt32(null));
            else
                mKnockWindowMetricsViewModel.UpdateSamplingFrequency(null);

            if (mAux.KnockDataInterface.Model.KnockWindowIntegral.IsDataValid)
                mKnockWindowMetricsViewModel.UpdateIntegral(mAux.KnockDataInterface.Model.KnockWindowIntegral.Value.ToDouble(null));
            else
                mKnockWindowMetricsViewModel.UpdateIntegral(null);

            if (mAux.KnockDataInterface.Model.KnockWindowMean.IsDataValid)
                mKnockWindowMetricsViewModel.UpdateMean(mAux.KnockDataInterface.Model.KnockWindowMean.Value.ToDouble(null));
            else
                mKnockWindowMetricsViewModel.UpdateMean(null);

            if (mAux.KnockDataInterface.Model.KnockWindowPeak.IsDataValid)
                mKnockWindowMetricsViewModel.UpdatePeak(mAux.KnockDataInterface.Model.KnockWindowPeak.Value.ToDouble(null));
            else
                mKnockWindowMetricsViewModel.UpdatePeak(null);

            if (mAux.KnockDataInterface.Model.KnockWindowKnockRatio.IsDataValid)
                mKnockWindowMetricsViewModel.UpdateKnockRatio(mAux.KnockDataInterface.Model.KnockWindowKnockRatio.Value.ToDouble(null));
            else
                mKnockWindowMetricsViewModel.UpdateKnockRatio(null);

            if (mAux.KnockDataInterface.Model.KnockWindowKnockSaturation.IsDataValid)
                mKnockWindowMetricsViewModel.UpdateKnockSaturation(mAux.KnockDataInterface.Model.KnockWindowKnockSaturation.Value.ToDouble(null));
            else
                mKnockWindowMetricsViewModel.UpdateKnockSaturation(null);   
        }

        /// <summary>
        /// Refreshes only charts whose instance currently sits in a slot. The pressure trace also
        /// refreshes the motored-pressure view model because the pressure trace chart was built
        /// with a reference to it.
        /// </summary>
        private void UpdateRTCDCCharts() {
            if (mAux.RTCDCDataInterface.DataInterfaceStatus == DataInterfaceStatus.Supported) {
                if (IsChartContextVisible(mPVChartViewModel)) {
                    UpdatePressureVsVolumeChart();
                }

                if (IsChartContextVisible(mPressureTraceViewModel)) {
                    UpdatePressureVsCrankAngleChart();
                    UpdateMotoredPressureVsCrankAngleChart();
                }

                if (IsChartContextVisible(mVolumeVsCrankAngleViewModel)) {
                    UpdateVolumeVsCrankAngleChart();
                }

                if (IsChartContextVisible(mMotoredPressureVsCrankAngleViewModel)) {
                    UpdateMotoredPressureVsCrankAngleChart();
                }

                if (IsChartContextVisible(mThermodynamicsVsCrankAngleChartViewModel)) {
                    UpdateHeatReleaseVsCrankAngleChart();
                }

                // Each trend instance is checked separately, so only trend charts placed in a slot
                // gain a point for this cycle.
                for (Int32 ctcvmIndex = 0; ctcvmIndex < CHART_DATACONTEXT_COUNT; ctcvmIndex++) {
                    if (IsChartContextVisible(mCombustionMetricsTrendChartViewModels[ctcvmIndex])) {
                        UpdateCombustionMetricsTrendChart(mCombustionMetricsTrendChartViewModels[ctcvmIndex]);
                    }
                }

                if (IsChartContextVisible(mCombustionPressureHistoricalChartViewModel)) {
                    UpdateCombustionPressureTraceHistoricalChart();
                }
            }
        }

        /// <summary>
        /// Knock charts draw the main window's signal and spectrum; UpdateKnockReferenceCharts
        /// feeds the reference series of the same two chart instances.
        /// </summary>
        private void UpdateKnockCharts() {
            if (mAux.KnockDataInterface.DataInterfaceStatus == DataInterfaceStatus.Supported) {
                if (IsChartContextVisible(mKnockSignalVsSampleChartViewModel)) {
                    UpdateKnockSignalVsSampleNumberChart();
                }

                if (IsChartContextVisible(mKnockFFTVsFrequencyChartViewModel)) {
                    UpdateKnockFFTVsFrequencyNumberChart();
                }
            }
        }

        private void UpdateKnockReferenceCharts() {
            if (mAux.KnockReferenceDataInterface.DataInterfaceStatus == DataInterfaceStatus.Supported) {
                if (IsChartContextVisible(mKnockSignalVsSampleChartViewModel)) {
                    UpdateKnockSignalVsSampleNumberChartReferenceData();
                }

                if (IsChartContextVisible(mKnockFFTVsFrequencyChartViewModel)) {
                    UpdateKnockFFTVsFrequencyNumberChartReferenceData();
                }
            }
        }

        /// <summary>
        /// Empties every RTCDC chart whether visible or not, plus the combustion metrics panel.
        /// Trend charts are cleared through their ClearAllCommand rather than a Clear method.
        /// </summary>
        private void ClearRTCDCCharts() {
            mPVChartViewModel.Clear();
            mPressureTraceViewModel.Clear();
            mMotoredPressureVsCrankAngleViewModel.Clear();
            mVolumeVsCrankAngleViewModel.Clear();
            mThermodynamicsVsCrankAngleChartViewModel.Clear();

            for (Int32 ctcvmIndex = 0; ctcvmIndex < CHART_DATACONTEXT_COUNT; ctcvmIndex++) {
                mCombustionMetricsTrendChartViewModels[ctcvmIndex].ClearAllCommand.Execute(null);
            }

            mCombustionMetricsViewModel.Clear();
            mCombustionPressureHistoricalChartViewModel.Clear();
        }

        /// <summary>
        /// Clears both knock charts, including their reference series, and the knock window
        /// metrics.
        /// </summary>
        private void ClearKnockCharts() {
            mKnockSignalVsSampleChartViewModel.Clear();
            mKnockFFTVsFrequencyChartViewModel.Clear();
            mKnockWindowMetricsViewModel.Clear();
        }

        /// <summary>
        /// Appends one record per uploaded RTCDC event while the recorder is in Run. Cylinder must
        /// be non-null because its Number tags the record. A record whose CopyDataFromInterface
        /// returns false is dropped.
        /// </summary>
        private void UpdateRTCDCRecorder() {
            if (mRTCDCRecorder.State == DataRecorderState.Run && mAux.RTCDCDataInterface.DataInterfaceStatus == DataInterfaceStatus.Supported) {
                RTCDCDataRecord record = new RTCDCDataRecord(Cylinder.Number);

                if (record.CopyDataFromInterface(mAux.Model)) {
                    mRTCDCRecorder.Append(record);
                }
            }
        }

        private void UpdateKnockRecorder() {
            if (mKnockRecorder.State == DataRecorderState.Run && mAux.KnockDataInterface.DataInterfaceStatus == DataInterfaceStatus.Supported) {
                // Tags the record with both window selections and substitutes Off for a missing
                // selection, so the record constructor gets a value in both cases.
                KnockDataRecord record = new KnockDataRecord(KnockWindow == null ? KnockWindowSelect.Off : KnockWindow.KnockWindow, KnockReferenceWindow == null ? KnockWindowSelect.Off : KnockReferenceWindow.KnockWindow);

                if (record.CopyDataFromInterfaces(mAux.Model)) {
                    mKnockRecorder.Append(record);
                }
            }
        }

        /// <summary>
        /// The pressure-volume curve is redrawn only when both vectors are valid; otherwise the
        /// previous curve stays. The volume vector is read from the interface member while its
        /// validity is checked on the model item.
        /// </summary>
        private void UpdatePressureVsVolumeChart() {
            if (mAux.RTCDCDataInterface.Model.FullCycleVolumeVector.IsDataValid && mAux.RTCDCDataInterface.Model.FullCycleCylinderPressureVector.IsDataValid) {
                mPVChartViewModel.Update(mAux.RTCDCDataInterface.FullCycleVolumeVector, mAux.RTCDCDataInterface.Model.FullCycleCylinderPressureVector);
            }

            // The four gamma pin indices are applied together. If any one is invalid, the chart
            // keeps its previous pin markers.
            if (mAux.RTCDCDataInterface.Model.CompressionGammaPin1Index.IsDataValid &&
                mAux.RTCDCDataInterface.Model.CompressionGammaPin2Index.IsDataValid &&
                mAux.RTCDCDataInterface.Model.CombustionGammaPin1Index.IsDataValid &&
                mAux.RTCDCDataInterface.Model.CombustionGammaPin2Index.IsDataValid) {
                mPVChartViewModel.UpdateGamma(mAux.RTCDCDataInterface.Model.CompressionGammaPin1Index.Value.ToInt32(null),
                                            mAux.RTCDCDataInterface.Model.CompressionGammaPin2Index.Value.ToInt32(null),
                                            mAux.RTCDCDataInterface.Model.CombustionGammaPin1Index.Value.ToInt32(null),
                                            mAux.RTCDCDataInterface.Model.CombustionGammaPin2Index.Value.ToInt32(null));
            }
        }

        private void UpdatePressureVsCrankAngleChart() {
            if (mAux.RTCDCDataInterface.Model.FullCycleCrankAngleVector.IsDataValid && mAux.RTCDCDataInterface.Model.FullCycleCylinderPressureVector.IsDataValid) {
                mPressureTraceViewModel.Update(mAux.RTCDCDataInterface.FullCycleCrankAngleVector, mAux.RTCDCDataInterface.Model.FullCycleCylinderPressureVector);
            }

            // MAP and SOC markers are set to null when invalid, unlike the trace itself, which
            // simply keeps its previous data.
            if (mAux.RTCDCDataInterface.Model.MAP.IsDataValid) {
                mPressureTraceViewModel.UpdateMAP((Double)(Single)mAux.RTCDCDataInterface.Model.MAP.Value);
            }
            else {
                mPressureTraceViewModel.UpdateMAP(null);
            }

            if (mAux.RTCDCDataInterface.Model.SOC.IsDataValid) {
                mPressureTraceViewModel.UpdateSOC((Double)(Single)mAux.RTCDCDataInterface.Model.SOC.Value);
            }
            else {
                mPressureTraceViewModel.UpdateSOC(null);
            }
        }

        private void UpdateVolumeVsCrankAngleChart() {
            if (mAux.RTCDCDataInterface.Model.FullCycleCrankAngleVector.IsDataValid && mAux.RTCDCDataInterface.Model.FullCycleVolumeVector.IsDataValid) {
                mVolumeVsCrankAngleViewModel.Update(mAux.RTCDCDataInterface.FullCycleCrankAngleVector, mAux.RTCDCDataInterface.FullCycleVolumeVector);
            }
        }

        /// <summary>
        /// The peg angle is touched only inside the valid-vectors branch. Invalid vectors leave
        /// both the motored curve and its peg marker as they were.
        /// </summary>
        private void UpdateMotoredPressureVsCrankAngleChart() {
            if (mAux.RTCDCDataInterface.Model.MotoredPressureCrankAngleVector.IsDataValid && mAux.RTCDCDataInterface.Model.MotoredPressureVector.IsDataValid) {
                mMotoredPressureVsCrankAngleViewModel.Update(mAux.RTCDCDataInterface.MotoredPressureCrankAngleVector, mAux.RTCDCDataInterface.Model.MotoredPressureVector);

                if (mAux.RTCDCDataInterface.Model.MotoredPegAngle.IsDataValid) {
                    mMotoredPressureVsCrankAngleViewModel.UpdateMotoredPegAngle((Double)(Single)mAux.RTCDCDataInterface.Model.MotoredPegAngle.Value);
                }
                else {
                    mMotoredPressureVsCrankAngleViewModel.UpdateMotoredPegAngle(null);
                }
            }
        }

        /// <summary>
        /// The crank-angle axis and the three heat-release series are updated independently, so one
        /// invalid series does not block the others.
        /// </summary>
        private void UpdateHeatReleaseVsCrankAngleChart() {
            if (mAux.RTCDCDataInterface.Model.HeatReleaseCrankAngleVector.IsDataValid) {
                mThermodynamicsVsCrankAngleChartViewModel.UpdateCrankAngle(mAux.RTCDCDataInterface.HeatReleaseCrankAngleVector);
            }

            if (mAux.RTCDCDataInterface.Model.HeatReleaseVector.IsDataValid) {
                mThermodynamicsVsCrankAngleChartViewModel.UpdateHR(mAux.RTCDCDataInterface.Model.HeatReleaseVector);
            }

            if (mAux.RTCDCDataInterface.Model.IntegratedHeatReleaseVector.IsDataValid) {
                mThermodynamicsVsCrankAngleChartViewModel.UpdateIHR(mAux.RTCDCDataInterface.Model.IntegratedHeatReleaseVector);
            }

            if (mAux.RTCDCDataInterface.Model.NormalizedHeatReleaseVector.IsDataValid) {
                mThermodynamicsVsCrankAngleChartViewModel.UpdateNHR(mAux.RTCDCDataInterface.Model.NormalizedHeatReleaseVector);
            }
        }

        /// <summary>
        /// Adds one point per metric at x = cycle number. For example, cycle 1200 with CA50 8.5
        /// adds (1200, 8.5) to the CA50 series. Without a valid cycle number nothing is added, and
        /// an invalid metric is skipped rather than plotted as a gap.
        /// </summary>
        private void UpdateCombustionMetricsTrendChart(CombustionMetricsTrendChartViewModel viewModel) {
            if (!mAux.Model.RTCDCDataInterface.Model.CycleNumber.IsDataValid) return;

            UInt32 x = mAux.Model.RTCDCDataInterface.Model.CycleNumber.Value.ToUInt32(null);

            if (mAux.RTCDCDataInterface.Model.SOC.IsDataValid) {
                viewModel.UpdateSOC(x, mAux.RTCDCDataInterface.Model.SOC.Value.ToDouble(null));
            }

            if (mAux.RTCDCDataInterface.Model.CA10.IsDataValid) {
                viewModel.UpdateCA10(x, mAux.RTCDCDataInterface.Model.CA10.Value.ToDouble(null));
            }

            if (mAux.RTCDCDataInterface.Model.CAx1.IsDataValid) {
                viewModel.UpdateCAx1(x, mAux.RTCDCDataInterface.Model.CAx1.Value.ToDouble(null));
            }

            if (mAux.RTCDCDataInterface.Model.CA50.IsDataValid) {
                viewModel.UpdateCA50(x, mAux.RTCDCDataInterface.Model.CA50.Value.ToDouble(null));
            }

            if (mAux.RTCDCDataInterface.Model.CAx2.IsDataValid) {
                viewModel.UpdateCAx2(x, mAux.RTCDCDataInterface.Model.CAx2.Value.ToDouble(null));
            }

            if (mAux.RTCDCDataInterface.Model.CA90.IsDataValid) {
                viewModel.UpdateCA90(x, mAux.RTCDCDataInterface.Model.CA90.Value.ToDouble(null));
            }

            if (mAux.RTCDCDataInterface.Model.BurnDuration.IsDataValid) {
                viewModel.UpdateBurnDuration(x, mAux.RTCDCDataInterface.Model.BurnDuration.Value.ToDouble(null));
            }

            if (mAux.RTCDCDataInterface.Model.PeakPressureCrankAngle.IsDataValid) {
                viewModel.UpdatePeakPressureCrankAngle(x, mAux.RTCDCDataInterface.Model.PeakPressureCrankAngle.Value.ToDouble(null));
            }

            if (mAux.RTCDCDataInterface.Model.PeakPressure.IsDataValid) {
                viewModel.UpdatePeakPressure(x, mAux.RTCDCDataInterface.Model.PeakPressure.Value.ToDouble(null));
            }

            // MAP feeds the trend chart's pegged-pressure series.
            if (mAux.RTCDCDataInterface.Model.MAP.IsDataValid) {
                viewModel.UpdatePeggedPressure(x, mAux.RTCDCDataInterface.Model.MAP.Value.ToDouble(null));
            }

            if (mAux.RTCDCDataInterface.Model.RateOfPressureRise.IsDataValid) {
                viewModel.UpdateRateOfPressureRise(x, mAux.RTCDCDataInterface.Model.RateOfPressureRise.Value.ToDouble(null));
            }

            if (mAux.RTCDCDataInterface.Model.PMEP.IsDataValid) {
                viewModel.UpdatePMEP(x, mAux.RTCDCDataInterface.Model.PMEP.Value.ToDouble(null));
            }

            if (mAux.RTCDCDataInterface.Model.IMEPNet.IsDataValid) {
                viewModel.UpdateIMEPNet(x, mAux.RTCDCDataInterface.Model.IMEPNet.Value.ToDouble(null));
            }

            if (mAux.RTCDCDataInterface.Model.IMEPGross.IsDataValid) {
                viewModel.UpdateIMEPGross(x, mAux.RTCDCDataInterface.Model.IMEPGross.Value.ToDouble(null));
            }

            if (mAux.RTCDCDataInterface.Model.HRRMax.IsDataValid) {
                viewModel.UpdateHRRMax(x, mAux.RTCDCDataInterface.Model.HRRMax.Value.ToDouble(null));
            }

            if (mAux.RTCDCDataInterface.Model.HRRMaxCrankAngle.IsDataValid) {
                viewModel.UpdateHRRMaxCrankAngle(x, mAux.RTCDCDataInterface.Model.HRRMaxCrankAngle.Value.ToDouble(null));
            }

            if (mAux.RTCDCDataInterface.Model.CumulativeHR.IsDataValid) {
                viewModel.UpdateCumlativeHR(x, mAux.RTCDCDataInterface.Model.CumulativeHR.Value.ToDouble(null));
            }

            if (mAux.RTCDCDataInterface.Model.MisfireStatus.IsDataValid) {
                viewModel.UpdateMisfireStatus(x, mAux.RTCDCDataInterface.Model.MisfireStatus.Value.ToDouble(null));
            }

            if (mAux.RTCDCDataInterface.Model.LatefireStatus.IsDataValid) {
                viewModel.UpdateLatefireStatus(x, mAux.RTCDCDataInterface.Model.LatefireStatus.Value.ToDouble(null));
            }

            if (mAux.RTCDCDataInterface.Model.CompressionGamma.IsDataValid) {
                viewModel.UpdateCompressionGamma(x, mAux.RTCDCDataInterface.Model.CompressionGamma.Value.ToDouble(null));
            }

            if (mAux.RTCDCDataInterface.Model.ExpansionGamma.IsDataValid) {
                viewModel.UpdateExpansionGamma(x, mAux.RTCDCDataInterface.Model.ExpansionGamma.Value.ToDouble(null));
            }

            if (mAux.RTCDCDataInterface.Model.KnockIntensity.IsDataValid) {
                viewModel.UpdateKnockIntensity(x, mAux.RTCDCDataInterface.Model.KnockIntensity.Value.ToDouble(null));
            }

            if (mAux.RTCDCDataInterface.Model.KnockMaxPressure.IsDataValid) {
                viewModel.UpdateKnockMaxPressure(x, mAux.RTCDCDataInterface.Model.KnockMaxPressure.Value.ToDouble(null));
            }

            if (mAux.RTCDCDataInterface.Model.KnockMaxRipple.IsDataValid) {
                viewModel.UpdateKnockMaxRipple(x, mAux.RTCDCDataInterface.Model.KnockMaxRipple.Value.ToDouble(null));
            }

            if (mAux.RTCDCDataInterface.Model.KnockRippleSum.IsDataValid) {
                viewModel.UpdateKnockRippleSum(x, mAux.RTCDCDataInterface.Model.KnockRippleSum.Value.ToDouble(null));
            }

            if (mAux.RTCDCDataInterface.Model.CombustionIntensity.IsDataValid) {
                viewModel.UpdateCombustionIntensity(x, mAux.RTCDCDataInterface.Model.CombustionIntensity.Value.ToDouble(null));
            }

            if (mAux.RTCDCDataInterface.Model.AverageSpeed.IsDataValid) {
                viewModel.UpdateAverageSpeed(x, mAux.RTCDCDataInterface.Model.AverageSpeed.Value.ToDouble(null));
            }
        }

        /// <summary>
        /// The historical chart receives the metrics view model, which UpdateCombustionMetrics has
        /// already filled for this cycle.
        /// </summary>
        private void UpdateCombustionPressureTraceHistoricalChart() {
            if (mAux.RTCDCDataInterface.Model.FullCycleCrankAngleVector.IsDataValid && mAux.RTCDCDataInterface.Model.FullCycleCylinderPressureVector.IsDataValid) {
                mCombustionPressureHistoricalChartViewModel.Update(mAux.RTCDCDataInterface.FullCycleCrankAngleVector, mAux.RTCDCDataInterface.Model.FullCycleCylinderPressureVector, mCombustionMetricsViewModel);
            }
        }

        /// <summary>
        /// Sets the chart's sampling frequency, window start angle and engine speed, with null for
        /// any invalid one, before handing over the sampled signal. Engine speed comes from the
        /// encoder interface. The signal is passed only when valid.
        /// </summary>
        private void UpdateKnockSignalVsSampleNumberChart() {
            if (mAux.KnockDataInterface.Model.SamplingFrequencyHz.IsDataValid)
                mKnockSignalVsSampleChartViewModel.SamplingFrequencyHz = mAux.KnockDataInterface.Model.SamplingFrequencyHz.Value.ToInt32(null);
            else
                mKnockSignalVsSampleChartViewModel.SamplingFrequencyHz = null;

            if (mAux.KnockDataInterface.Model.KnockWindowStartAngle.IsDataValid)
                mKnockSignalVsSampleChartViewModel.StartAngle = mAux.KnockDataInterface.Model.KnockWindowStartAngle.Value.ToDouble(null);
            else
                mKnockSignalVsSampleChartViewModel.StartAngle = null;

            if (mAux.EncoderDataInterface.Model.AverageSpeed.IsDataValid)
                mKnockSignalVsSampleChartViewModel.SpeedRPM = mAux.EncoderDataInterface.Model.AverageSpeed.Value.ToDouble(null);
            else
                mKnockSignalVsSampleChartViewModel.SpeedRPM = null;

            if (mAux.KnockDataInterface.Model.KnockWindowSampledSignal.IsDataValid)
                mKnockSignalVsSampleChartViewModel.Update(mAux.KnockDataInterface.Model.KnockWindowSampledSignal);
        }

        /// <summary>
        /// Builds the reference trace. The sampling frequency comes from the knock interface, while
        /// the start angle and signal come from the reference interface; the results go to
        /// ReferenceStartAngle and UpdateReference.
        /// </summary>
        private void UpdateKnockSignalVsSampleNumberChartReferenceData()
        {
            if (mAux.KnockDataInterface.Model.SamplingFrequencyHz.IsDataValid)
                mKnockSignalVsSampleChartViewModel.SamplingFrequencyHz = mAux.KnockDataInterface.Model.SamplingFrequencyHz.Value.ToInt32(null);
            else
                mKnockSignalVsSampleChartViewModel.SamplingFrequencyHz = null;

            if (mAux.KnockReferenceDataInterface.Model.KnockReferenceWindowStartAngle.IsDataValid)
                mKnockSignalVsSampleChartViewModel.ReferenceStartAngle = mAux.KnockReferenceDataInterface.Model.KnockReferenceWindowStartAngle.Value.ToDouble(null);
            else
                mKnockSignalVsSampleChartViewModel.ReferenceStartAngle = null;

            if (mAux.EncoderDataInterface.Model.AverageSpeed.IsDataValid)
                mKnockSignalVsSampleChartViewModel.SpeedRPM = mAux.EncoderDataInterface.Model.AverageSpeed.Value.ToDouble(null);
            else
                mKnockSignalVsSampleChartViewModel.SpeedRPM = null;

            if (mAux.KnockReferenceDataInterface.Model.KnockReferenceWindowSampledSignal.IsDataValid)
                mKnockSignalVsSampleChartViewModel.UpdateReference(mAux.KnockReferenceDataInterface.Model.KnockReferenceWindowSampledSignal);
        }

        /// <summary>
        /// Spectrum bands are drawn only when the band count and all five band items are valid;
        /// otherwise the band count is set to 0. These items are uploaded during
        /// RequestNewKnockData, right after the capture is armed.
        /// </summary>
        private void UpdateKnockFFTVsFrequencyNumberChart() {
            if (mAux.KnockConfigurationDataInterface.Model.KnockSpectrumNumberOfBands.IsDataValid &&
                mAux.KnockConfigurationDataInterface.Model.KnockSpectrumBand1.IsDataValid &&
                mAux.KnockConfigurationDataInterface.Model.KnockSpectrumBand2.IsDataValid &&
                mAux.KnockConfigurationDataInterface.Model.KnockSpectrumBand3.IsDataValid &&
                mAux.KnockConfigurationDataInterface.Model.KnockSpectrumBand4.IsDataValid &&
                mAux.KnockConfigurationDataInterface.Model.KnockSpectrumBand5.IsDataValid) {

                mKnockFFTVsFrequencyChartViewModel.UpdateNumberKnockSpectrumBands(mAux.KnockConfigurationDataInterface.Model.KnockSpectrumNumberOfBands.Value.ToInt32(null));
                mKnockFFTVsFrequencyChartViewModel.UpdateSpectrumBand(1, mAux.KnockConfigurationDataInterface.Model.KnockSpectrumBand1);
                mKnockFFTVsFrequencyChartViewModel.UpdateSpectrumBand(2, mAux.KnockConfigurationDataInterface.Model.KnockSpectrumBand2);
                mKnockFFTVsFrequencyChartViewModel.UpdateSpectrumBand(3, mAux.KnockConfigurationDataInterface.Model.KnockSpectrumBand3);
                mKnockFFTVsFrequencyChartViewModel.UpdateSpectrumBand(4, mAux.KnockConfigurationDataInterface.Model.KnockSpectrumBand4);
                mKnockFFTVsFrequencyChartViewModel.UpdateSpectrumBand(5, mAux.KnockConfigurationDataInterface.Model.KnockSpectrumBand5);
            }
            else {
                mKnockFFTVsFrequencyChartViewModel.UpdateNumberKnockSpectrumBands(0);
            }

            // The spectrum is redrawn only when the FFT magnitudes and their frequency axis are
            // both valid.
            if (mAux.KnockDataInterface.Model.KnockWindowFFT.IsDataValid && mAux.KnockDataInterface.Model.KnockWindowFrequencies.IsDataValid) {
                mKnockFFTVsFrequencyChartViewModel.UpdateKnockFFT(mAux.KnockDataInterface.Model.KnockWindowFrequencies, mAux.KnockDataInterface.Model.KnockWindowFFT);
            }
        }

        private void UpdateKnockFFTVsFrequencyNumberChartReferenceData()
        {
            if (mAux.KnockReferenceDataInterface.Model.KnockReferenceWindowFFT.IsDataValid && mAux.KnockReferenceDataInterface.Model.KnockReferenceWindowFrequencies.IsDataValid) {
                mKnockFFTVsFrequencyChartViewModel.UpdateReferenceFFT(mAux.KnockReferenceDataInterface.Model.KnockReferenceWindowFrequencies, mAux.KnockReferenceDataInterface.Model.KnockReferenceWindowFFT);
            }
        }

        /// <summary>
        /// Two-phase handshake for one RTCDC event. Phase one writes the cylinder, the conditional,
        /// its value, an optional counter reset and finally the visualization-state reset that arms
        /// a capture. Phase two checks the cylinder is unchanged, then polls the visualization
        /// state every 10 ms until EventDataAvailable. The method returns true only on that state.
        /// </summary>
        private Boolean RequestNewRTCDCData() {
            XCPUploadResult uploadResult;
            XCPDownloadResult downloadResult;
            // Value written to the visualization state to arm the next capture; the device reports
            // EventDataAvailable once an event matching the settings has been captured.
            XCPEnumeratedValue resetValue = new XCPEnumeratedValue(0, "EventDataNotAvailable");

            IDataItem visState = mAux.RTCDCDataInterface.Model.VisualizationState;
            IDataItem resetCounter = mAux.RTCDCDataInterface.Model.ResetCycleCounter;
            IDataItem cylSelect = mAux.RTCDCDataInterface.Model.CylinderSelect;
            IDataItem combCondition = mAux.RTCDCDataInterface.Model.CombustionMetricConditonal;
            IDataItem combValue = mAux.RTCDCDataInterface.Model.CombustionMetricConditonalValue;
            // Snapshot of the selected cylinder. Comparing it by reference to the live Cylinder
            // later detects a user or sequencer change during the handshake.
            CylinderViewModel cyl = Cylinder;
            RTCDCCombustionMetricConditional metricCondition = RTCDCCombustionMetricConditional;
            Single metricConditionValue = RTCDCCombustionMetricConditionalValue;

            while (State == OverviewState.Run && mAux.State == LECMConnectionState.Connected) {
                // Any failed download waits 10 ms and restarts the loop from the top, so the
                // cylinder and conditional are rewritten before the capture is armed. The live
                // Cylinder is sent, or 0 when none is selected.
                if (!mAux.Connection.Download(cylSelect.Variable, (Cylinder == null) ? 0 : Cylinder.Number, out downloadResult)) {
                    Thread.Sleep(10);
                    continue;
                }

                // Re-read on every attempt so a retry sends the user's latest condition and
                // threshold.
                metricCondition = RTCDCCombustionMetricConditional;
                metricConditionValue = RTCDCCombustionMetricConditionalValue;

                // The condition enum is sent as a single byte.
                if (!mAux.Connection.Download(combCondition.Variable, (Byte)metricCondition, out downloadResult)) {
                    Thread.Sleep(10);
                    continue;
                }

                if (!mAux.Connection.Download(combValue.Variable, metricConditionValue, out downloadResult)) {
                    Thread.Sleep(10);
                    continue;
                }

                if (ResetRTCDCCycleCounterOnNextEvent) {
                    if (!mAux.Connection.Download(resetCounter.Variable, true, out downloadResult)) {
                        Thread.Sleep(10);
                        continue;
                    }

                    // The flag is cleared on the UI thread only after the device accepted the
                    // reset write.
                    mUIContext.Post(x => ResetRTCDCCycleCounterOnNextEvent = false, null);
                }

                if (!mAux.Connection.Download(visState.Variable, resetValue, out downloadResult)) {
                    Thread.Sleep(10);
                    continue;
                }

                // Leaves the loop after the arming write succeeds. The loop also ends without
                // arming when State leaves Run or the connection drops.
                break;
            }

            // Reached after arming, or after the loop ended early. A null, invalid or changed
            // cylinder ends the request with false. InvalidCylinder is posted only if not already
            // set, which avoids repeated notifications.
            if (Cylinder == null || !Cylinder.IsValid || cyl != Cylinder) {
                if (RTCDCCommunicationStatus != OverviewCommunicationStatus.InvalidCylinder) {
                    mUIContext.Post(x => RTCDCCommunicationStatus = OverviewCommunicationStatus.InvalidCylinder, null);
                }

                return false;
            }

            // Posted even when the loop above ended because State left Run; in that case the wait
            // loop below does not run and the method returns false.
            mUIContext.Post(x => RTCDCCommunicationStatus = OverviewCommunicationStatus.WaitingForEvent, null);

            while (State == OverviewState.Run && mAux.State == LECMConnectionState.Connected) {
                // Leaving the wait on a cylinder change returns false, so the next tick starts a
                // fresh handshake for the new cylinder.
                if (Cylinder == null || !Cylinder.IsValid || cyl != Cylinder || mAux.RTCDCDataInterface.DataInterfaceStatus != DataInterfaceStatus.Supported) {
                    break;
                }

                // A condition or value changed by the user while waiting is sent to the device
                // without re-arming. A failed write ends the wait and returns false.
                if (metricCondition != RTCDCCombustionMetricConditional || metricConditionValue != RTCDCCombustionMetricConditionalValue) {
                    metricCondition = RTCDCCombustionMetricConditional;
                    metricConditionValue = RTCDCCombustionMetricConditionalValue;

                    if (!mAux.Connection.Download(combCondition.Variable, (Byte)metricCondition, out downloadResult)) {
                        Thread.Sleep(10);
                        break;
                    }

                    if (!mAux.Connection.Download(combValue.Variable, metricConditionValue, out downloadResult)) {
                        Thread.Sleep(10);
                        break;
                    }
                }

                // A failed upload, or a value that is not an enumerated value, is retried after 10
                // ms.
                if (!mAux.Connection.Upload(visState.Variable, out uploadResult) || !(uploadResult.Value is XCPEnumeratedValue)) {
                    Thread.Sleep(10);
                    continue;
                }

                if (((XCPEnumeratedValue)uploadResult.Value).StringValue == "EventDataAvailable") {
                    return true;
                }

                // The wait continues as long as State is Run, the connection is up and the
                // cylinder is unchanged.
                Thread.Sleep(10);
            }

            return false;
        }

        /// <summary>
        /// Knock handshake. It returns false at once without a selected window or with a negative
        /// Index. Phase one selects the window, sends the FFT start frequency if the FFT chart is
        /// shown, applies an optional counter reset and arms the capture, then uploads the band
        /// configuration. Phase two polls for NewDataAvailable every 10 ms.
        /// </summary>
        private Boolean RequestNewKnockData() {
            XCPUploadResult uploadResult;
            XCPDownloadResult downloadResult;
            XCPEnumeratedValue resetValue = new XCPEnumeratedValue(0, "UpdatePending");

            IDataItem visState = mAux.KnockDataInterface.Model.WindowVisualizationState;
            IDataItem resetCounter = mAux.KnockDataInterface.Model.ResetWindowEventCounter;
            IDataItem knockWindSelect = mAux.KnockDataInterface.Model.KnockWindowSelect;

            IDataItem startFrequency = mAux.KnockConfigurationDataInterface.Model.KnockSpectrumViewStartFrequency;
            IDataItem numberOfBands = mAux.KnockConfigurationDataInterface.Model.KnockSpectrumNumberOfBands;
            IDataItem band1 = mAux.KnockConfigurationDataInterface.Model.KnockSpectrumBand1;
            IDataItem band2 = mAux.KnockConfigurationDataInterface.Model.KnockSpectrumBand2;
            IDataItem band3 = mAux.KnockConfigurationDataInterface.Model.KnockSpectrumBand3;
            IDataItem band4 = mAux.KnockConfigurationDataInterface.Model.KnockSpectrumBand4;
            IDataItem band5 = mAux.KnockConfigurationDataInterface.Model.KnockSpectrumBand5;

            // Snapshot used to end the wait when the user selects another window.
            KnockWindowViewModel cw = KnockWindow;

            if (cw == null || cw.Index < 0) {
                return false;
            }
           
            while (State == OverviewState.Run && mAux.State == LECMConnectionState.Connected) {
                if (!mAux.Connection.Download(knockWindSelect.Variable, cw.Index, out downloadResult)) {
                    Thread.Sleep(10);
                    continue;
                }

                // The FFT start frequency is downloaded only while the FFT chart sits in a slot.
                if (IsChartContextVisible(KnockFFTVsFrequencyChartViewModel)) {
                    if (!mAux.Connection.Download(startFrequency.Variable, KnockFFTVsFrequencyChartViewModel.FFTStartFrequency, out downloadResult)) {
                        Thread.Sleep(10);
                        continue;
                    }
                }

                if (ResetKnockCycleCounterOnNextEvent) {
                    if (!mAux.Connection.Download(resetCounter.Variable, true, out downloadResult)) {
                        Thread.Sleep(10);
                        continue;
                    }

                    mUIContext.Post(x => ResetKnockCycleCounterOnNextEvent = false, null);
                }

                if (!mAux.Connection.Download(visState.Variable, resetValue, out downloadResult)) {
                    Thread.Sleep(10);
                    continue;
                }

                // We're free to initiate the next event capture even before we download the data to the host
                // so we should get it ASAP to minimize the chance we're looking at the wrong upload values

                if (mAux.Connection.Upload(numberOfBands.Variable, out uploadResult) && !uploadResult.HasError)
                    mAux.KnockConfigurationDataInterface.Model.KnockSpectrumNumberOfBands.UpdateValue(uploadResult.Value);
                else
                    mAux.KnockConfigurationDataInterface.Model.KnockSpectrumNumberOfBands.ResetValue();

                // Band uploads are single attempts. A failed one resets that item, which then
                // fails the validity check in UpdateKnockFFTVsFrequencyNumberChart and sets the
                // band count to 0.
                if (mAux.Connection.Upload(band1.Variable, out uploadResult) && !uploadResult.HasError)
                    mAux.KnockConfigurationDataInterface.Model.KnockSpectrumBand1.UpdateValue(uploadResult.Value);
                else
                    mAux.KnockConfigurationDataInterface.Model.KnockSpectrumBand1.ResetValue();

                if (mAux.Connection.Upload(band2.Variable, out uploadResult) && !uploadResult.HasError)
                    mAux.KnockConfigurationDataInterface.Model.KnockSpectrumBand2.UpdateValue(uploadResult.Value);
                else
                    mAux.KnockConfigurationDataInterface.Model.KnockSpectrumBand2.ResetValue();

                if (mAux.Connection.Upload(band3.Variable, out uploadResult) && !uploadResult.HasError)
                    mAux.KnockConfigurationDataInterface.Model.KnockSpectrumBand3.UpdateValue(uploadResult.Value);
                else
                    mAux.KnockConfigurationDataInterface.Model.KnockSpectrumBand3.ResetValue();

                if (mAux.Connection.Upload(band4.Variable, out uploadResult) && !uploadResult.HasError)
                    mAux.KnockConfigurationDataInterface.Model.KnockSpectrumBand4.UpdateValue(uploadResult.Value);
                else
                    mAux.KnockConfigurationDataInterface.Model.KnockSpectrumBand4.ResetValue();

                if (mAux.Connection.Upload(band5.Variable, out uploadResult) && !uploadResult.HasError)
                    mAux.KnockConfigurationDataInterface.Model.KnockSpectrumBand5.UpdateValue(uploadResult.Value);
                else
                    mAux.KnockConfigurationDataInterface.Model.KnockSpectrumBand5.ResetValue();

                break;
            }

            // Posted even when phase one ended because State left Run; the wait loop then ends
            // immediately and the method returns false.
            mUIContext.Post(x => KnockCommunicationStatus = OverviewCommunicationStatus.WaitingForEvent, null);

            while (State == OverviewState.Run && mAux.State == LECMConnectionState.Connected) {
                // A null or different window (compared by reference), or an unsupported interface,
                // ends the wait with false.
                if (KnockWindow == null || cw != KnockWindow || mAux.KnockDataInterface.DataInterfaceStatus != DataInterfaceStatus.Supported) {
                    break;
                }

                if (!mAux.Connection.Upload(visState.Variable, out uploadResult) || !(uploadResult.Value is XCPEnumeratedValue)) {
                    Thread.Sleep(10);
                    continue;
                }

                if (((XCPEnumeratedValue)uploadResult.Value).StringValue == "NewDataAvailable") {
                    return true;
                }

                Thread.Sleep(10);
            }

            return false;
        }

        /// <summary>
        /// Reference handshake works differently from the other two. It selects the window once,
        /// reads the visualization state, and returns false at once unless NewDataAvailable is
        /// reported. On new data it applies an optional counter reset, re-arms with UpdatePending,
        /// posts WaitingForEvent and returns true, so a tick without fresh reference data does not
        /// block.
        /// </summary>
        private Boolean RequestNewKnockReferenceData() {
            XCPUploadResult uploadResult;
            XCPDownloadResult downloadResult;
            XCPEnumeratedValue resetValue = new XCPEnumeratedValue(0, "UpdatePending");

            IDataItem visState = mAux.KnockReferenceDataInterface.Model.ReferenceWindowVisualizationState;
            IDataItem resetCounter = mAux.KnockReferenceDataInterface.Model.ResetReferenceWindowEventCounter;

            IDataItem knockReferenceWindSelect = mAux.KnockReferenceDataInterface.Model.KnockReferenceWindowSelect;

            KnockWindowViewModel cw = KnockReferenceWindow;

            if (cw == null || cw.Index < 0) {
                return false;
            }

            // Single attempt. If this write fails, success is false, the loop is skipped and the
            // method returns false; the next tick tries again.
            var success = mAux.Connection.Download(knockReferenceWindSelect.Variable, cw.Index, out downloadResult);

            while (State == OverviewState.Run && success && mAux.State == LECMConnectionState.Connected) {
                if (mAux.KnockReferenceDataInterface.DataInterfaceStatus != DataInterfaceStatus.Supported) {
                    break;
                }

                if (!mAux.Connection.Upload(visState.Variable, out uploadResult) || !(uploadResult.Value is XCPEnumeratedValue)) {
                    Thread.Sleep(10);
                    continue;
                }

                // Any state other than NewDataAvailable ends this call; there is no waiting loop
                // as in the knock handshake.
                if (((XCPEnumeratedValue)uploadResult.Value).StringValue != "NewDataAvailable") {
                    break;
                }
                else {
                    if (ResetKnockReferenceCycleCounterOnNextEvent) {
                        if (!mAux.Connection.Download(resetCounter.Variable, true, out downloadResult)) {
                            Thread.Sleep(10);
                            break;
                        }

                        mUIContext.Post(x => ResetKnockReferenceCycleCounterOnNextEvent = false, null);
                    }

                    // Re-arming happens after new data is seen and before the caller uploads it,
                    // matching the note in RequestNewKnockData about starting the next capture
                    // early.
                    if (!mAux.Connection.Download(visState.Variable, resetValue, out downloadResult)) {
                        Thread.Sleep(10);
                        break;
                    }

                    mUIContext.Post(x => KnockReferenceCommunicationStatus = OverviewCommunicationStatus.WaitingForEvent, null);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Uploads all item variables in one batched call. The returned task completes after the
        /// values are written into the items. If the upload faulted or was canceled, the items keep
        /// their old values.
        /// </summary>
        private Task UpdateData(IEnumerable<IDataItem> dataItems) {
            var task = mAux.Connection.Upload(dataItems.Select(x => x.Variable).ToArray());
            return task.ContinueWith(tsk => {
                if (!tsk.IsFaulted && !tsk.IsCanceled) {
                    var results = tsk.Result;

                    // Results are matched to items by position, so result i must belong to
                    // variable i of the request. Callers pass arrays, so Count and ElementAt index
                    // directly instead of re-running a query.
                    for (Int32 i = 0; i < dataItems.Count(); i++) {
                        var item = dataItems.ElementAt(i);
                        item.UpdateValue(results.ElementAt(i).Value);
                    }
                }
            });
        }
        /// <summary>
        /// Reference comparison across all four slots, so a chart counts as visible if it sits in
        /// any slot.
        /// </summary>
        private Boolean IsChartContextVisible(Object chartContext) {
            return mChartDataContexts.Any(x => x == chartContext);
        }

        /// <summary>
        /// The command properties return the RelayCommand instances built in the constructor, for
        /// binding.
        /// </summary>
        public ICommand SetStateCommand {
            get { return mSetStateCommand; }
        }

        public ICommand SetWindowLayoutCommand {
            get { return mSetWindowLayoutCommand; }
        }

        public ICommand SelectChart1Command {
            get { return mSelectChart1Command; }
        }

        public ICommand SelectChart2Command {
            get { return mSelectChart2Command; }
        }

        public ICommand SelectChart3Command {
            get { return mSelectChart3Command; }
        }

        public ICommand SelectChart4Command {
            get { return mSelectChart4Command; }
        }

        public ICommand SaveCurrentViewCommand {
            get { return mSaveCurrentViewCommand; }
        }

        public ICommand DeleteViewCommand {
            get { return mDeleteViewCommand; }
        }

        public ICommand SetViewCommand {
            get { return mSetViewCommand; }
        }

        public ICommand ExportDataRecordsToFileCommand {
            get { return mExportDataRecordsToFileCommand; }
        }

        public ICommand ClearDataRecordsCommand {
            get { return mClearDataRecordsCommand; }
        }

        public ICommand SnapAllCommand {
            get { return mSnapAllCommand; }
        }

        public ICommand ClearSnapAllCommand {
            get { return mClearSnapAllCommand; }
        }

        public ICommand ClearChartsCommand {
            get { return mClearChartsCommand; }
        }

        /// <summary>
        /// The setter is private, so State changes only through SetStateCommand or the polling
        /// task's pause-after-upload step. Each assignment also enables or disables the poll timer.
        /// </summary>
        public OverviewState State {
            get { return mState; }
            private set {
                mState = value;
                mBackgroundDataItemUpdateTimer.IsEnabled = mState == OverviewState.Run;
                UpdateProperty("State");
            }
        }

        /// <summary>
        /// Written both through posts on the UI context and directly from the pool thread, so
        /// bindings can be notified from either thread.
        /// </summary>
        public OverviewCommunicationStatus RTCDCCommunicationStatus {
            get { return mRTCDCCommunicationStatus; }
            private set {
                mRTCDCCommunicationStatus = value;
                UpdateProperty("RTCDCCommunicationStatus");
            }
        }

        public OverviewCommunicationStatus KnockCommunicationStatus {
            get { return mKnockCommunicationStatus; }
            private set {
                mKnockCommunicationStatus = value;
                UpdateProperty("KnockCommunicationStatus");
            }
        }

        public OverviewCommunicationStatus KnockReferenceCommunicationStatus {
            get { return mKnockReferenceCommunicationStatus; }
            private set {
                mKnockReferenceCommunicationStatus = value;
                UpdateProperty("KnockReferenceCommunicationStatus");
            }
        }

        /// <summary>
        /// Before switching, the current four slots are cached under the old layout, then any
        /// cached slots for the new layout are restored and the slots beyond its capacity are
        /// emptied. Example: TwoByTwo holding A,B,C,D, switched to OneByOne with no cache, keeps A
        /// and empties the rest. Switching back to TwoByTwo stores [A,null,null,null] for OneByOne
        /// and restores A,B,C,D.
        /// </summary>
        public OverviewWindowLayout WindowLayout {
            get {
                return mWindowLayout;
            }
            set {
                // The params call builds a new array, so the cached copy does not change when
                // mChartDataContexts is later modified.
                mChartDataContextCache.Cache(
                    mWindowLayout,
                    Chart1DataContext,
                    Chart2DataContext,
                    Chart3DataContext,
                    Chart4DataContext);

                mWindowLayout = value;

                Object[] ctxs;

                switch (mWindowLayout) {
                    case OverviewWindowLayout.OneByTwo:
                        // OneByTwo uses the first two cached entries and empties slots 3 and 4
                        // whether or not a cache entry exists.
                        if (mChartDataContextCache.ReadCache(mWindowLayout, out ctxs)) {
                            Chart1DataContext = ctxs[0];
                            Chart2DataContext = ctxs[1];
                        }

                        Chart3DataContext = null;
                        Chart4DataContext = null;
                        break;
                    case OverviewWindowLayout.OneByOne:
                        if (mChartDataContextCache.ReadCache(mWindowLayout, out ctxs)) {
                            Chart1DataContext = ctxs[0];
                        }

                        Chart2DataContext = null;
                        Chart3DataContext = null;
                        Chart4DataContext = null;
                        break;
                    case OverviewWindowLayout.TwoByTwo:
                        if (mChartDataContextCache.ReadCache(mWindowLayout, out ctxs)) {
                            Chart1DataContext = ctxs[0];
                            Chart2DataContext = ctxs[1];
                            Chart3DataContext = ctxs[2];
                            Chart4DataContext = ctxs[3];
                        }
                        // TwoByTwo with no cache entry leaves all four slots as they are.
                        break;
                }

                UpdateProperty("WindowLayout");
            }
        }

        /// <summary>
        /// Each slot setter also raises the two visibility properties because they are computed
        /// from the slots. The polling task reads them to decide which streams to request.
        /// </summary>
        public Object Chart1DataContext {
            get {
                return mChartDataContexts[CHART1_DATACONTEXT_INDEX];
            }
            private set {
                mChartDataContexts[CHART1_DATACONTEXT_INDEX] = value;
                UpdateProperty("Chart1DataContext");
                UpdateProperty("IsAnyRTCDCChartVisible");
                UpdateProperty("IsAnyKnockChartVisible");
            }
        }

        public Object Chart2DataContext {
            get {
                return mChartDataContexts[CHART2_DATACONTEXT_INDEX];
            }
            private set {
                mChartDataContexts[CHART2_DATACONTEXT_INDEX] = value;
                UpdateProperty("Chart2DataContext");
                UpdateProperty("IsAnyRTCDCChartVisible");
                UpdateProperty("IsAnyKnockChartVisible");
            }
        }

        public Object Chart3DataContext {
            get {
                return mChartDataContexts[CHART3_DATACONTEXT_INDEX];
            }
            private set {
                mChartDataContexts[CHART3_DATACONTEXT_INDEX] = value;
                UpdateProperty("Chart3DataContext");
                UpdateProperty("IsAnyRTCDCChartVisible");
                UpdateProperty("IsAnyKnockChartVisible");
            }
        }

        public Object Chart4DataContext {
            get {
                return mChartDataContexts[CHART4_DATACONTEXT_INDEX];
            }
            private set {
                mChartDataContexts[CHART4_DATACONTEXT_INDEX] = value;
                UpdateProperty("Chart4DataContext");
                UpdateProperty("IsAnyRTCDCChartVisible");
                UpdateProperty("IsAnyKnockChartVisible");
            }
        }

        /// <summary>
        /// True when any slot holds one of the RTCDC chart instances, including any of the four
        /// trend charts.
        /// </summary>
        public Boolean IsAnyRTCDCChartVisible {
            get {
                return mChartDataContexts.Any(x => x != null && (x == mPVChartViewModel || x == mVolumeVsCrankAngleViewModel || x == mMotoredPressureVsCrankAngleViewModel || x == mThermodynamicsVsCrankAngleChartViewModel || x == mPressureTraceViewModel || x == mCombustionPressureHistoricalChartViewModel || mCombustionMetricsTrendChartViewModels.Any(y => y == x)));
            }
        }

        /// <summary>
        /// True when a slot holds either knock chart; this gates both the knock and the reference
        /// stream.
        /// </summary>
        public Boolean IsAnyKnockChartVisible {
            get {
                return mChartDataContexts.Any(x => x != null && (x == mKnockSignalVsSampleChartViewModel || x == mKnockFFTVsFrequencyChartViewModel)); 
            }
        }

        public PVDiagramChartViewModel PVChartViewModel {
            get {
                return mPVChartViewModel;
            }
        }

        public PressureTraceChartViewModel PressureTraceViewModel {
            get {
                return mPressureTraceViewModel;
            }
        }

        public VolumeVsCrankAngleChartViewModel VolumeVsCrankAngleViewModel {
            get {
                return mVolumeVsCrankAngleViewModel;
            }
        }

        public MotoredPressureVsCrankAngleChartViewModel MotoredPressureVsCrankAngleViewModel {
            get {
                return mMotoredPressureVsCrankAngleViewModel;
            }
        }

        public ThermodynamicsVsCrankAngleChartViewModel ThermodynamicsVsCrankAngleViewModel {
            get {
                return mThermodynamicsVsCrankAngleChartViewModel;
            }
        }

        public CombustionMetricsTrendChartViewModel[] CombustionMetricsTrendChartViewModels {
            get {
                return mCombustionMetricsTrendChartViewModels;
            }
        }

        public CombustionPressureHistoricalChartViewModel CombustionPressureHistoricalChartViewModel {
            get {
                return mCombustionPressureHistoricalChartViewModel;
            }
        }

        public KnockSignalVsSampleChartViewModel KnockSignalVsSampleChartViewModel {
            get {
                return mKnockSignalVsSampleChartViewModel;
            }
        }

        public KnockFFTVsFrequencyChartViewModel KnockFFTVsFrequencyChartViewModel {
            get {
                return mKnockFFTVsFrequencyChartViewModel;
            }
        }

        /// <summary>
        /// The setter replaces only this field and raises ChartOptions; the chart view models were
        /// handed the instance created in the constructor.
        /// </summary>
        public GenericChartOptionsViewModel ChartOptions {
            get {
                return mChartOptionsViewModel;
            }
            private set {
                mChartOptionsViewModel = value;
                UpdateProperty("ChartOptions");
            }
        }

        public CombustionMetricsViewModel CombustionMetrics {
            get {
                return mCombustionMetricsViewModel;
            }
        }

        public KnockWindowMetricsViewModel KnockWindowMetrics {
            get {
                return mKnockWindowMetricsViewModel;
            }
        }

        /// <summary>
        /// Set to true by the user. The matching request method writes the reset to the device and
        /// posts the flag back to false.
        /// </summary>
        public Boolean ResetRTCDCCycleCounterOnNextEvent {
            get {
                return mResetRTCDCCycleCounterOnNextEvent;
            }
            set {
                mResetRTCDCCycleCounterOnNextEvent = value;
                UpdateProperty("ResetRTCDCCycleCounterOnNextEvent");
            }
        }

        public Boolean ResetKnockCycleCounterOnNextEvent {
            get {
                return mResetKnockCycleCounterOnNextEvent;
            }
            set {
                mResetKnockCycleCounterOnNextEvent = value;
                UpdateProperty("ResetKnockCycleCounterOnNextEvent");
            }
        }

        public Boolean ResetKnockReferenceCycleCounterOnNextEvent {
            get {
                return mResetKnockReferenceCycleCounterOnNextEvent;
            }
            set {
                mResetKnockReferenceCycleCounterOnNextEvent = value;
                UpdateProperty("ResetKnockReferenceCycleCounterOnNextEvent");
            }
        }

        /// <summary>
        /// No equality check, so assigning the same cylinder still clears the RTCDC charts and
        /// metrics. Clearing is skipped while the sequencer is enabled, because the sequencer
        /// reassigns Cylinder after every upload and would wipe the charts each cycle. A change
        /// also ends a pending RTCDC wait.
        /// </summary>
        public CylinderViewModel Cylinder {
            get {
                return mCylinder;
            }
            set {
                mCylinder = value;

                if (!mSequencerRibbonViewModel.IsEnabled) {
                    ClearRTCDCCharts();
                }

                UpdateProperty("Cylinder");
            }
        }

        /// <summary>
        /// These lists come straight from the connection's interfaces and are null when the
        /// interface chain is null.
        /// </summary>
        public IEnumerable<CylinderViewModel> SupportedCylinders {
            get {
                return mAux?.EngineConfigurationDataInterface?.SupportedCylinders;
            }
        }

        public IEnumerable<KnockWindowViewModel> SupportedKnockWindows {
            get {
                return mAux?.KnockDataInterface?.KnockWindows;
            }
        }

        public IEnumerable<KnockWindowViewModel> SupportedKnockReferenceWindows {
            get {
                return mAux?.KnockReferenceDataInterface?.KnockWindows;
            }
        }

        public SequencerRibbonViewModel SequencerRibbonViewModel {
            get { return mSequencerRibbonViewModel; }
        }

        /// <summary>
        /// With auto-set on, the reference window follows the knock window. Off selects the
        /// reference Off entry; otherwise the reference entry with the same Index is chosen, for
        /// example Index 2 selects reference Index 2. The result is null when none matches or the
        /// knock window is null. The knock charts are then cleared, and a pending knock wait ends
        /// because its window snapshot no longer matches.
        /// </summary>
        public KnockWindowViewModel KnockWindow {
            get {
                return mKnockWindow;
            }
            set {
                mKnockWindow = value;

                if (AutoSetKnockReferenceWindow) {
                    if (value != null) {
                        if (value.KnockWindow == KnockWindowSelect.Off) {
                            KnockReferenceWindow = SupportedKnockReferenceWindows.FirstOrDefault(x => x.KnockWindow == KnockWindowSelect.Off);
                        }
                        else {
                            KnockReferenceWindow = SupportedKnockReferenceWindows.FirstOrDefault(x => x.Index == value.Index);
                        }
                    }
                    else {
                        KnockReferenceWindow = null;
                    }
                }

                ClearKnockCharts();
                UpdateProperty("KnockWindow");
            }
        }

        /// <summary>
        /// Every assignment clears the knock charts, including when the knock window setter assigns
        /// it, so one knock window change can clear them twice.
        /// </summary>
        public KnockWindowViewModel KnockReferenceWindow {
            get {
                return mKnockReferenceWindow;
            }
            set {
                mKnockReferenceWindow = value;

                ClearKnockCharts();
                UpdateProperty("KnockReferenceWindow");
            }
        }

        /// <summary>
        /// Enabling it re-assigns KnockWindow to itself so the reference window is synced
        /// immediately; this also clears the knock charts.
        /// </summary>
        public Boolean AutoSetKnockReferenceWindow {
            get {
                return mAutoSetKnockReferenceWindow;
            }
            set {
                mAutoSetKnockReferenceWindow = value;

                if (value) {
                    KnockWindow = KnockWindow;
                }

                UpdateProperty("AutoSetKnockReferenceWindow");
            }
        }

        public RTCDCDataRecorderViewModel RTCDCRecorder {
            get {
                return mRTCDCRecorder;
            }
        }

        public KnockDataRecorderViewModel KnockRecorder {
            get {
                return mKnockRecorder;
            }
        }

        public Boolean ShowKnockTheoreticalFrequencyCalculator {
            get {
                return mShowKnockTheoreticalFrequencyCalculator;
            }
            set {
                mShowKnockTheoreticalFrequencyCalculator = value;
                UpdateProperty("ShowKnockTheoreticalFrequencyCalculator");
            }
        }

        public TheoreticalKnockSpectrumBandsFormulaViewModel TheoreticalKnockSpectrumBandsFormulaViewModel {
            get {
                return mTheoreticalKnockSpectrumBandsFormulaViewModel;
            }
        }

        /// <summary>
        /// Read by RequestNewRTCDCData on each arming attempt and while waiting, so a change is
        /// sent to the device without restarting the handshake.
        /// </summary>
        public RTCDCCombustionMetricConditional RTCDCCombustionMetricConditional {
            get {
                return mRTCDCCombustionMetricConditional;
            }
            set {
                mRTCDCCombustionMetricConditional = value;
                UpdateProperty("RTCDCCombustionMetricConditional");
            }
        }

        public float RTCDCCombustionMetricConditionalValue {
            get {
                return mRTCDCCombustionMetricConditionalValue;
            }
            set {
                mRTCDCCombustionMetricConditionalValue = value;
                UpdateProperty("RTCDCCombustionMetricConditionalValue");
            }
        }

        /// <summary>
        /// Takes effect only when the conditional is not Any and the RTCDC recorder has recording
        /// enabled; see the end of the RTCDC branch in the timer task.
        /// </summary>
        public Boolean RTCDCCombustionMetricConditionalPauseAfterUpload {
            get {
                return mRTCDCCombustionMetricConditionalPauseAfterUpload;
            }
            set {
                mRTCDCCombustionMetricConditionalPauseAfterUpload = value;
                UpdateProperty("RTCDCCombustionMetricConditionalPauseAfterUpload");
            }
        }

        #region Commands

        private ICommand mSetWindowLayoutCommand;

        private ICommand mSetStateCommand;

        private ICommand mSelectChart1Command;
        private ICommand mSelectChart2Command;
        private ICommand mSelectChart3Command;
        private ICommand mSelectChart4Command;

        private ICommand mSaveCurrentViewCommand;
        private ICommand mDeleteViewCommand;
        private ICommand mSetViewCommand;

        private ICommand mExportDataRecordsToFileCommand;
        private ICommand mClearDataRecordsCommand;

        private ICommand mSnapAllCommand;
        private ICommand mClearSnapAllCommand;

        private ICommand mClearChartsCommand;

        /// <summary>
        /// Slot selection is always allowed; the parameter becomes the slot's content as-is, and
        /// null empties the slot.
        /// </summary>
        private Boolean CanExecuteSelectChart1Command(Object parameter) {
            return true;
        }

        private void ExecuteSelectChart1Command(Object parameter) {
            Chart1DataContext = parameter;
        }

        private Boolean CanExecuteSelectChart2Command(Object parameter) {
            return true;
        }

        private void ExecuteSelectChart2Command(Object parameter) {
            Chart2DataContext = parameter;
        }

        private Boolean CanExecuteSelectChart3Command(Object parameter) {
            return true;
        }

        private void ExecuteSelectChart3Command(Object parameter) {
            Chart3DataContext = parameter;
        }

        private Boolean CanExecuteSelectChart4Command(Object parameter) {
            return true;
        }

        private void ExecuteSelectChart4Command(Object parameter) {
            Chart4DataContext = parameter;
        }

        /// <summary>
        /// Disabled for parameters that are not OverviewState and for the state already active, so
        /// Run cannot be re-issued while running.
        /// </summary>
        private Boolean CanExecuteSetState(Object parameter) {
            if (parameter is OverviewState) {
                OverviewState state = (OverviewState)parameter;
                return State != state;
            }
            
            return false;
        }

        private void ExecuteSetState(Object parameter) {
            if (parameter is OverviewState) {
                State = (OverviewState)parameter;
            }
        }

        /// <summary>
        /// Requires a string name that passes IsValidFileName.
        /// </summary>
        private Boolean CanExecuteSaveCurrentViewCommand(Object parameter) {
            if (parameter is String && ((String)parameter).IsValidFileName()) {
                OverviewUserView vw = mAppCacheManagerViewModel.OverviewUserViews.FirstOrDefault(x => x.Name == (String)parameter);

                if (vw != null && vw.IsReadOnly) {
                    return false; // we're trying to save to a predefined user view
                }

                return true; // we don't care if a view with the specified name exists
            }

            return false;
        }

        /// <summary>
        /// Reuses the existing view with the same name, or creates a new one, and passes both it
        /// and this view model to AddOverviewUserView.
        /// </summary>
        private void ExecuteSaveCurrentViewCommand(Object parameter) {
            String name = parameter as String;
            OverviewUserView view = mAppCacheManagerViewModel.OverviewUserViews.FirstOrDefault(x => x.Name == name);

            if (view == null) {
                view = new OverviewUserView(name);
            }
            
            mAppCacheManagerViewModel.AddOverviewUserView(view, this);
        }

        /// <summary>
        /// Enabled for any string. Deletion asks for confirmation and then removes the view by
        /// name.
        /// </summary>
        private Boolean CanExecuteDeleteViewCommand(Object parameter) {
            return parameter is String;
        }

        private void ExecuteDeleteViewCommand(Object parameter) {
            if (MessageBox.Show("The view cannot be recovered once removed.  Are you sure you want to delete the view?", "Delete View", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes) {
                mAppCacheManagerViewModel.RemoveOverviewUserView((String)parameter);
            }
        }

        private Boolean CanExecuteSetViewCommand(Object parameter) {
            return true;
        }

        /// <summary>
        /// Non-view parameters are ignored. After a restore, the view's name is remembered for
        /// GetLastSelectedUserViewName.
        /// </summary>
        private void ExecuteSetViewCommand(Object parameter) {
            OverviewUserView v = (parameter as OverviewUserView);

            if (v != null) {
                v.Restore(this);
                mLastSelectedUserView = v.Name;
            }
        }

        /// <summary>
        /// Export needs a recorder that is not in Run and holds at least one record.
        /// </summary>
        private Boolean CanExecuteExportDataRecordsToFile(Object parameter) {
            IDataRecorder recorder = parameter as IDataRecorder;
            return recorder != null && recorder.State != DataRecorderState.Run && recorder.Count > 0;
        }

        /// <summary>
        /// The dialog has a single filter, and FilterIndex is 1-based, so index 1 is the .mat
        /// entry. Any exception from the dialog or the export is shown in an error message box
        /// instead of propagating.
        /// </summary>
        private void ExecuteExportDataRecordsToFile(Object parameter) {
            try {
                IDataRecorder recorder = parameter as IDataRecorder;

                SaveFileDialog sfd = new SaveFileDialog() {
                    Filter = "Matlab File (*.mat)|*.mat",
                    AddExtension = true,
                    Title = "Export To File..."
                };

                if (sfd.ShowDialog() == true) {
                    Int32 filterIndex = sfd.FilterIndex;

                    if (filterIndex == 1) {
                        recorder.ExportToMatFile(sfd.FileName, mAux.Model);
                    }
                }
            }
            catch (Exception ex) {
                System.Windows.MessageBox.Show(String.Format("Fatal Error: {0}", ex.Message), "Export Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Stricter than export: the recorder must be exactly in Stop, not just out of Run, and
        /// must hold records.
        /// </summary>
        private Boolean CanExecuteClearDataRecords(Object parameter) {
            IDataRecorder recorder = parameter as IDataRecorder;
            return recorder != null && recorder.State == DataRecorderState.Stop && recorder.Count > 0;
        }

        private void ExecuteClearDataRecords(Object parameter) {
            IDataRecorder recorder = parameter as IDataRecorder;

            if (recorder != null && System.Windows.MessageBox.Show("Are you sure you want to delete the current records?", "Delete Records", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes) {
                recorder.Reset();
            }
        }

        private Boolean CanExecuteSetWindowLayout(Object parameter) {
            return parameter is OverviewWindowLayout;
        }

        private void ExecuteSetWindowLayout(Object parameter) {
            WindowLayout = (OverviewWindowLayout)parameter;
        }

        /// <summary>
        /// Enabled when at least one slot holds a view model that supports snapshots.
        /// </summary>
        private Boolean CanExecuteSnapAllCommand(Object parameter) {
            return mChartDataContexts.Any(x => x is ISupportsSnapshot);
        }

        /// <summary>
        /// Walks the slots in order. Empty slots and non-snapshot contents fail the cast and are
        /// skipped, and each command is run only if its own CanExecute allows.
        /// </summary>
        private void ExecuteSnapAllCommand(Object parameter) {
            foreach (var ctx in mChartDataContexts) {
                ISupportsSnapshot snapshot = ctx as ISupportsSnapshot;

                if (snapshot != null && snapshot.SnapCommand.CanExecute(null)) {
                    snapshot.SnapCommand.Execute(null);
                }
            }
        }

        private Boolean CanExecuteClearSnapAllCommand(Object parameter) {
            return true;
        }

        /// <summary>
        /// Unlike snap-all, this finds targets by reflection over public properties, so charts not
        /// placed in any slot are cleared as well. A chart exposed by its own property and also
        /// sitting in a slot is found twice. The trend chart array property is not matched itself.
        /// </summary>
        private void ExecuteClearSnapAllCommand(Object parameter) {
            foreach (ISupportsSnapshot ctx in GetChartDataContextsOfType<ISupportsSnapshot>()) {
                if (ctx.ClearSnapCommand.CanExecute(null)) {
                    ctx.ClearSnapCommand.Execute(null);
                }
            }
        }

        private Boolean CanExecuteClearChartsCommand(Object parameter) {
            return true;
        }

        /// <summary>
        /// Clears both the RTCDC and knock displays, whatever is currently in the slots.
        /// </summary>
        private void ExecuteClearChartsCommand(Object parameter)
        {
            ClearRTCDCCharts();
            ClearKnockCharts();
        }

        #endregion

        #region Helper Functions

        /// <summary>
        /// Reads every public property of this instance by reflection, including the computed
        /// visibility properties, and keeps the values assignable to T. GetValue is called twice
        /// per match.
        /// </summary>
        private IEnumerable<T> GetChartDataContextsOfType<T>() where T : class {
            List<T> ctxs = new List<T>();

            foreach (PropertyInfo info in GetType().GetProperties()) {
                if (info.GetValue(this) is T) {
                    ctxs.Add((info.GetValue(this) as T));
                }
            }

            return ctxs;
        }

        #endregion

        /// <summary>
        /// Puts the shared instance of the requested chart type into slot chartNumber (1 to 4)
        /// through the select commands. Out-of-range numbers and unknown types do nothing, and a
        /// null type empties the slot.
        /// </summary>
        public void SetChartDataContext(Int32 chartNumber, Type dataContextType) {
            if ((chartNumber > 0) && (chartNumber <= CHART_DATACONTEXT_COUNT)) {
                if (dataContextType == null) {
                    switch (chartNumber) {
                        case 1:
                            SelectChart1Command.Execute(null);
                            break;
                        case 2:
                            SelectChart2Command.Execute(null);
                            break;
                        case 3:
                            SelectChart3Command.Execute(null);
                            break;
                        case 4:
                            SelectChart4Command.Execute(null);
                            break;
                    }

                    return;
                }

                if (dataContextType == typeof(PVDiagramChartViewModel)) {
                    switch (chartNumber) {
                        case 1:
                            SelectChart1Command.Execute(mPVChartViewModel);
                            break;
                        case 2:
                            SelectChart2Command.Execute(mPVChartViewModel);
                            break;
                        case 3:
                            SelectChart3Command.Execute(mPVChartViewModel);
                            break;
                        case 4:
                            SelectChart4Command.Execute(mPVChartViewModel);
                            break;
                    }
                }
                else if (dataContextType == typeof(PressureTraceChartViewModel)) {
                    switch (chartNumber) {
                        case 1:
                            SelectChart1Command.Execute(mPressureTraceViewModel);
                            break;
                        case 2:
                            SelectChart2Command.Execute(mPressureTraceViewModel);
                            break;
                        case 3:
                            SelectChart3Command.Execute(mPressureTraceViewModel);
                            break;
                        case 4:
                            SelectChart4Command.Execute(mPressureTraceViewModel);
                            break;
                    }
                }
                else if (dataContextType == typeof(VolumeVsCrankAngleChartViewModel)) {
                    switch (chartNumber) {
                        case 1:
                            SelectChart1Command.Execute(mVolumeVsCrankAngleViewModel);
                            break;
                        case 2:
                            SelectChart2Command.Execute(mVolumeVsCrankAngleViewModel);
                            break;
                        case 3:
                            SelectChart3Command.Execute(mVolumeVsCrankAngleViewModel);
                            break;
                        case 4:
                            SelectChart4Command.Execute(mVolumeVsCrankAngleViewModel);
                            break;
                    }
                }
                else if (dataContextType == typeof(MotoredPressureVsCrankAngleChartViewModel)) {
                    switch (chartNumber) {
                        case 1:
                            SelectChart1Command.Execute(mMotoredPressureVsCrankAngleViewModel);
                            break;
                        case 2:
                            SelectChart2Command.Execute(mMotoredPressureVsCrankAngleViewModel);
                            break;
                        case 3:
                            SelectChart3Command.Execute(mMotoredPressureVsCrankAngleViewModel);
                            break;
                        case 4:
                            SelectChart4Command.Execute(mMotoredPressureVsCrankAngleViewModel);
                            break;
                    }
                }
                else if (dataContextType == typeof(ThermodynamicsVsCrankAngleChartViewModel)) {
                    switch (chartNumber) {
                        case 1:
                            SelectChart1Command.Execute(mThermodynamicsVsCrankAngleChartViewModel);
                            break;
                        case 2:
                            SelectChart2Command.Execute(mThermodynamicsVsCrankAngleChartViewModel);
                            break;
                        case 3:
                            SelectChart3Command.Execute(mThermodynamicsVsCrankAngleChartViewModel);
                            break;
                        case 4:
                            SelectChart4Command.Execute(mThermodynamicsVsCrankAngleChartViewModel);
                            break;
                    }
                }
                else if (dataContextType == typeof(CombustionMetricsTrendChartViewModel)) {
                    // Trend charts are per slot: slot N receives array entry N-1, so slot 3 gets
                    // mCombustionMetricsTrendChartViewModels[2].
                    switch (chartNumber) {
                        case 1:
                            SelectChart1Command.Execute(mCombustionMetricsTrendChartViewModels[0]);
                            break;
                        case 2:
                            SelectChart2Command.Execute(mCombustionMetricsTrendChartViewModels[1]);
                            break;
                        case 3:
                            SelectChart3Command.Execute(mCombustionMetricsTrendChartViewModels[2]);
                            break;
                        case 4:
                            SelectChart4Command.Execute(mCombustionMetricsTrendChartViewModels[3]);
                            break;
                    }
                }
                else if (dataContextType == typeof(CombustionPressureHistoricalChartViewModel)) {
                    switch (chartNumber) {
                        case 1:
                            SelectChart1Command.Execute(mCombustionPressureHistoricalChartViewModel);
                            break;
                        case 2:
                            SelectChart2Command.Execute(mCombustionPressureHistoricalChartViewModel);
                            break;
                        case 3:
                            SelectChart3Command.Execute(mCombustionPressureHistoricalChartViewModel);
                            break;
                        case 4:
                            SelectChart4Command.Execute(mCombustionPressureHistoricalChartViewModel);
                            break;
                    }
                }
                else if (dataContextType == typeof(KnockSignalVsSampleChartViewModel)) {
                    switch (chartNumber) {
                        case 1:
                            SelectChart1Command.Execute(mKnockSignalVsSampleChartViewModel);
                            break;
                        case 2:
                            SelectChart2Command.Execute(mKnockSignalVsSampleChartViewModel);
                            break;
                        case 3:
                            SelectChart3Command.Execute(mKnockSignalVsSampleChartViewModel);
                            break;
                        case 4:
                            SelectChart4Command.Execute(mKnockSignalVsSampleChartViewModel);
                            break;
                    }
                }
                else if (dataContextType == typeof(KnockFFTVsFrequencyChartViewModel)) {
                    switch (chartNumber) {
                        case 1:
                            SelectChart1Command.Execute(mKnockFFTVsFrequencyChartViewModel);
                            break;
                        case 2:
                            SelectChart2Command.Execute(mKnockFFTVsFrequencyChartViewModel);
                            break;
                        case 3:
                            SelectChart3Command.Execute(mKnockFFTVsFrequencyChartViewModel);
                            break;
                        case 4:
                            SelectChart4Command.Execute(mKnockFFTVsFrequencyChartViewModel);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Applies saved settings to whatever currently sits in the slot, so the slot must be
        /// filled first, for example with SetChartDataContext. Nothing happens for a null settings
        /// object, an out-of-range slot or contents that do not implement ISupportsUserSettings.
        /// </summary>
        public void RestoreChartDataContextSettings(Int32 chartNumber, UserSettings settings) {
            ISupportsUserSettings settingsAccessor = null;

            if (chartNumber > 0 && chartNumber <= CHART_DATACONTEXT_COUNT) {
                if (settings != null) {
                    switch (chartNumber) {
                        case 1:
                            settingsAccessor = Chart1DataContext as ISupportsUserSettings;
                            break;
                        case 2:
                            settingsAccessor = Chart2DataContext as ISupportsUserSettings;
                            break;
                        case 3:
                            settingsAccessor = Chart3DataContext as ISupportsUserSettings;
                            break;
                        case 4:
                            settingsAccessor = Chart4DataContext as ISupportsUserSettings;
                            break;
                    }

                    if (settingsAccessor != null) {
                        settingsAccessor.RestoreFromSettings(settings);
                    }
                }
            }
        }

        /// <summary>
        /// Null until a view has been applied through SetViewCommand.
        /// </summary>
        public String GetLastSelectedUserViewName() {
            return mLastSelectedUserView;
        }

        #region INotifyPropertyChanged

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised synchronously on the calling thread, which for several properties is the polling
        /// task's pool thread.
        /// </summary>
        private void UpdateProperty(String propertyName) {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Internal Classes

        /// <summary>
        /// Maps a window layout to the slot contents last cached for it. Cache replaces an existing
        /// entry, and ReadCache reports false for a layout never cached or cached as null.
        /// </summary>
        private sealed class OverviewViewModelWindowLayoutChartDataContextCache {
            private Dictionary<OverviewWindowLayout, Object[]> mCache;

            public OverviewViewModelWindowLayoutChartDataContextCache() {
                mCache = new Dictionary<OverviewWindowLayout, Object[]>();
            }

            public void Cache(OverviewWindowLayout windowLayout, params Object[] items) {
                if (mCache.ContainsKey(windowLayout)) {
                    mCache[windowLayout] = items;
                }
                else {
                    mCache.Add(windowLayout, items);
                }
            }

            public Boolean ReadCache(OverviewWindowLayout windowLayout, out Object[] items) {
                return mCache.TryGetValue(windowLayout, out items) && items != null;
            }
        }

        #endregion
    }
}
