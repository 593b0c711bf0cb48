// View model of the application cache: commands and views over AppCacheManager, active only while caching is enabled.
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Input;
using LECMAuxKnockRTCDC.Models;
using LECMAuxPlatform.Core.Models;
using ObdaFen.Common.Commands;

namespace LECMAuxKnockRTCDC.ViewModels
{
    public sealed class AppCacheManagerViewModel : INotifyPropertyChanged
    {
        private readonly AppCacheManager mManager;
        private bool mIsCachingEnabled;

        public AppCacheManagerViewModel(bool isCachingEnabled)
        {
            mManager = new AppCacheManager();
            mManager.PropertyChanged += (s, e) => PropertyChanged?.Invoke(this, e);
            mIsCachingEnabled = isCachingEnabled;
            CacheDatabaseCommand = new RelayCommand(x => mManager.UpdateDatabaseCache((string)x), x => IsCachingEnabled && x is string && File.Exists((string)x));
            CacheSecurityLibraryCommand = new RelayCommand(x => mManager.UpdateSecurityLibraryCache((string)x), x => IsCachingEnabled && x is string && File.Exists((string)x));
            ClearCacheCommand = new RelayCommand(x => mManager.ClearCache());
        }

        public bool IsCachingEnabled
        {
            get { return mIsCachingEnabled; }
            set { mIsCachingEnabled = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsCachingEnabled")); }
        }

        public ICommand CacheDatabaseCommand { get; private set; }
        public ICommand CacheSecurityLibraryCommand { get; private set; }
        public ICommand ClearCacheCommand { get; private set; }

        public string AppCacheDirectory { get { return mManager.AppCacheDirectory; } }
        public string WorkspaceDirectory { get { return mManager.WorkspaceDirectory; } }
        public string CachedDatabaseFile { get { return mManager.CachedDatabaseFile; } }
        public bool HasCachedDatabaseFile { get { return mManager.HasCachedDatabaseFile; } }
        public string CachedSecurityLibraryFile { get { return mManager.CachedSecurityLibraryFile; } }
        public bool HasCachedSecurityLibraryFile { get { return mManager.HasCachedSecurityLibraryFile; } }
        public string CachedUserPressureWaveformsFile { get { return mManager.CachedUserPressureWaveformsFile; } }
        public bool HasCachedUserPressureWaveformsFile { get { return mManager.HasCachedUserPressureWaveformsFile; } }
        public IEnumerable<OverviewUserView> OverviewUserViews { get { return mManager.OverviewUserViews; } }
        public IEnumerable<MonitorUserView> MonitorUserViews { get { return mManager.MonitorUserViews; } }

        public void AddOverviewUserView(OverviewUserView view, OverviewViewModel viewModel) { mManager.AddOverviewUserView(view, viewModel); }
        public void RemoveOverviewUserView(string name) { mManager.RemoveOverviewUserView(name); }
        public void AddMonitorUserView(MonitorUserView view, MonitorViewModel viewModel) { mManager.AddMonitorUserView(view, viewModel); }
        public void RemoveMonitorUserView(string name) { mManager.RemoveMonitorUserView(name); }
        public void UpdateUserPressureWaveformsCache(IEnumerable<PressureWaveform> waveforms) { mManager.UpdateUserPressureWaveformsCache(waveforms); }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
