/*
 * Wraps one LECMAuxCANConnectionViewModel for WPF binding, exposing its database, security
 * library, CAN identifiers, device list and knock and cylinder data, and adds commands to load an
 * A2L database, load an XCP security DLL, select a device and reset RTCDC data. Events from the
 * wrapped connection are forwarded as PropertyChanged notifications and turned into user
 * notifications for connection loss, application identifier mismatch and load failures.
 * Connection-loss handling is posted to the UI synchronization context captured in the
 * constructor, where it either shows an overlay and retries the connection after a delay or
 * reports the loss. Successful database and security loads are also handed to the app cache
 * manager when caching is enabled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using LECMAuxPlatform.Core.Enumerations;
using LECMAuxPlatform.Core.Interfaces;
using LECMAuxPlatform.Core.ViewModels;
using Microsoft.Win32;
using ObdaFen.Common.Commands;
using ObdaFen.Core;
using ObdaFen.Core.CAN;
using ObdaFen.Core.DBC;
using ObdaFen.Core.XCP;
using ObdaFen.Core.XCP.CAN;
using ObdaFen.Protocols.Xcp;
using A2LParser = ObdaFen.Protocols.Xcp.A2LParser;

namespace LECMAuxKnockRTCDC.ViewModels
{
	public sealed class ConnectionsViewModel : INotifyPropertyChanged
	{
		#region Private Members
		/// <summary>
		/// Used as the header of the application identifier mismatch warning.
		/// </summary>
		private const string USER_NOTIFICATION_APPLICATION_IDENTIFIER_MISMATCH_HEADER = "Application Identifier Mismatch";

		private UserNotificationListViewModel mUserNotifications;
		private AppCacheManagerViewModel mAppCacheManager;
		private AppOverlayManagerViewModel mAppOverlayManager;
		/// <summary>
		/// Each notification field keeps the last notification of its kind so it can be removed
		/// before a replacement is added, leaving at most one of each kind in the list.
		/// </summary>
		private UserNotificationViewModel mApplicationIdentifierMistmatchUserNotification;
		private UserNotificationViewModel mDatabaseLoadFailureUserNotification;
		private UserNotificationViewModel mSecurityLibraryLoadFailureUserNotification;
		private UserNotificationViewModel mSetDeviceFailureUserNotification;
		private UserNotificationViewModel mLostConnectionUserNotification;
		/// <summary>
		/// Created in the constructor and never replaced; every data property below reads and
		/// writes through it.
		/// </summary>
		private LECMAuxCANConnectionViewModel mAux;
		/// <summary>
		/// Captured from the constructing thread and used to marshal connection-loss handling onto
		/// that thread.
		/// </summary>
		private SynchronizationContext mUIContext;
		private bool mUseDefaultSecurityLibrary;
		private bool mAttemptReconnectOnLoss;
		/// <summary>
		/// Full paths of the .a2l files in the application base directory, gathered once in the
		/// constructor.
		/// </summary>
		private List<String> mDefaultDatabases;

		private ICommand mLoadDatabaseCommand;
		private ICommand mLoadSecurityCommand;
		private ICommand mSetDeviceCommand;
		private ICommand mRefreshDataCommand;
		private ICommand mLoadDefaultDatabaseCommand;
		#endregion

		#region Public Interface
		public ICommand LoadDatabaseCommand { get { return mLoadDatabaseCommand; } }
		public ICommand LoadSecurityCommand { get { return mLoadSecurityCommand; } }
		public ICommand SetDeviceCommand { get { return mSetDeviceCommand; } }
		public ICommand RefreshDataCommand { get { return mRefreshDataCommand; } }
		public ICommand LoadDefaultDatabaseCommand { get { return mLoadDefaultDatabaseCommand; } }

		public LECMAuxCANConnectionViewModel Aux { get { return mAux; } }

		/// <summary>
		/// The setter is private and writes through to mAux before raising the change, so bindings
		/// read the new value.
		/// </summary>
		public ASAPDatabaseViewModel Database
		{
			get
			{
				return mAux.Database;
			}
			private set
			{
				mAux.Database = value;
				UpdateProperty("Database");
			}
		}

		public XCPSecurityLibraryViewModel SecurityLibrary
		{
			get
			{
				return mAux.SecurityLibrary;
			}
			private set
			{
				mAux.SecurityLibrary = value;
				UpdateProperty("SecurityLibrary");
			}
		}

		/// <summary>
		/// Change notification for this property is raised from OnAuxPropertyChanged on every
		/// property change of mAux.
		/// </summary>
		public IEnumerable<CylinderViewModel> SupportedCylinders
		{
			get
			{
				return mAux.EngineConfigurationDataInterface.SupportedCylinders;
			}
		}

		public IEnumerable<KnockWindowViewModel> SupportedKnockWindows
		{
			get
			{
				return mAux.KnockDataInterface.KnockWindows;
			}
		}

		public IEnumerable<KnockWindowViewModel> SupportedKnockReferenceWindows
		{
			get
			{
				return mAux.KnockReferenceDataInterface.KnockWindows;
			}
		}

		/// <summary>
		/// Writes straight into the connection's CAN configuration; the custom identifier
		/// properties below are read from the same configuration.
		/// </summary>
		public Boolean UseDefaultCommunicationIdentifiers
		{
			get
			{
				return mAux.Connection.CANConfigurations.UseDefaultIdentifiers;
			}
			set
			{
				mAux.Connection.CANConfigurations.UseDefaultIdentifiers = value;
				UpdateProperty("UseDefaultCommunicationIdentifiers");
			}
		}

		public CANIdentifier CustomCommandIdentifier
		{
			get
			{
				return mAux.Connection.CANConfigurations.CommandId;
			}
		}

		public CANIdentifier CustomResponseIdentifier
		{
			get
			{
				return mAux.Connection.CANConfigurations.ResponseId;
			}
		}

		/// <summary>
		/// True copies and loads the embedded default library and false clears the library; requery
		/// is forced because CanExecuteLoadSecurity depends on this flag.
		/// </summary>
		public Boolean UseDefaultSecurityLibrary
		{
			get
			{
				return mUseDefaultSecurityLibrary;
			}
			set
			{
				mUseDefaultSecurityLibrary = value;
				if (value)
				{
					LoadDefaultSecurityLibrary();
				}
				else
				{
					SecurityLibrary = null;
				}
				CommandManager.InvalidateRequerySuggested();
				UpdateProperty("UseDefaultSecurityLibrary");
			}
		}

		/// <summary>
		/// Read by OnAuxConnectionLost on the UI thread; defaults to true in the constructor.
		/// </summary>
		public Boolean AttemptReconnectOnLoss
		{
			get
			{
				return mAttemptReconnectOnLoss;
			}
			set
			{
				mAttemptReconnectOnLoss = value;
				UpdateProperty("AttemptReconnectOnLoss");
				CommandManager.InvalidateRequerySuggested();
			}
		}

		public IEnumerable<String> DefaultDatabases
		{
			get
			{
				return mDefaultDatabases;
			}
		}
		#endregion

		#region Construction
		public ConnectionsViewModel(UserNotificationListViewModel userNotifications, AppCacheManagerViewModel appCacheManager, AppOverlayManagerViewModel appOverlayManager)
		{
			// mAux must exist before the subscriptions below, since CustomCommandIdentifier reads
			// through it.
			mAux = new LECMAuxCANConnectionViewModel();
			mAux.PropertyChanged += OnAuxPropertyChanged;
			((INotifyPropertyChanged)mAux.Connection).PropertyChanged += OnConnectionPropertyChanged;
			mAux.Connection.ConnectionLost += OnAuxConnectionLost;
			CustomCommandIdentifier.PropertyChanged += OnIdentifierPropertyChanged;
			mUserNotifications = userNotifications;
			mAppCacheManager = appCacheManager;
			mAppOverlayManager = appOverlayManager;

			mLoadDatabaseCommand = new RelayCommand(ExecuteLoadDatabase, CanExecuteLoadDatabase);
			mLoadSecurityCommand = new RelayCommand(ExecuteLoadSecurity, CanExecuteLoadSecurity);
			mSetDeviceCommand = new RelayCommand(ExecuteSetDevice, CanExecuteSetDevice);
			mRefreshDataCommand = new RelayCommand(ExecuteRefreshData, CanExecuteRefreshData);
			mLoadDefaultDatabaseCommand = new RelayCommand(ExecuteLoadDefaultDatabaseCommand, CanExecuteLoadDefaultDatabaseCommand);

			// Because SynchronizationContext.Current is captured here, the instance needs to be
			// constructed on the UI thread for the posts in OnAuxConnectionLost to reach it.
			mUIContext = SynchronizationContext.Current;
			mUseDefaultSecurityLibrary = false;
			mAttemptReconnectOnLoss = true;

			FindDefaultDatabases();
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// Searches only the top level of the base directory; the result is exposed through
		/// DefaultDatabases for LoadDefaultDatabaseCommand.
		/// </summary>
		private void FindDefaultDatabases()
		{
			try
			{
				mDefaultDatabases = new List<string>();
				foreach (var file in Directory.EnumerateFiles(AppDomain.CurrentDomain.BaseDirectory, "*.a2l", SearchOption.TopDirectoryOnly))
				{
					mDefaultDatabases.Add(file);
				}
			}
			catch (Exception)
			{
				// Any failure during enumeration clears the list, so no partial result is exposed.
				mDefaultDatabases.Clear();
			}
		}

		/// <summary>
		/// The event timestamp travels as the Post state and is cast back to DateTime inside the
		/// callback.
		/// </summary>
		private void OnAuxConnectionLost(object sender, XCPConnectionLossEventArgs e)
		{
			mUIContext.Post((x) =>
				{
					if (AttemptReconnectOnLoss)
					{
						// Disconnects first so ConnectCommand is evaluated from a disconnected
						// state; if a connection cannot be started, the loss is reported instead.
						mAux.DisconnectCommand.Execute(null);
						if (mAux.ConnectCommand.CanExecute(null))
						{
							// The overlay's cancel action disconnects and removes the overlay; a
							// successful reconnect removes it through OnConnectionPropertyChanged.
							mAppOverlayManager.ApplyOverlay(new AttemptingReconnectionOnLossViewModel(() =>
							{
								mAux.DisconnectCommand.Execute(null);
								mAppOverlayManager.ClearOverlay();
							}));
							// The reconnect runs one second later; the continuation is scheduled
							// on the current context, which inside the posted callback is the UI
							// context.
							Task.Delay(1000).ContinueWith((y) => mAux.ConnectCommand.Execute(null), TaskScheduler.FromCurrentSynchronizationContext());
						}
						else
						{
							ShowLossOfConnectionNotification((DateTime)x);
						}
					}
					else
					{
						ShowLossOfConnectionNotification((DateTime)x);
					}
				}, e.Timestamp);
		}

		/// <summary>
		/// Replaces any earlier loss notification with one carrying the new timestamp, then
		/// disconnects.
		/// </summary>
		private void ShowLossOfConnectionNotification(DateTime timestamp)
		{
			mUserNotifications.RemoveNotification(mLostConnectionUserNotification);

			mLostConnectionUserNotification =
				new UserNotificationViewModel(
					new LECMAuxPlatform.Core.Models.UserNotificationModel(
						LECMAuxPlatform.Core.Enumerations.UserNotificationType.ERROR,
						"Connection Lost",
						string.Format("Connection loss occurred at {0}.  A new connection must be re-established.", timestamp)),
					mUserNotifications.RemoveNotification);

			mUserNotifications.AddNotification(mLostConnectionUserNotification);

			mAux.DisconnectCommand.Execute(null);
		}

		private void OnIdentifierPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			UpdateProperty("CustomCommandIdentifier");
			UpdateProperty("CustomResponseIdentifier");
		}

		/// <summary>
		/// Only ConnectionState and CANConfigurations changes are handled; other connection
		/// properties are ignored.
		/// </summary>
		private void OnConnectionPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "ConnectionState")
			{
				if (mAux.Connection.ConnectionState == XCPMasterConnectionState.Connected)
				{
					// Reaching Connected clears the loss notification and any reconnect overlay.
					mUserNotifications.RemoveNotification(mLostConnectionUserNotification);
					mAppOverlayManager.ClearOverlay();

					if (mAux.Connection.ConnectionInfo.IsApplicationIdentifierConflicted)
					{
						// The warning is built once with the identifiers seen at the first
						// conflict and reused for later conflicts.
						if (mApplicationIdentifierMistmatchUserNotification == null)
						{
							mApplicationIdentifierMistmatchUserNotification =
								new UserNotificationViewModel(
									new LECMAuxPlatform.Core.Models.UserNotificationModel(
										LECMAuxPlatform.Core.Enumerations.UserNotificationType.WARNING,
										USER_NOTIFICATION_APPLICATION_IDENTIFIER_MISMATCH_HEADER,
										string.Format("The application identifier '{0}' does not match the expected application identifer '{1}'.", mAux.Connection.ConnectionInfo.ApplicationIdentifier, mAux.Connection.ConnectionInfo.ExpectedApplicationIdentifier)),
									mUserNotifications.RemoveNotification);
						}
						mUserNotifications.AddNotification(mApplicationIdentifierMistmatchUserNotification);
					}
					else
					{
						mUserNotifications.RemoveNotification(mApplicationIdentifierMistmatchUserNotification);
					}
				}

				// Raised for every connection state change, not only Connected.
				UpdateProperty("Aux");
			}
			else if (e.PropertyName == "CANConfigurations")
			{
				// A replaced CAN configuration changes all three identifier properties, so all are
				// refreshed.
				UpdateProperty("CustomCommandIdentifier");
				UpdateProperty("CustomResponseIdentifier");
				UpdateProperty("UseDefaultCommunicationIdentifiers");
			}
		}

		private void OnAuxPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			UpdateProperty("Aux");
			UpdateProperty("SupportedCylinders");
		}

		private bool CanExecuteLoadDatabase(object parameter)
		{
			return !mAux.Connection.IsConnected;
		}

		/// <summary>
		/// LoadDatabase reports its own failures, so nothing escapes this async void handler.
		/// </summary>
		private async void ExecuteLoadDatabase(object parameter)
		{
			OpenFileDialog dialog = new OpenFileDialog();
			dialog.Title = "Add Database";
			dialog.Filter = "ASAP Database (*.a2l,*.a2ls)|*.a2l;*.a2ls";
			dialog.Multiselect = false;
			if (dialog.ShowDialog() ?? false)
			{
				await LoadDatabase(dialog.FileName);
			}
		}

		private bool CanExecuteLoadDefaultDatabaseCommand(object parameter)
		{
			// The parameter must be a file path string, such as an entry of DefaultDatabases.
			return CanExecuteLoadDatabase(null) && parameter is String;
		}

		private async void ExecuteLoadDefaultDatabaseCommand(object parameter)
		{
			await LoadDatabase(parameter as String);
		}

		private Boolean CanExecuteLoadSecurity(object parameter)
		{
			// Disabled while connected and while the embedded default library is in use.
			return !mAux.Connection.IsConnected && !mUseDefaultSecurityLibrary;
		}

		private void ExecuteLoadSecurity(object parameter)
		{
			OpenFileDialog dialog = new OpenFileDialog();
			dialog.Title = "Add Security";
			dialog.Filter = "XCP Security (*.dll)|*.dll";
			dialog.Multiselect = false;
			if (dialog.ShowDialog() ?? false)
			{
				// Blocks the command until LoadSecurityLibrary's task has finished.
				Task.WaitAll(LoadSecurityLibrary(dialog.FileName));
			}
		}

		private Boolean CanExecuteRefreshData(object parameter)
		{
			// Enabled only once the connection provides an RTCDC data interface.
			return mAux.RTCDCDataInterface != null;
		}

		private void ExecuteRefreshData(object parameter)
		{
			mAux.RTCDCDataInterface.Model.ResetData();
		}

		private bool CanExecuteSetDevice(object parameter)
		{
			// The parameter is ignored; a loaded database and at least one device are enough.
			return (Database != null) && (mAux.Devices.Count() > 0);
		}

		private void ExecuteSetDevice(object parameter)
		{
			try
			{
				// If assigning the device throws, the failure is reported below and the device is
				// reset to null.
				mAux.Device = parameter as ASAPDeviceInstanceViewModel;
			}
			catch (Exception ex)
			{
				mUserNotifications.RemoveNotification(mSetDeviceFailureUserNotification);

				mSetDeviceFailureUserNotification =
				new UserNotificationViewModel(
					new LECMAuxPlatform.Core.Models.UserNotificationModel(
						LECMAuxPlatform.Core.Enumerations.UserNotificationType.ERROR,
						"Device Error",
						string.Format("Failed to set device\n{0}", ex.Message)),
					mUserNotifications.RemoveNotification);

				mUserNotifications.AddNotification(mSetDeviceFailureUserNotification);

				mAux.Device = (ASAPDeviceInstanceViewModel)null;
			}
		}

		private void LoadDefaultSecurityLibrary()
		{
			// FileMode.Create overwrites any copy left in the workspace directory by an earlier
			// load.
			String destinationFilename = Path.Combine(mAppCacheManager.WorkspaceDirectory, "DefaultXCPSecurityLibrary.dll");

			using (var sourceStream = LECMAuxPlatform.Core.Resources.LECMAuxResourceManager.GetResourceStream(LECMAuxPlatform.Core.Resources.ResourceItems.DEFAULT_XCP_SECURITY_LIBRARY))
			using (var destinationStream = new FileStream(destinationFilename, FileMode.Create, FileAccess.Write))
			{
				sourceStream.CopyTo(destinationStream);
			}

			// The returned task is not awaited here; the library is loaded by the task scheduled
			// on the current context.
			LoadSecurityLibrary(destinationFilename);
			mAux.Connection.SecurityPassword = null;
		}

		/// <summary>
		/// Shows a loading overlay with progress and cancellation, parses the file, wraps the
		/// result as the Database, selects the first device and caches the file; the finally block
		/// clears the overlay on every path, including when the parser constructor throws.
		/// </summary>
		public async Task LoadDatabase(String filename)
		{
			try
			{
				var dbLoadingModel = new XCPDatabaseLoadingViewModel(Path.GetFileName(filename));
				var a2lParser = new A2LParser(filename, true);
				mAppOverlayManager.ApplyOverlay(dbLoadingModel);
				var database = await a2lParser.Load(dbLoadingModel.ProgressReporter, dbLoadingModel.CancellationToken);

				// A null parse result leaves the current Database unchanged.
				if (database != null)
				{
					Database = new ASAPDatabaseViewModel(database);

					// CanExecuteSetDevice ignores its argument, so this only checks that a device
					// exists before selecting the first one.
					if (CanExecuteSetDevice(Aux.Devices.FirstOrDefault()))
					{
						ExecuteSetDevice(Aux.Devices.FirstOrDefault());
					}

					if (mAppCacheManager.IsCachingEnabled)
					{
						// The cache name keeps the directory and swaps the extension, e.g.
						// C:\db\engine.a2l becomes C:\db\engine.a2ls.
						String cacheFilename = Path.ChangeExtension(filename, ".a2ls");
						if (mAppCacheManager.CacheDatabaseCommand.CanExecute(cacheFilename))
						{
							mAppCacheManager.CacheDatabaseCommand.Execute(cacheFilename);
						}
					}
				}
			}
			catch (System.Threading.Tasks.TaskCanceledException)
			{
				// A cancelled load clears the database without raising an error notification.
				Database = null;
			}
			catch (Exception ex)
			{
				mUserNotifications.RemoveNotification(mDatabaseLoadFailureUserNotification);

				mDatabaseLoadFailureUserNotification =
				new UserNotificationViewModel(
					new LECMAuxPlatform.Core.Models.UserNotificationModel(
						LECMAuxPlatform.Core.Enumerations.UserNotificationType.ERROR,
						"Database Load Error",
						string.Format("Failed to load ASAP database\n{0}", ex.Message)),
					mUserNotifications.RemoveNotification);

				mUserNotifications.AddNotification(mDatabaseLoadFailureUserNotification);

				Database = null;
			}
			finally
			{
				mAppOverlayManager.ClearOverlay();
			}
		}

		/// <summary>
		/// The work runs as a task on the calling thread's synchronization context, so the property
		/// setter and notifications stay on that thread; the caller must have a context, such as
		/// the UI thread.
		/// </summary>
		public Task LoadSecurityLibrary(String filename)
		{
			return Task.Factory.StartNew(() =>
			{
				try
				{
					// The library is assigned before validation; if any check below throws, the
					// catch sets it back to null, so a rejected library is not kept.
					SecurityLibrary = new XCPSecurityLibraryViewModel(new XCPSecurityDll(filename));
					// A usable library must support at least one unlock method, either password or
					// seed and key.
					if (!SecurityLibrary.SupportsPasswordBasedSecurity && !SecurityLibrary.SupportsSeedKeySecurity)
					{
						throw new Exception("Invalid XCP Security library file.  File does not support password or key-based security.");
					}
					// Both the Cal/Pag and the DAQ privileges are required; missing either rejects
					// the library.
					if (!SecurityLibrary.SupportsCalPag || !SecurityLibrary.SupportsDaq)
					{
						throw new Exception("XCP security library does not support the required Cal/Pag and DAQ resource privileges.");
					}
					if (mAppCacheManager.IsCachingEnabled &&
						mAppCacheManager.CacheSecurityLibraryCommand.CanExecute(filename))
					{
						mAppCacheManager.CacheSecurityLibraryCommand.Execute(filename);
					}
				}
				catch (Exception ex)
				{
					mUserNotifications.RemoveNotification(mSecurityLibraryLoadFailureUserNotification);

					mSecurityLibraryLoadFailureUserNotification =
					new UserNotificationViewModel(
						new LECMAuxPlatform.Core.Models.UserNotificationModel(
							LECMAuxPlatform.Core.Enumerations.UserNotificationType.ERROR,
							"Security Library Load Error",
							string.Format("Failed to load XCP security library\n{0}", ex.Message)),
						mUserNotifications.RemoveNotification);

					mUserNotifications.AddNotification(mSecurityLibraryLoadFailureUserNotification);

					SecurityLibrary = null;
				}
			}, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
		}
		#endregion

		#region INotifyPropertyChanged Implementation
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// Raises PropertyChanged with the given name; no event is raised when nothing is
		/// subscribed.
		/// </summary>
		private void UpdateProperty(String propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
			}
		}
		#endregion
	}
}
