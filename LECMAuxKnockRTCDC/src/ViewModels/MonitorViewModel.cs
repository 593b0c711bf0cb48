using LECMAuxKnockRTCDC.Models;
using LECMAuxPlatform.Core.Enumerations;
using LECMAuxPlatform.Core.Extensions;
using LECMAuxPlatform.Core.Interfaces;
using LECMAuxPlatform.Core.Models;
using LECMAuxPlatform.Core.Utilities;
using LECMAuxPlatform.Core.ViewModels;
using Microsoft.Win32;
using ObdaFen.Common.Commands;
using ObdaFen.Common.Extensions;
using ObdaFen.Common.Settings;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace LECMAuxKnockRTCDC.ViewModels
{
	/// <summary>
	/// Monitor view model.
	/// </summary>
	public sealed class MonitorViewModel : INotifyPropertyChanged
	{
		/// <summary>
		/// SciRealtimeTimeChart data contexts.
		/// </summary>
		public const int CHART_DATACONTEXT_COUNT = 4;

		/// <summary>
		/// Chart data context indeces.
		/// </summary>
		private const int CHART1_DATACONTEXT_INDEX = 0;
		private const int CHART2_DATACONTEXT_INDEX = 1;
		private const int CHART3_DATACONTEXT_INDEX = 2;
		private const int CHART4_DATACONTEXT_INDEX = 3;

		#region Fields

		/// <summary>
		/// The Monitor's current running state.
		/// </summary>
		private MonitorState mState;

		/// <summary>
		/// The Monitor's window layout.
		/// </summary>
		private MonitorWindowLayout mWindowLayout;

		/// <summary>
		/// The CylinderCombustionMetricStatisticsManager.
		/// </summary>
		private CylinderCombustionMetricStatisticsManager mCombustionMetricStatisticsManager;

		/// <summary>
		/// The CylinderKnockMetricStatisticsManager.
		/// </summary>
		private CylinderKnockMetricStatisticsManager mKnockMetricStatisticsManager;

		/// <summary>
		/// The LECM CAN connection view model.
		/// </summary>
		private LECMAuxCANConnectionViewModel mAuxCANConnectionViewModel;

		/// <summary>
		/// The application cache manager view model.
		/// </summary>
		private AppCacheManagerViewModel mAppCacheManagerViewModel;

		/// <summary>
		/// Chart options view model.
		/// </summary>
		private GenericChartOptionsViewModel mChartOptionsViewModel;

		/// <summary>
		/// Chart view model data contexts.
		/// </summary>
		private object[] mChartDataContexts;

		/// <summary>
		/// Cylinder combustion metric bar chart view models.
		/// </summary>
		private CylinderCombustionMetricBarChartViewModel[] mCylinderCombustionMetricBarChartViewModels;

		/// <summary>
		/// Cylinder combustion metric deviation chart view models.
		/// </summary>
		private CylinderCombustionMetricDeviationChartViewModel[] mCylinderCombustionMetricDeviationChartViewModels;

		/// <summary>
		/// Cylinder combustion metric line chart view models.
		/// </summary>
		private CylinderCombustionMetricLineChartViewModel[] mCylinderCombustionMetricLineChartViewModels;

		/// <summary>
		/// Cylinder combustion metric box chart view models.
		/// </summary>
		private CylinderCombustionMetricBoxChartViewModel[] mCylinderCombustionMetricBoxChartViewModels;

		/// <summary>
		/// Cylinder combustion metric histogram chart view models.
		/// </summary>
		private CylinderCombustionMetricHistogramChartViewModel[] mCylinderCombustionMetricHistogramChartViewModels;

		/// <summary>
		/// Cylinder health status table view model.
		/// </summary>
		private CylinderHealthStatusTableViewModel mCylinderHealthStatusTableViewModel;

		/// <summary>
		/// Cylinder combustion metric table view model.
		/// </summary>
		private CylinderCombustionMetricTableViewModel mCylinderCombustionMetricTableViewModel;

		/// <summary>
		/// Cylinder knock metric bar chart view models.
		/// </summary>
		private CylinderKnockMetricBarChartViewModel[] mCylinderKnockMetricBarChartViewModels;

		/// <summary>
		/// Cylinder knock metric line chart view models.
		/// </summary>
		private CylinderKnockMetricLineChartViewModel[] mCylinderKnockMetricLineChartViewModels;

		/// <summary>
		/// Cylinder knock metric histogram chart view models.
		/// </summary>
		private CylinderKnockMetricHistogramChartViewModel[] mCylinderKnockMetricHistogramChartViewModels;

		/// <summary>
		/// The MonitorDataRecorderViewModel.
		/// </summary>
		private MonitorDataRecorderViewModel mMonitorRecorder;

		/// <summary>
		/// The last selected user view.
		/// </summary>
		private string mLastSelectedUserView;

		/// <summary>
		/// Throttles notifications of the RTCDC maximum update count.
		/// </summary>
		private Stopwatch mRTCDCMaxUpdateCountStopwatch;

		/// <summary>
		/// Throttles notifications of the Knock maximum update count.
		/// </summary>
		private Stopwatch mKnockMaxUpdateCountStopwatch;

		#region Commands

		/// <summary>
		/// Set State command.
		/// </summary>
		private ICommand mSetStateCommand;

		/// <summary>
		/// Reset Metrics command.
		/// </summary>
		private ICommand mResetMetricsCommand;

		/// <summary>
		/// Workspace level command (for changing the monitor command layout).
		/// </summary>
		private ICommand mSetWindowLayoutCommand;

		/// <summary>
		/// Workspace level command (for setting SciChart data context).
		/// </summary>
		private ICommand mSelectChart1Command;

		/// <summary>
		/// Workspace level command (for setting SciChart data context).
		/// </summary>
		private ICommand mSelectChart2Command;

		/// <summary>
		/// Workspace level command (for setting SciChart data context).
		/// </summary>
		private ICommand mSelectChart3Command;

		/// <summary>
		/// Workspace level command (for setting SciChart data context).
		/// </summary>
		private ICommand mSelectChart4Command;

		/// <summary>
		/// Workspace level command (for saving the current user view).
		/// </summary>
		private ICommand mSaveCurrentViewCommand;

		/// <summary>
		/// Workspace level command (for deleting a user view).
		/// </summary>
		private ICommand mDeleteViewCommand;

		/// <summary>
		/// Workspace level command (for restoring a user view).
		/// </summary>
		private ICommand mSetViewCommand;

		/// <summary>
		/// Grid command (for exporting data records to a file).
		/// </summary>
		private ICommand mExportDataRecordsToFileCommand;

		/// <summary>
		/// Grid command (for clearing dat records - while in unrecording mode).
		/// </summary>
		private ICommand mClearDataRecordsCommand;

		/// <summary>
		/// Grid command (for clearing charts).
		/// </summary>
		private ICommand mClearChartsCommand;

		#endregion

		#endregion

		#region Properites

		#region Commands
		/// <summary>
		/// Gets the Set State command.
		/// </summary>
		public ICommand SetStateCommand
		{
			get
			{
				return mSetStateCommand;
			}
		}

		/// <summary>
		/// Gets the Reset Metrics command.
		/// </summary>
		public ICommand ResetMetricsCommand
		{
			get
			{
				return mResetMetricsCommand;
			}
		}

		/// <summary>
		/// Gets the Set CommandDisplayMode command.
		/// </summary>
		public ICommand SetWindowLayoutCommand
		{
			get
			{
				return mSetWindowLayoutCommand;
			}
		}

		/// <summary>
		/// Gets the Select Chart1Command command.
		/// </summary>
		public ICommand SelectChart1Command
		{
			get
			{
				return mSelectChart1Command;
			}
		}

		/// <summary>
		/// Gets the Select Chart2Command command.
		/// </summary>
		public ICommand SelectChart2Command
		{
			get
			{
				return mSelectChart2Command;
			}
		}

		/// <summary>
		/// Gets the Select Chart3Command command.
		/// </summary>
		public ICommand SelectChart3Command
		{
			get
			{
				return mSelectChart3Command;
			}
		}

		/// <summary>
		/// Gets the Select Chart4Command command.
		/// </summary>
		public ICommand SelectChart4Command
		{
			get
			{
				return mSelectChart4Command;
			}
		}

		/// <summary>
		/// Gets the Save Current View command.
		/// </summary>
		public ICommand SaveCurrentViewCommand
		{
			get
			{
				return mSaveCurrentViewCommand;
			}
		}

		/// <summary>
		/// Gets the Delete View command.
		/// </summary>
		public ICommand DeleteViewCommand
		{
			get
			{
				return mDeleteViewCommand;
			}
		}

		/// <summary>
		/// Gets the Set View command.
		/// </summary>
		public ICommand SetViewCommand
		{
			get
			{
				return mSetViewCommand;
			}
		}

		/// <summary>
		/// Gets the Export Data Records To File command.
		/// </summary>
		public ICommand ExportDataRecordsToFileCommand
		{
			get
			{
				return mExportDataRecordsToFileCommand;
			}
		}

		/// <summary>
		/// Gets the Clear Data Records command.
		/// </summary>
		public ICommand ClearDataRecordsCommand
		{
			get
			{
				return mClearDataRecordsCommand;
			}
		}

		/// <summary>
		/// Gets the Clear Charts command.
		/// </summary>
		public ICommand ClearChartsCommand
		{
			get
			{
				return mClearChartsCommand;
			}
		}
		#endregion

		/// <summary>
		/// Gets and sets the Monitor's current running state.
		/// </summary>
		public MonitorState State
		{
			get
			{
				return mState;
			}
			private set
			{
				// Set the new value.
				mState = value;

				// Un-register event handlers.
				DisableListeners();

				// Register event handlers when running.
				if (mState == MonitorState.Run)
				{
					// DisableListeners always runs before this, so each handler is subscribed at
					// most once. Setting Run while already running leaves one subscription, not
					// two. Any other state leaves the handlers unsubscribed and the charts stop
					// updating.
					EnableListeners();
				}

				// Notify property changed.
				UpdateProperty("State");
			}
		}

		/// <summary>
		/// Gets and sets the Monitor's window layout.
		/// </summary>
		public MonitorWindowLayout WindowLayout
		{
			get
			{
				return mWindowLayout;
			}
			private set
			{
				// Set the new value.
				mWindowLayout = value;

				// Notify property changed.
				UpdateProperty("WindowLayout");
			}
		}

		/// <summary>
		/// Gets and sets the RTCDC number of cycles to average value.
		/// </summary>
		public int RTCDCNumberOfCyclesToAverage
		{
			get
			{
				return mCombustionMetricStatisticsManager.NumberOfCyclesToAverage;
			}
			// The getter reads back from the manager, so bindings see whatever value the manager
			// keeps after this assignment.
			set
			{
				// Set the new value.
				mCombustionMetricStatisticsManager.NumberOfCyclesToAverage = value;

				// Notify property changed.
				UpdateProperty("RTCDCNumberOfCyclesToAverage");
			}
		}

		/// <summary>
		/// Gets the RTCDC maximum update count value.
		/// </summary>
		public int RTCDCMaxUpdateCount
		{
			get
			{
				// This changes with every sample, but is only announced by the throttled
				// notification in the data handler or by a metrics reset.
				return mCombustionMetricStatisticsManager.MaxCount;
			}
		}

		/// <summary>
		/// Gets and sets the Knock number of cycles to average value.
		/// </summary>
		public int KnockNumberOfCyclesToAverage
		{
			get
			{
				return mKnockMetricStatisticsManager.NumberOfCyclesToAverage;
			}
			// As for RTCDC, the notified value is read back from the knock manager.
			set
			{
				// Set the new value.
				mKnockMetricStatisticsManager.NumberOfCyclesToAverage = value;

				// Notify property changed.
				UpdateProperty("KnockNumberOfCyclesToAverage");
			}
		}

		/// <summary>
		/// Gets the Knock  maximum update count value.
		/// </summary>
		public int KnockMaxUpdateCount
		{
			get
			{
				// Like the RTCDC count, this is only announced through the throttle or a metrics
				// reset.
				return mKnockMetricStatisticsManager.MaxCount;
			}
		}

		/// <summary>
		/// Gets the chart options view model.
		/// </summary>
		public GenericChartOptionsViewModel ChartOptions
		{
			get
			{
				return mChartOptionsViewModel;
			}
		}

		/// <summary>
		/// Gets the CylinderCombustionMetricBarChartViewModel array.
		/// </summary>
		public CylinderCombustionMetricBarChartViewModel[] CylinderCombustionMetricBarChartViewModels
		{
			get
			{
				return mCylinderCombustionMetricBarChartViewModels;
			}
		}

		/// <summary>
		/// Gets the CylinderCombustionMetricDeviationChartViewModel array.
		/// </summary>
		public CylinderCombustionMetricDeviationChartViewModel[] CylinderCombustionMetricDeviationChartViewModels
		{
			get
			{
				return mCylinderCombustionMetricDeviationChartViewModels;
			}
		}

		/// <summary>
		/// Gets the CylinderCombustionMetricLineChartViewModel array.
		/// </summary>
		public CylinderCombustionMetricLineChartViewModel[] CylinderCombustionMetricLineChartViewModels
		{
			get
			{
				return mCylinderCombustionMetricLineChartViewModels;
			}
		}

		/// <summary>
		/// Gets the CylinderCombustionMetricBoxChartViewModel array.
		/// </summary>
		public CylinderCombustionMetricBoxChartViewModel[] CylinderCombustionMetricBoxChartViewModels
		{
			get
			{
				return mCylinderCombustionMetricBoxChartViewModels;
			}
		}

		/// <summary>
		/// Gets the CylinderCombustionMetricHistogramChartViewModel array.
		/// </summary>
		public CylinderCombustionMetricHistogramChartViewModel[] CylinderCombustionMetricHistogramChartViewModels
		{
			get
			{
				return mCylinderCombustionMetricHistogramChartViewModels;
			}
		}

		/// <summary>
		/// Gets the cylinder health status table view model.
		/// </summary>
		public CylinderHealthStatusTableViewModel CylinderHealthStatusTableViewModel
		{
			get
			{
				return mCylinderHealthStatusTableViewModel;
			}
		}

		/// <summary>
		/// Gets the CylinderCombustionMetricTableViewModel.
		/// </summary>
		public CylinderCombustionMetricTableViewModel CylinderCombustionMetricTableViewModel
		{
			get
			{
				return mCylinderCombustionMetricTableViewModel;
			}
		}

		/// <summary>
		/// Gets the CylinderKnockMetricBarChartViewModel array.
		/// </summary>
		public CylinderKnockMetricBarChartViewModel[] CylinderKnockMetricBarChartViewModels
		{
			get
			{
				return mCylinderKnockMetricBarChartViewModels;
			}
		}

		/// <summary>
		/// Gets the CylinderKnockMetricLineChartViewModel array.
		/// </summary>
		public CylinderKnockMetricLineChartViewModel[] CylinderKnockMetricLineChartViewModels
		{
			get
			{
				return mCylinderKnockMetricLineChartViewModels;
			}
		}
		/// <summary>
		/// Gets the CylinderKnockMetricHistogramChartViewModel array.
		/// </summary>
		public CylinderKnockMetricHistogramChartViewModel[] CylinderKnockMetricHistogramChartViewModels
		{
			get
			{
				return mCylinderKnockMetricHistogramChartViewModels;
			}
		}

		/// <summary>
		/// Gets and sets Chart1 data context.
		/// </summary>
		public object Chart1DataContext
		{
			get
			{
				// This is null until a data context is selected for slot 1.
				return mChartDataContexts[CHART1_DATACONTEXT_INDEX];
			}
			private set
			{
				// Set new value.
				mChartDataContexts[CHART1_DATACONTEXT_INDEX] = value;

				// Notify property changed.
				UpdateProperty("Chart1DataContext");
			}
		}

		/// <summary>
		/// Gets and sets Chart2 data context.
		/// </summary>
		public object Chart2DataContext
		{
			get
			{
				return mChartDataContexts[CHART2_DATACONTEXT_INDEX];
			}
			private set
			{
				// Set new value.
				mChartDataContexts[CHART2_DATACONTEXT_INDEX] = value;

				// Notify property changed.
				UpdateProperty("Chart2DataContext");
			}
		}

		/// <summary>
		/// Gets and sets Chart3 data context.
		/// </summary>
		public object Chart3DataContext
		{
			get
			{
				return mChartDataContexts[CHART3_DATACONTEXT_INDEX];
			}
			private set
			{
				// Set new value.
				mChartDataContexts[CHART3_DATACONTEXT_INDEX] = value;

				// Notify property changed.
				UpdateProperty("Chart3DataContext");
			}
		}

		/// <summary>
		/// Gets and sets Chart4 data context.
		/// </summary>
		public object Chart4DataContext
		{
			get
			{
				return mChartDataContexts[CHART4_DATACONTEXT_INDEX];
			}
			private set
			{
				// Set new value.
				mChartDataContexts[CHART4_DATACONTEXT_INDEX] = value;

				// Notify property changed.
				UpdateProperty("Chart4DataContext");
			}
		}

		/// <summary>
		/// Gets the MonitorDataRecorderViewModel.
		/// </summary>
		public MonitorDataRecorderViewModel Recorder
		{
			get
			{
				return mMonitorRecorder;
			}
		}

		#endregion

		/// <summary>
		/// Initializes a new MonitorViewModel instance.
		/// </summary>
		public MonitorViewModel(LECMAuxCANConnectionViewModel connectionViewModel, AppCacheManagerViewModel appCacheManagerViewModel)
		{
			// Store the reference to the connection view model.
			mAuxCANConnectionViewModel = connectionViewModel;
			
			// Store the reference to the app cache manager view model.
			mAppCacheManagerViewModel = appCacheManagerViewModel;

			// Create the statistics managers.
			mCombustionMetricStatisticsManager = new CylinderCombustionMetricStatisticsManager();
			// The connection view model and both managers must exist before State is set below.
			// Setting Run subscribes handlers that read the connection's data interfaces and
			// update these managers.
			mKnockMetricStatisticsManager = new CylinderKnockMetricStatisticsManager();

			// Initialize default monitor state.
			State = MonitorState.Run;

			// Initialize default command display mode.
			WindowLayout = MonitorWindowLayout.OneByOne;

			// Initialize chart options.
			mChartOptionsViewModel = new GenericChartOptionsViewModel();

			// Setup the chart data contexts.
			mChartDataContexts = new object[CHART_DATACONTEXT_COUNT];

			// Initialize the monitor data recorder.
			mMonitorRecorder = new MonitorDataRecorderViewModel();
			// The recorder is subscribed once and never unsubscribed, so it lives as long as this
			// view model.
			mMonitorRecorder.PropertyChanged += OnRecorderPropertyChanged;

			/*
			 * Initialize the maximum update count properties.
			 */
			mRTCDCMaxUpdateCountStopwatch = Stopwatch.StartNew();
			// Both stopwatches start here, so the first max-count notification can come no earlier
			// than 500 ms after construction.
			mKnockMaxUpdateCountStopwatch = Stopwatch.StartNew();

			/*
			 * Instantiate the cylinder combustion metric bar chart view models.
			 */
			mCylinderCombustionMetricBarChartViewModels = new CylinderCombustionMetricBarChartViewModel[]
			{
				new CylinderCombustionMetricBarChartViewModel(mChartOptionsViewModel, mCombustionMetricStatisticsManager),
				new CylinderCombustionMetricBarChartViewModel(mChartOptionsViewModel, mCombustionMetricStatisticsManager),
				new CylinderCombustionMetricBarChartViewModel(mChartOptionsViewModel, mCombustionMetricStatisticsManager),
				new CylinderCombustionMetricBarChartViewModel(mChartOptionsViewModel, mCombustionMetricStatisticsManager)
			};

			/*
			 * Instantiate the cylinder combustion metric deviation chart view models.
			 */
			mCylinderCombustionMetricDeviationChartViewModels = new CylinderCombustionMetricDeviationChartViewModel[]
			{
				new CylinderCombustionMetricDeviationChartViewModel(mChartOptionsViewModel, mCombustionMetricStatisticsManager),
				new CylinderCombustionMetricDeviationChartViewModel(mChartOptionsViewModel, mCombustionMetricStatisticsManager),
				new CylinderCombustionMetricDeviationChartViewModel(mChartOptionsViewModel, mCombustionMetricStatisticsManager),
				new CylinderCombustionMetricDeviationChartViewModel(mChartOptionsViewModel, mCombustionMetricStatisticsManager)
			};

			/*
			 * Instantiate the cylinder combustion metric line chart view models.
			 */
			mCylinderCombustionMetricLineChartViewModels = new CylinderCombustionMetricLineChartViewModel[]
			{
				new CylinderCombustionMetricLineChartViewModel(mChartOptionsViewModel, mCombustionMetricStatisticsManager),
				new CylinderCombustionMetricLineChartViewModel(mChartOptionsViewModel, mCombustionMetricStatisticsManager),
				new CylinderCombustionMetricLineChartViewModel(mChartOptionsViewModel, mCombustionMetricStatisticsManager),
				new CylinderCombustionMetricLineChartViewModel(mChartOptionsViewModel, mCombustionMetricStatisticsManager)
			};

			/*
			 * Instantiate the cylinder combustion metric box chart view models.
			 */
			mCylinderCombustionMetricBoxChartViewModels = new CylinderCombustionMetricBoxChartViewModel[]
			{
				new CylinderCombustionMetricBoxChartViewModel(mChartOptionsViewModel, mCombustionMetricStatisticsManager),
				new CylinderCombustionMetricBoxChartViewModel(mChartOptionsViewModel, mCombustionMetricStatisticsManager),
				new CylinderCombustionMetricBoxChartViewModel(mChartOptionsViewModel, mCombustionMetricStatisticsManager),
				new CylinderCombustionMetricBoxChartViewModel(mChartOptionsViewModel, mCombustionMetricStatisticsManager)
			};

			/*
			 * Instantiate the cylinder combustion metric histogram chart view models.
			 */
			mCylinderCombustionMetricHistogramChartViewModels = new CylinderCombustionMetricHistogramChartViewModel[]
			{
				new CylinderCombustionMetricHistogramChartViewModel(mChartOptionsViewModel),
				new CylinderCombustionMetricHistogramChartViewModel(mChartOptionsViewModel),
				new CylinderCombustionMetricHistogramChartViewModel(mChartOptionsViewModel),
				new CylinderCombustionMetricHistogramChartViewModel(mChartOptionsViewModel)
			};

			/*
			 * Instantiate the cylinder health status table view model.
			 */
			mCylinderHealthStatusTableViewModel = new CylinderHealthStatusTableViewModel();

			/*
			 * Instantiate the cylinder combustion metric table view model.
			 */
			mCylinderCombustionMetricTableViewModel = new CylinderCombustionMetricTableViewModel();

			/*
			 * Instantiate the cylinder knock metric bar chart view models.
			 */
			mCylinderKnockMetricBarChartViewModels = new CylinderKnockMetricBarChartViewModel[]
			{
				new CylinderKnockMetricBarChartViewModel(mChartOptionsViewModel, mKnockMetricStatisticsManager),
				new CylinderKnockMetricBarChartViewModel(mChartOptionsViewModel, mKnockMetricStatisticsManager),
				new CylinderKnockMetricBarChartViewModel(mChartOptionsViewModel, mKnockMetricStatisticsManager),
				new CylinderKnockMetricBarChartViewModel(mChartOptionsViewModel, mKnockMetricStatisticsManager)
			};

			/*
			 * Instantiate the cylinder knock metric line chart view models.
			 */
			mCylinderKnockMetricLineChartViewModels = new CylinderKnockMetricLineChartViewModel[]
			{
				new CylinderKnockMetricLineChartViewModel(mChartOptionsViewModel, mKnockMetricStatisticsManager),
				new CylinderKnockMetricLineChartViewModel(mChartOptionsViewModel, mKnockMetricStatisticsManager),
				new CylinderKnockMetricLineChartViewModel(mChartOptionsViewModel, mKnockMetricStatisticsManager),
				new CylinderKnockMetricLineChartViewModel(mChartOptionsViewModel, mKnockMetricStatisticsManager)
			};

			/*
			 * Instantiate the cylinder knock metric histogram chart view models.
			 */
			mCylinderKnockMetricHistogramChartViewModels = new CylinderKnockMetricHistogramChartViewModel[]
			{
				new CylinderKnockMetricHistogramChartViewModel(mChartOptionsViewModel),
				new CylinderKnockMetricHistogramChartViewModel(mChartOptionsViewModel),
				new CylinderKnockMetricHistogramChartViewModel(mChartOptionsViewModel),
				new CylinderKnockMetricHistogramChartViewModel(mChartOptionsViewModel)
			};

			#region Commands

			// Instantiate the set state command.
			mSetStateCommand = new RelayCommand(ExecuteSetStateCommand, CanExecuteSetStateCommand);

			// Instantiate the Reset metrics command.
			mResetMetricsCommand = new RelayCommand(ExecuteResetMetricsCommand, CanExecuteResetMetricsCommand);

			// Instantiate the Set CommandDisplayMode command.
			mSetWindowLayoutCommand = new RelayCommand(ExecuteSetWindowLayoutCommand, CanExecuteSetWindowLayoutCommand);

			// Instantiate the Select Chart1Command command.
			mSelectChart1Command = new RelayCommand(ExecuteSelectChart1Command, CanExecuteSelectChart1Command);

			// Instantiate the Select Chart2Command command.
			mSelectChart2Command = new RelayCommand(ExecuteSelectChart2Command, CanExecuteSelectChart2Command);

			// Instantiate the Select Chart3Command command.
			mSelectChart3Command = new RelayCommand(ExecuteSelectChart3Command, CanExecuteSelectChart3Command);

			// Instantiate the Select Chart4Command command.
			mSelectChart4Command = new RelayCommand(ExecuteSelectChart4Command, CanExecuteSelectChart4Command);

			// Instantiate the Save Current View Command command.
			mSaveCurrentViewCommand = new RelayCommand(ExecuteSaveCurrentViewCommand, CanExecuteSaveCurrentViewCommand);

			// Instantiate the Delete View Command command.
			mDeleteViewCommand = new RelayCommand(ExecuteDeleteViewCommand, CanExecuteDeleteViewCommand);

			// Instantiate the Set View command.
			mSetViewCommand = new RelayCommand(ExecuteSetViewCommand, CanExecuteSetViewCommand);

			// Instantiate the Export Data Records To File command.
			mExportDataRecordsToFileCommand = new RelayCommand(ExecuteExportDataRecordsToFile, CanExecuteExportDataRecordsToFile);

			// Instantiate the Clear Data Records command.
			mClearDataRecordsCommand = new RelayCommand(ExecuteClearDataRecords, CanExecuteClearDataRecords);

			// Instantiate the Clear Charts command.
			mClearChartsCommand = new RelayCommand(ExecuteClearChartsCommand, CanExecuteClearChartsCommand);
			#endregion
		}

		#region Event Handling

		/// <summary>
		/// Called when the recorder property changes.
		/// </summary>
		/// <param name="sender">Event sender.</param>
		/// <param name="e">Event args.</param>
		private void OnRecorderPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Any change inside the recorder is re-raised as a change of Recorder, so bindings
			// that go through Recorder are re-evaluated.
			UpdateProperty("Recorder");
		}
		#endregion

		/// <summary>
		/// Enables data interface listeners.
		/// </summary>
		private void EnableListeners()
		{
			// The interface collections are read at the time of the call. Interfaces added later
			// are not listened to until State is set again.
			foreach (var dataInterface in mAuxCANConnectionViewModel.RTCDCCylinderCyclicDataInterfaces)
			{
				dataInterface.NewDataAvailable += OnRTCDCCylinderCyclicDataInterfaceNewDataAvailable;
				// DataReset goes to the same handler as NewDataAvailable, so a reset refreshes the
				// managers, the recorder and the visible charts exactly as a new sample would.
				dataInterface.DataReset += OnRTCDCCylinderCyclicDataInterfaceNewDataAvailable;
			}

			foreach (var dataInterface in mAuxCANConnectionViewModel.KnockRatioDataInterfaces)
			{
				dataInterface.NewDataAvailable += OnKnockRatioDataInterfaceNewDataAvailable;
				// A knock DataReset is handled like new data, as for the RTCDC interfaces.
				dataInterface.DataReset += OnKnockRatioDataInterfaceNewDataAvailable;
			}

		}

		/// <summary>
		/// Disables data interface listeners.
		/// </summary>
		private void DisableListeners()
		{
			// Removing a handler that was never added has no effect on a standard .NET event. That
			// is why the State setter can call this unconditionally.
			foreach (var dataInterface in mAuxCANConnectionViewModel.RTCDCCylinderCyclicDataInterfaces)
			{
				dataInterface.NewDataAvailable -= OnRTCDCCylinderCyclicDataInterfaceNewDataAvailable;
				dataInterface.DataReset -= OnRTCDCCylinderCyclicDataInterfaceNewDataAvailable;
			}

			foreach (var dataInterface in mAuxCANConnectionViewModel.KnockRatioDataInterfaces)
			{
				dataInterface.NewDataAvailable -= OnKnockRatioDataInterfaceNewDataAvailable;
				dataInterface.DataReset -= OnKnockRatioDataInterfaceNewDataAvailable;
			}

		}

		/// <summary>
		/// Updates the data recorder.
		/// </summary>
		/// <param name="dataInterface">The data interface.</param>
		private void UpdateRecorder(RTCDCCylinderCyclicRegionDataInterface dataInterface)
		{
			// Add a record if we are recording.
			if (mMonitorRecorder.State == DataRecorderState.Recording)
			{
				var record = new RTCDCCylinderCyclicRegionDataRecord();

				// A record is appended only when the copy reports success; otherwise the sample is
				// dropped from the recording but still updates the charts.
				if (record.CopyDataFromInterface(dataInterface))
				{
					mMonitorRecorder.Append(record);
				}
			}
		}

		/// <summary>
		/// Updates the data recorder.
		/// </summary>
		/// <param name="dataInterface">The data interface.</param>
		private void UpdateRecorder(KnockCylinderIntensityRegionDataInterface dataInterface)
		{
			// Add a record if we are recording.
			if (mMonitorRecorder.State == DataRecorderState.Recording)
			{
				var record = new KnockCylinderIntensityRegionDataRecord();

				// Same rule as the RTCDC recorder: a failed copy drops the sample from the
				// recording only.
				if (record.CopyDataFromInterface(dataInterface))
				{
					mMonitorRecorder.Append(record);
				}
			}
		}

		/// <summary>
		/// Determines if the view model is shown in a chart.
		/// </summary>
		/// <param name="chartContext">The chart context.</param>
		/// <returns>True if the chart context is visible, false otherwise.</returns>
		private bool IsChartContextVisible(object chartContext)
		{
			// This is a reference comparison on object, so a view model counts as visible only if
			// that exact instance sits in one of the four slots. Empty (null) slots never match a
			// view model. Hidden charts skip updates and miss the samples that arrive meanwhile,
			// but the statistics managers are still updated.
			return mChartDataContexts.Any(x => x == chartContext);
		}

		/// <summary>
		/// Called when the the Aux CAN NewDataAvailable event is signaled.
		/// </summary>
		/// <param name="sender">Event sender.</param>
		/// <param name="e">Event args.</param>
		private void OnRTCDCCylinderCyclicDataInterfaceNewDataAvailable(object sender, EventArgs e)
		{
			// The managers are updated first so that the histogram and table updates below read
			// statistics that already include this sample. The cast throws if the sender is not an
			// RTCDCCylinderCyclicRegionDataInterface; EnableListeners only subscribes this handler
			// to RTCDC interfaces.
			RTCDCCylinderCyclicRegionDataInterface dataInterface = (RTCDCCylinderCyclicRegionDataInterface)sender;

            // Update the managers.
            mCombustionMetricStatisticsManager.Update(dataInterface);

			// Update the recorder.
			UpdateRecorder(dataInterface);

            // Update the cylinder combustion metric bar charts.
            foreach (var viewModel in mCylinderCombustionMetricBarChartViewModels)
            {
                if (IsChartContextVisible(viewModel))
                {
					viewModel.Update(dataInterface.Cylinder);
                }
            }

            // Update the cylinder combustion metric deviation charts.
            foreach (var viewModel in mCylinderCombustionMetricDeviationChartViewModels)
            {
                if (IsChartContextVisible(viewModel))
                {
					viewModel.Update(dataInterface.Cylinder);
                }
            }

			// Update the cylinder combustion metric line charts.
			foreach (var viewModel in mCylinderCombustionMetricLineChartViewModels)
			{
				if (IsChartContextVisible(viewModel))
				{
					viewModel.Update(dataInterface.Cylinder);
				}
			}

			// Update the cylinder combustion metric box charts.
			foreach (var viewModel in mCylinderCombustionMetricBoxChartViewModels)
			{
				if (IsChartContextVisible(viewModel))
				{
					viewModel.Update(dataInterface.Cylinder);
				}
			}

			// Update the cylinder combustion metric histogram charts.
			foreach (var viewModel in mCylinderCombustionMetricHistogramChartViewModels)
			{
				if (IsChartContextVisible(viewModel))
				{
					// The histogram receives the combustion manager on each update and reads this
					// cylinder's statistics after the manager has taken in the sample.
					viewModel.Update(dataInterface.Cylinder, mCombustionMetricStatisticsManager);
				}
			}

            // Update cylinder health status table.
            if (IsChartContextVisible(mCylinderHealthStatusTableViewModel))
            {
                // Invalid sensor status resets the cylinder's entry rather than keeping the last
                // valid value.
                if (dataInterface.PressureSensorStatus.IsDataValid)
                {
                    mCylinderHealthStatusTableViewModel.UpdateSensorStatus(dataInterface.Cylinder, dataInterface.PressureSensorStatus.Value);
                }
                else
                {
                    mCylinderHealthStatusTableViewModel.ResetSensorStatus(dataInterface.Cylinder);
                }
            }

            // Update cylinder combustion metric table.
            if (IsChartContextVisible(mCylinderCombustionMetricTableViewModel))
            {
                // The statistics passed here already include the current sample, because the
                // manager was updated at the start of the handler.
                mCylinderCombustionMetricTableViewModel.UpdateCylinderMetrics(mCombustionMetricStatisticsManager.GetMetricsStatistics(dataInterface.Cylinder));
                
                // As in the health table, invalid status resets the cylinder instead of keeping a
                // stale value.
                if (dataInterface.PressureSensorStatus.IsDataValid)
                {
                    mCylinderCombustionMetricTableViewModel.UpdateCylinderPressureSensorStatus(dataInterface.Cylinder, dataInterface.PressureSensorStatus.Value);
                }
                else
                {
                    mCylinderCombustionMetricTableViewModel.ResetPressureSensorStatus(dataInterface.Cylinder);
                }
            }

			// Update the RTCDC maximum update count property.
			if (mRTCDCMaxUpdateCountStopwatch.ElapsedMilliseconds >= 500)
			{
				// MaxCount is announced at most once per 500 ms instead of on every sample. At
				// 1000 samples per second, that is one notification per roughly 500 samples. The
				// last value before data stops is only shown after the next sample past the 500 ms
				// mark or after a metrics reset.
				UpdateProperty("RTCDCMaxUpdateCount");
				mRTCDCMaxUpdateCountStopwatch.Restart();
			}
        }

		/// <summary>
		/// Called when the the Aux CAN NewDataAvailable event is signaled.
		/// </summary>
		/// <param name="sender">Event sender.</param>
		/// <param name="e">Event args.</param>
		private void OnKnockRatioDataInterfaceNewDataAvailable(object sender, EventArgs e)
		{
			// The cast throws if the sender is not a KnockCylinderIntensityRegionDataInterface;
			// only knock interfaces are subscribed to this handler.
			KnockCylinderIntensityRegionDataInterface dataInterface = (KnockCylinderIntensityRegionDataInterface)sender;

			int firstCylinder = dataInterface.Data1.Cylinder;
			// The cylinder range runs from Data1's cylinder to Data8's cylinder inclusive, with
			// the upper end capped at 20. For example, Data1.Cylinder = 17 and Data8.Cylinder = 24
			// give cylinders 17 to 20, so four updates per chart. If the capped upper end is below
			// Data1's cylinder, the loops below run zero times.
			int lastCylinder = Math.Min(dataInterface.Data8.Cylinder, LECMAuxModel.MAX_CYLINDERS);

			// Update the managers.
			mKnockMetricStatisticsManager.Update(dataInterface);

			// Update the recorder.
			UpdateRecorder(dataInterface);

			// Update the cylinder knocK metric bar charts.
			foreach (var viewModel in mCylinderKnockMetricBarChartViewModels)
			{
				if (IsChartContextVisible(viewModel))
				{
					// Both ends are included, so every cylinder from the first to the capped last
					// one is updated.
					for (int cylinder = firstCylinder; cylinder <= lastCylinder; ++cylinder)
					{
						viewModel.Update(cylinder);
					}
				}
			}

			// Update the cylinder knock metric line charts.
			foreach (var viewModel in mCylinderKnockMetricLineChartViewModels)
			{
				if (IsChartContextVisible(viewModel))
				{
					for (int cylinder = firstCylinder; cylinder <= lastCylinder; ++cylinder)
					{
						viewModel.Update(cylinder);
					}
				}
			}

			// Update the cylinder knocK metric histogram chart.
			foreach (var viewModel in mCylinderKnockMetricHistogramChartViewModels)
			{
				// Unlike every other chart here, the knock histogram view models are updated
				// whether or not they are shown in a slot, so they keep accumulating data while
				// hidden.
				for (int cylinder = firstCylinder; cylinder <= lastCylinder; ++cylinder)
				{
					viewModel.Update(cylinder, mKnockMetricStatisticsManager);
				}
			}

			// Update the Knock maximum update count property.
			if (mKnockMaxUpdateCountStopwatch.ElapsedMilliseconds >= 500)
			{
				// This is throttled the same way as the RTCDC count: at most one notification per
				// 500 ms of incoming knock data.
				UpdateProperty("KnockMaxUpdateCount");
				mKnockMaxUpdateCountStopwatch.Restart();
			}
		}
		
		/// <summary>
		/// Clears all of the RTCDC RealtimeTimeChart view models.
		/// </summary>
		private void ClearRTCDCCharts()
		{
			// Every instance is cleared, shown or not, so a chart selected later starts empty.
			foreach (var viewModel in mCylinderCombustionMetricBarChartViewModels)
			{
				viewModel.Clear();
			}
			foreach (var viewModel in mCylinderCombustionMetricDeviationChartViewModels)
			{
				viewModel.Clear();
			}
			foreach (var viewModel in mCylinderCombustionMetricLineChartViewModels)
			{
				viewModel.Clear();
			}
			foreach (var viewModel in mCylinderCombustionMetricBoxChartViewModels)
			{
				viewModel.Clear();
			}
			foreach (var viewModel in mCylinderCombustionMetricHistogramChartViewModels)
			{
				viewModel.Clear();
			}

            // The tables are cleared together with the RTCDC charts because they are fed by the
            // same handler.
            mCylinderHealthStatusTableViewModel.Clear();
 			mCylinderCombustionMetricTableViewModel.Clear();
		}

		/// <summary>
		/// Clears all of the Knock charts.
		/// </summary>
		private void ClearKnockCharts()
		{
			foreach (var viewModel in mCylinderKnockMetricBarChartViewModels)
			{
				viewModel.Clear();
			}
			foreach (var viewModel in mCylinderKnockMetricLineChartViewModels)
			{
				viewModel.Clear();
			}

			// The histograms are cleared even when hidden, like the other knock charts.
			foreach (var viewModel in mCylinderKnockMetricHistogramChartViewModels)
			{
				viewModel.Clear();
			}
		}

		#region Command Handlers

		/// <summary>
		/// Determines whether the Start/Stop command can be executed.
		/// </summary>
		/// <param name="parameter">Command parameter.</param>
		/// <returns>True if the command can be executed, false otherwise.</returns>
		private bool CanExecuteSetStateCommand(object parameter)
		{
			// The parameter must be a boxed MonitorState; anything else, including null, disables
			// the command.
			return parameter is MonitorState;
		}

		/// <summary>
		/// Called when the Start/Stop command is executed.
		/// </summary>
		/// <param name="parameter">Command parameter.</param>
		private void ExecuteSetStateCommand(object parameter)
		{
			// Update state.
			State = (MonitorState)parameter;
		}

		/// <summary>
		/// Determines whether the Reset Metrics command can be executed.
		/// </summary>
		/// <param name="parameter">Command parameter.</param>
		/// <returns>True if the command can be executed, false otherwise.</returns>
		private bool CanExecuteResetMetricsCommand(object parameter)
		{
			// Metrics can only be reset while not running. The data handlers are unsubscribed
			// then, so no Update can interleave with Reset.
			return (State != MonitorState.Run);
		}

		/// <summary>
		/// Called when the Reset Metrics command is executed.
		/// </summary>
		/// <param name="parameter">Command parameter.</param>
		private void ExecuteResetMetricsCommand(object parameter)
		{
			// Reset the statistics managers.
			mCombustionMetricStatisticsManager.Reset();
			mKnockMetricStatisticsManager.Reset();

			// Update the maximum update counts.
			UpdateProperty("RTCDCMaxUpdateCount");
			// These are raised immediately rather than through the 500 ms throttle. The throttle
			// only fires from incoming data, and none arrives while the monitor is not running.
			UpdateProperty("KnockMaxUpdateCount");
		}

		/// <summary>
		/// Determines whether the Set Layout command can be executed.
		/// </summary>
		/// <param name="parameter">Command parameter.</param>
		/// <returns>True if the command can be executed, false otherwise.</returns>
		private bool CanExecuteSetWindowLayoutCommand(object parameter)
		{
			// The parameter must be a boxed MonitorWindowLayout; anything else disables the
			// command.
			return parameter is MonitorWindowLayout;
		}

		/// <summary>
		/// Called when the Set Layout command is executed.
		/// </summary>
		/// <param name="parameter">Command parameter.</param>
		private void ExecuteSetWindowLayoutCommand(object parameter)
		{
			// Only the layout value changes. The four slot contents are kept, including those in
			// slots the new layout may not show.
			WindowLayout = (MonitorWindowLayout)parameter;
		}

		/// <summary>
		/// Determines whether the Select DataContext command can be executed.
		/// </summary>
		/// <param name="parameter">Command parameter.</param>
		/// <returns>True if the command can be executed, false otherwise.</returns>
		private bool CanExecuteSelectChart1Command(object parameter)
		{
			return true;
		}

		/// <summary>
		/// Called when the Set DataContext command is executed.
		/// </summary>
		/// <param name="parameter">Command parameter.</param>
		private void ExecuteSelectChart1Command(object parameter)
		{
			// Any object, including null, is accepted. Whatever is stored here becomes visible to
			// IsChartContextVisible and starts receiving updates.
			Chart1DataContext = parameter;
		}

		/// <summary>
		/// Determines whether the Select DataContext command can be executed.
		/// </summary>
		/// <param name="parameter">Command parameter.</param>
		/// <returns>True if the command can be executed, false otherwise.</returns>
		private bool CanExecuteSelectChart2Command(object parameter)
		{
			return true;
		}

		/// <summary>
		/// Called when the Set DataContext command is executed.
		/// </summary>
		/// <param name="parameter">Command parameter.</param>
		private void ExecuteSelectChart2Command(object parameter)
		{
			// Any object, including null, is accepted, as for slot 1.
			Chart2DataContext = parameter;
		}

		/// <summary>
		/// Determines whether the Select DataContext command can be executed.
		/// </summary>
		/// <param name="parameter">Command parameter.</param>
		/// <returns>True if the command can be executed, false otherwise.</returns>
		private bool CanExecuteSelectChart3Command(object parameter)
		{
			return true;
		}

		/// <summary>
		/// Called when the Set DataContext command is executed.
		/// </summary>
		/// <param name="parameter">Command parameter.</param>
		private void ExecuteSelectChart3Command(object parameter)
		{
			// Any object, including null, is accepted, as for slot 1.
			Chart3DataContext = parameter;
		}

		/// <summary>
		/// Determines whether the Select DataContext command can be executed.
		/// </summary>
		/// <param name="parameter">Command parameter.</param>
		/// <returns>True if the command can be executed, false otherwise.</returns>
		private bool CanExecuteSelectChart4Command(object parameter)
		{
			return true;
		}

		/// <summary>
		/// Called when the Set DataContext command is executed.
		/// </summary>
		/// <param name="parameter">Command parameter.</param>
		private void ExecuteSelectChart4Command(object parameter)
		{
			// Any object, including null, is accepted, as for slot 1.
			Chart4DataContext = parameter;
		}

		/// <summary>
		/// Determines whether the Save Current View command can be executed.
		/// </summary>
		/// <param name="parameter">Command parameter.</param>
		/// <returns>True if the command can be executed, false otherwise.</returns>
		private bool CanExecuteSaveCurrentViewCommand(object parameter)
		{
			// The name must be a string that passes IsValidFileName. Saving over an existing
			// read-only view of that name is refused, while any other existing name is
			// overwritten.
			if (parameter is string && ((string)parameter).IsValidFileName())
			{
                var view = mAppCacheManagerViewModel.MonitorUserViews.FirstOrDefault(x => x.Name == (string)parameter);

                if (view != null && view.IsReadOnly)
                {
                    return false;
                }

                return true;
			}

			return false;
		}

		/// <summary>
		/// Called when the Save Current View command is executed.
		/// </summary>
		/// <param name="parameter">Command parameter.</param>
		private void ExecuteSaveCurrentViewCommand(object parameter)
		{
			// A name that matches an existing view reuses that view, so saving overwrites it
			// rather than creating a duplicate.
			string monitorUserViewName = parameter as string;

            // See if we have the view already.
            var monitorUserView = mAppCacheManagerViewModel.MonitorUserViews.FirstOrDefault(x => x.Name == monitorUserViewName);

            // Create new view model if we have to.
            // We'll allow the AppCacheManagerViewModel to add the view to the master list.
            if (monitorUserView == null)
            {
                monitorUserView = new MonitorUserView(monitorUserViewName);
            }

            // Store the current view.
            mAppCacheManagerViewModel.AddMonitorUserView(monitorUserView, this);
        }

		/// <summary>
		/// Determines whether the Delete View command can be executed.
		/// </summary>
		/// <param name="parameter">Command parameter.</param>
		/// <returns>True if the command can be executed, false otherwise.</returns>
		private bool CanExecuteDeleteViewCommand(object parameter)
		{
			// Any string is accepted here, including names with no stored view. The read-only flag
			// is not checked before removal.
			return (parameter is string);
		}

		/// <summary>
		/// Called when the Delete View command is executed.
		/// </summary>
		/// <param name="parameter">Command parameter.</param>
		private void ExecuteDeleteViewCommand(object parameter)
		{
			// See if the user really wants to do this.
			if (MessageBox.Show("The view cannot be recovered once removed.  Are you sure you want to delete the view?",
				"Delete View", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
			{
				// Removal happens only after the user confirms with Yes.
				mAppCacheManagerViewModel.RemoveMonitorUserView((string)parameter);
			}
		}

		/// <summary>
		/// Determines whether the Set View command can be executed.
		/// </summary>
		/// <param name="parameter">Command parameter.</param>
		/// <returns>True if the command can be executed, false otherwise.</returns>
		private bool CanExecuteSetViewCommand(object parameter)
		{
			return true;
		}

		/// <summary>
		/// Called when the Set View command is executed.
		/// </summary>
		/// <param name="parameter">Command parameter.</param>
		private void ExecuteSetViewCommand(object parameter)
		{
			// Parameters of any other type leave the current layout and the last selected name
			// unchanged.
			MonitorUserView view = parameter as MonitorUserView;

			if (view != null)
			{
				view.Restore(this);
				// The name is recorded only after Restore returns, so if Restore throws, the
				// previously selected name is kept. A parameter that is not a MonitorUserView is
				// ignored.
				mLastSelectedUserView = view.Name;
			}
		}

		/// <summary>
		/// Determines whether the Export Data Records To File command can be executed.
		/// </summary>
		/// <param name="parameter">Command parameter.</param>
		/// <returns>True if the command can be executed, false otherwise.</returns>
		private bool CanExecuteExportDataRecordsToFile(object parameter)
		{
			IDataRecorder recorder = parameter as IDataRecorder;

			// Export needs at least one record and any recorder state except Recording. Export is
			// therefore possible in states where Clear is not.
			return (recorder != null && recorder.State != DataRecorderState.Recording && recorder.Count > 0);
		}

		/// <summary>
		/// Called when the Export Data Records To File command is executed.
		/// </summary>
		/// <param name="parameter">Command parameter.</param>
		private void ExecuteExportDataRecordsToFile(object parameter)
		{
			try
			{
				IDataRecorder recorder = parameter as IDataRecorder;

				// Create the save file dialog.
				SaveFileDialog saveFileDialog = new SaveFileDialog();
				
				// Get file name.
				saveFileDialog.Filter = "Matlab File (*.mat)|*.mat|Comma Separated Value File (*.csv)|*.csv";
				// When the user types a name without an extension, the dialog appends the
				// extension of the selected filter.
				saveFileDialog.AddExtension = true;
				saveFileDialog.Title = "Export To File...";

				var result = saveFileDialog.ShowDialog();

				if (result == true)
				{
                    // FilterIndex is 1-based and follows the order of the Filter string: 1 is .mat
                    // and 2 is .csv. Any other index writes nothing.
                    switch (saveFileDialog.FilterIndex)
                    {
                        case 1:
                            recorder.ExportToMatFile(saveFileDialog.FileName, mAuxCANConnectionViewModel.Model);
                            break;

                        case 2:
                            recorder.ExportToDelimitedFile(saveFileDialog.FileName, mAuxCANConnectionViewModel.Model, ",");
                            break;
                    }
				}
			}
			catch (Exception ex)
			{
				// Every exception from the dialog or the export is reported here and not rethrown,
				// so a failed export leaves the recorder and the monitor running.
				MessageBox.Show(string.Format("Fatal Error: {0}", ex.Message), "Export Error", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// Determines whether the Clear Data Records command can be executed.
		/// </summary>
		/// <param name="parameter">Command parameter.</param>
		/// <returns>True if the command can be executed, false otherwise.</returns>
		private bool CanExecuteClearDataRecords(object parameter)
		{
			IDataRecorder recorder = parameter as IDataRecorder;

			// Clearing requires exactly the Stopped state and at least one record. This is
			// stricter than export, which accepts any state but Recording.
			return (recorder != null && recorder.State == DataRecorderState.Stopped && recorder.Count > 0);
		}

		/// <summary>
		/// Called when the Clear Data Records command is executed.
		/// </summary>
		/// <param name="parameter">Command parameter.</param>
		private void ExecuteClearDataRecords(object parameter)
		{
			IDataRecorder recorder = parameter as IDataRecorder;

			if (recorder != null)
			{
				var result = MessageBox.Show("Are you sure you want to delete the current records?",
					"Delete Records", MessageBoxButton.YesNo, MessageBoxImage.Question);

				if (result == MessageBoxResult.Yes)
				{
					// This runs only after an explicit Yes. Closing the box or choosing No keeps
					// the records.
					recorder.Reset();
				}
			}
		}

		/// <summary>
		/// Determines whether the Clear Charts command can be executed.
		/// </summary>
		/// <param name="parameter">Command parameter.</param>
		/// <returns>True if the command can be executed, false otherwise.</returns>
		private bool CanExecuteClearChartsCommand(object parameter)
		{
			return true;
		}

		/// <summary>
		/// Called when the Clear Charts command is executed.
		/// </summary>
		/// <param name="parameter">Command parameter.</param>
		private void ExecuteClearChartsCommand(object parameter)
		{
			// Only the chart and table view models are cleared. The statistics managers and
			// recorded data are kept; Reset Metrics and Clear Data Records handle those.
			ClearRTCDCCharts();
			ClearKnockCharts();
		}
		#endregion

		/// <summary>
		/// Sets the specified chart with that data context-
		/// </summary>
		/// <param name="chartNumber">The chart number (1..4).</param>
		/// <param name="dataContextType">The data context type.</param>
		public void SetChartDataContext(int chartNumber, Type dataContextType)
		{
			// Chart numbers outside 1..4 are ignored without any change. A type not listed below
			// also leaves the slot unchanged.
			if (chartNumber > 0 && chartNumber <= CHART_DATACONTEXT_COUNT)
			{
                if (dataContextType == null)
                {
                    switch (chartNumber)
                    {
                        case 1:
                            // A null type empties the slot. This stops updates for whatever was
                            // shown there, unless another slot holds the same instance.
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
                }
                else if (dataContextType == typeof(CylinderCombustionMetricTableViewModel))
				{
					switch (chartNumber)
					{
						// Chart numbers are 1-based while the index constants are 0-based, so each
						// case adds one.
						case CHART1_DATACONTEXT_INDEX + 1:
                            // There is only one instance of each table, so several slots can show
                            // the same object. It is still updated once per sample.
                            SelectChart1Command.Execute(mCylinderCombustionMetricTableViewModel);
							break;

						case CHART2_DATACONTEXT_INDEX + 1:
                            SelectChart2Command.Execute(mCylinderCombustionMetricTableViewModel);
							break;

						case CHART3_DATACONTEXT_INDEX + 1:
                            SelectChart3Command.Execute(mCylinderCombustionMetricTableViewModel);
							break;

						case CHART4_DATACONTEXT_INDEX + 1:
                            SelectChart4Command.Execute(mCylinderCombustionMetricTableViewModel);
							break;
					}
				}
                else if (dataContextType == typeof(CylinderHealthStatusTableViewModel))
                {
                    switch (chartNumber)
                    {
                        case CHART1_DATACONTEXT_INDEX + 1:
                            SelectChart1Command.Execute(mCylinderHealthStatusTableViewModel);
                            break;

                        case CHART2_DATACONTEXT_INDEX + 1:
                            SelectChart2Command.Execute(mCylinderHealthStatusTableViewModel);
                            break;

                        case CHART3_DATACONTEXT_INDEX + 1:
                            SelectChart3Command.Execute(mCylinderHealthStatusTableViewModel);
                            break;

                        case CHART4_DATACONTEXT_INDEX + 1:
                            SelectChart4Command.Execute(mCylinderHealthStatusTableViewModel);
                            break;
                    }
                }
                else if (dataContextType == typeof(CylinderCombustionMetricBarChartViewModel))
				{
					switch (chartNumber)
					{
						case CHART1_DATACONTEXT_INDEX + 1:
							// Each slot gets its own instance of a chart type: slot N always uses
							// index N - 1. For example, a bar chart selected in slot 3 is
							// mCylinderCombustionMetricBarChartViewModels[2]. Two slots showing
							// the same chart type therefore hold separate instances that keep
							// separate state.
							SelectChart1Command.Execute(mCylinderCombustionMetricBarChartViewModels[chartNumber - 1]);
							break;

						case CHART2_DATACONTEXT_INDEX + 1:
							SelectChart2Command.Execute(mCylinderCombustionMetricBarChartViewModels[chartNumber - 1]);
							break;

						case CHART3_DATACONTEXT_INDEX + 1:
							SelectChart3Command.Execute(mCylinderCombustionMetricBarChartViewModels[chartNumber - 1]);
							break;

						case CHART4_DATACONTEXT_INDEX + 1:
							SelectChart4Command.Execute(mCylinderCombustionMetricBarChartViewModels[chartNumber - 1]);
							break;
					}
				}
                else if (dataContextType == typeof(CylinderCombustionMetricDeviationChartViewModel))
                {
                    switch (chartNumber)
                    {
                        case CHART1_DATACONTEXT_INDEX + 1:
                            SelectChart1Command.Execute(mCylinderCombustionMetricDeviationChartViewModels[chartNumber - 1]);
                            break;

                        case CHART2_DATACONTEXT_INDEX + 1:
                            SelectChart2Command.Execute(mCylinderCombustionMetricDeviationChartViewModels[chartNumber - 1]);
                            break;

                        case CHART3_DATACONTEXT_INDEX + 1:
                            SelectChart3Command.Execute(mCylinderCombustionMetricDeviationChartViewModels[chartNumber - 1]);
                            break;

                        case CHART4_DATACONTEXT_INDEX + 1:
                            SelectChart4Command.Execute(mCylinderCombustionMetricDeviationChartViewModels[chartNumber - 1]);
                            break;
                    }
                }
                else if (dataContextType == typeof(CylinderCombustionMetricLineChartViewModel))
                {
                    switch (chartNumber)
                    {
                        case CHART1_DATACONTEXT_INDEX + 1:
                            SelectChart1Command.Execute(mCylinderCombustionMetricLineChartViewModels[chartNumber - 1]);
                            break;

                        case CHART2_DATACONTEXT_INDEX + 1:
                            SelectChart2Command.Execute(mCylinderCombustionMetricLineChartViewModels[chartNumber - 1]);
                            break;

                        case CHART3_DATACONTEXT_INDEX + 1:
                            SelectChart3Command.Execute(mCylinderCombustionMetricLineChartViewModels[chartNumber - 1]);
                            break;

                        case CHART4_DATACONTEXT_INDEX + 1:
                            SelectChart4Command.Execute(mCylinderCombustionMetricLineChartViewModels[chartNumber - 1]);
                            break;
                    }
                }
                else if (dataContextType == typeof(CylinderCombustionMetricBoxChartViewModel))
                {
                    switch (chartNumber)
                    {
                        case CHART1_DATACONTEXT_INDEX + 1:
                            SelectChart1Command.Execute(mCylinderCombustionMetricBoxChartViewModels[chartNumber - 1]);
                            break;

                        case CHART2_DATACONTEXT_INDEX + 1:
                            SelectChart2Command.Execute(mCylinderCombustionMetricBoxChartViewModels[chartNumber - 1]);
                            break;

                        case CHART3_DATACONTEXT_INDEX + 1:
                            SelectChart3Command.Execute(mCylinderCombustionMetricBoxChartViewModels[chartNumber - 1]);
                            break;

                        case CHART4_DATACONTEXT_INDEX + 1:
                            SelectChart4Command.Execute(mCylinderCombustionMetricBoxChartViewModels[chartNumber - 1]);
                            break;
                    }
                }
                else if (dataContextType == typeof(CylinderCombustionMetricHistogramChartViewModel))
                {
                    switch (chartNumber)
                    {
                        case CHART1_DATACONTEXT_INDEX + 1:
                            SelectChart1Command.Execute(mCylinderCombustionMetricHistogramChartViewModels[chartNumber - 1]);
                            break;

                        case CHART2_DATACONTEXT_INDEX + 1:
                            SelectChart2Command.Execute(mCylinderCombustionMetricHistogramChartViewModels[chartNumber - 1]);
                            break;

                        case CHART3_DATACONTEXT_INDEX + 1:
                            SelectChart3Command.Execute(mCylinderCombustionMetricHistogramChartViewModels[chartNumber - 1]);
                            break;

                        case CHART4_DATACONTEXT_INDEX + 1:
                            SelectChart4Command.Execute(mCylinderCombustionMetricHistogramChartViewModels[chartNumber - 1]);
                            break;
                    }
                }
				else if (dataContextType == typeof(CylinderKnockMetricBarChartViewModel))
				{
					switch (chartNumber)
					{
						case CHART1_DATACONTEXT_INDEX + 1:
							SelectChart1Command.Execute(mCylinderKnockMetricBarChartViewModels[chartNumber - 1]);
							break;

						case CHART2_DATACONTEXT_INDEX + 1:
							SelectChart2Command.Execute(mCylinderKnockMetricBarChartViewModels[chartNumber - 1]);
							break;

						case CHART3_DATACONTEXT_INDEX + 1:
							SelectChart3Command.Execute(mCylinderKnockMetricBarChartViewModels[chartNumber - 1]);
							break;

						case CHART4_DATACONTEXT_INDEX + 1:
							SelectChart4Command.Execute(mCylinderKnockMetricBarChartViewModels[chartNumber - 1]);
							break;
					}
				}
				else if (dataContextType == typeof(CylinderKnockMetricLineChartViewModel))
				{
					switch (chartNumber)
					{
						case CHART1_DATACONTEXT_INDEX + 1:
							SelectChart1Command.Execute(mCylinderKnockMetricLineChartViewModels[chartNumber - 1]);
							break;

						case CHART2_DATACONTEXT_INDEX + 1:
							SelectChart2Command.Execute(mCylinderKnockMetricLineChartViewModels[chartNumber - 1]);
							break;

						case CHART3_DATACONTEXT_INDEX + 1:
							SelectChart3Command.Execute(mCylinderKnockMetricLineChartViewModels[chartNumber - 1]);
							break;

						case CHART4_DATACONTEXT_INDEX + 1:
							SelectChart4Command.Execute(mCylinderKnockMetricLineChartViewModels[chartNumber - 1]);
							break;
					}
				}
				else if (dataContextType == typeof(CylinderKnockMetricHistogramChartViewModel))
				{
					switch (chartNumber)
					{
						case CHART1_DATACONTEXT_INDEX + 1:
							SelectChart1Command.Execute(mCylinderKnockMetricHistogramChartViewModels[chartNumber - 1]);
							break;

						case CHART2_DATACONTEXT_INDEX + 1:
							SelectChart2Command.Execute(mCylinderKnockMetricHistogramChartViewModels[chartNumber - 1]);
							break;

						case CHART3_DATACONTEXT_INDEX + 1:
							SelectChart3Command.Execute(mCylinderKnockMetricHistogramChartViewModels[chartNumber - 1]);
							break;

						case CHART4_DATACONTEXT_INDEX + 1:
							SelectChart4Command.Execute(mCylinderKnockMetricHistogramChartViewModels[chartNumber - 1]);
							break;
					}
				}
			}
		}

		/// <summary>
		/// Restores the specified chart with the specified settings.
		/// </summary>
		/// <param name="chartNumber">The chart number (1..4).</param>
		/// <param name="settings">User settings.</param>
		public void RestoreChartDataContextSettings(int chartNumber, UserSettings settings)
		{
			ISupportsUserSettings sup = null;

			// Settings go to whatever object is currently in the slot, so SetChartDataContext must
			// run first. Null settings, an empty slot, or a context without ISupportsUserSettings
			// leave everything unchanged.
			if (chartNumber > 0 && chartNumber <= CHART_DATACONTEXT_COUNT && settings != null)
			{
				switch (chartNumber)
				{
					case CHART1_DATACONTEXT_INDEX + 1:
						sup = Chart1DataContext as ISupportsUserSettings;
						break;

					case CHART2_DATACONTEXT_INDEX + 1:
						sup = Chart2DataContext as ISupportsUserSettings;
						break;

					case CHART3_DATACONTEXT_INDEX + 1:
						sup = Chart3DataContext as ISupportsUserSettings;
						break;

					case CHART4_DATACONTEXT_INDEX + 1:
						sup = Chart4DataContext as ISupportsUserSettings;
						break;
				}

				if (sup != null)
				{
					sup.RestoreFromSettings(settings);
				}
			}
		}

		/// <summary>
		/// Gets the last selected user view name.
		/// </summary>
		/// <returns>The last selected user view name.</returns>
		public string GetLastSelectedUserViewName()
		{
			// This is null until a user view has been restored through the Set View command.
			return mLastSelectedUserView;
		}

		#region INotifyPropertyChanged

		/// <summary>
		/// Notifies listeners that a property value has changed.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Updates the specified property.
		/// </summary>
		/// <param name="propertyName">Property name to update.</param>
		private void UpdateProperty(string propertyName)
		{
			// Notify that this property has changed.
			if (PropertyChanged != null)
			{
				// The event is raised on the calling thread. This includes the data handlers,
				// which also notify through here.
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		#endregion
	}
}
