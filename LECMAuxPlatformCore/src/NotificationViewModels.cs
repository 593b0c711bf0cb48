// User notifications and overlays of the LECM Aux platform.
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows.Input;
using LECMAuxPlatform.Core.Enumerations;
using ObdaFen.Common.Commands;
using ObdaFen.Protocols.Xcp;

namespace LECMAuxPlatform.Core.Models
{
    public sealed class UserNotificationModel
    {
        public UserNotificationModel(UserNotificationType type, string header, string message, bool isAutoDismissed = false)
        {
            Type = type;
            Header = header;
            Message = message;
            IsAutoDismissed = isAutoDismissed;
            Timestamp = DateTime.Now;
        }

        public UserNotificationType Type { get; private set; }
        public string Header { get; private set; }
        public string Message { get; private set; }
        public bool IsAutoDismissed { get; private set; }
        public DateTime Timestamp { get; private set; }
    }
}

namespace LECMAuxPlatform.Core.ViewModels
{
    using LECMAuxPlatform.Core.Models;

    public sealed class UserNotificationViewModel
    {
        public UserNotificationViewModel(UserNotificationModel model, Action<UserNotificationViewModel> dismiss)
        {
            Model = model;
            DismissCommand = new RelayCommand(x => dismiss?.Invoke(this), x => dismiss != null);
        }

        public UserNotificationModel Model { get; private set; }
        public ICommand DismissCommand { get; private set; }
    }

    public sealed class UserNotificationListViewModel
    {
        public ObservableCollection<UserNotificationViewModel> Notifications { get; } = new ObservableCollection<UserNotificationViewModel>();

        public void AddNotification(UserNotificationViewModel notification)
        {
            if (notification != null && !Notifications.Contains(notification))
                Notifications.Add(notification);
        }

        public void RemoveNotification(UserNotificationViewModel notification)
        {
            if (notification != null)
                Notifications.Remove(notification);
        }
    }

    public sealed class AppOverlayManagerViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        private object mOverlay;

        public object Overlay
        {
            get { return mOverlay; }
            private set
            {
                mOverlay = value;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("Overlay"));
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("HasOverlay"));
            }
        }

        public bool HasOverlay { get { return mOverlay != null; } }

        public void ApplyOverlay(object overlay) { Overlay = overlay; }
        public void ClearOverlay() { Overlay = null; }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }

    public sealed class XCPDatabaseLoadingViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        private readonly CancellationTokenSource mCancellation = new CancellationTokenSource();

        public XCPDatabaseLoadingViewModel(string fileName)
        {
            FileName = fileName;
            ProgressReporter = new Progress<A2LParserStatusReport>(x =>
            {
                Progress = x.Progress;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("Progress"));
            });
            CancelCommand = new RelayCommand(x => mCancellation.Cancel(), x => !mCancellation.IsCancellationRequested);
        }

        public string FileName { get; private set; }
        public double Progress { get; private set; }
        public IProgress<A2LParserStatusReport> ProgressReporter { get; private set; }
        public CancellationToken CancellationToken { get { return mCancellation.Token; } }
        public ICommand CancelCommand { get; private set; }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }

    public sealed class AttemptingReconnectionOnLossViewModel
    {
        public AttemptingReconnectionOnLossViewModel(Action cancel)
        {
            CancelCommand = new RelayCommand(x => cancel());
        }

        public ICommand CancelCommand { get; private set; }
    }
}
