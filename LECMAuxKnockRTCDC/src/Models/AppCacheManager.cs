/*
 * Keeps an on-disk cache under the local application data folder and exposes its contents as
 * bindable properties. Setting the root directory creates one subfolder each for the database
 * file, security library, waveforms, monitor views, overview views and a workspace. Refresh then
 * scans those folders, takes the first matching file of each kind, and rebuilds both view
 * collections from built-in resource views followed by saved XML files. The public Update, Add and
 * Remove methods first write or delete files, and most of them then call Refresh so the properties
 * follow the disk. Each change is announced through PropertyChanged, raised by UpdateProperty.
 */
using System.ComponentModel;
using System;
using System.IO;
using LECMAuxPlatform.Core.ViewModels;
using System.Collections.ObjectModel;
using LECMAuxPlatform.Core.Enumerations;
using ObdaFen.Common.Settings;
using LECMAuxPlatform.Core.Interfaces;
using LECMAuxPlatform.Core.Models;
using LECMAuxPlatform.Core;
using System.Diagnostics;
using System.Linq;
using System.Collections.Generic;
using LECMAuxKnockRTCDC.ViewModels;

namespace LECMAuxKnockRTCDC.Models
{
    /// <summary>
    /// Application cache mangement
    /// </summary>
    public sealed class AppCacheManager : INotifyPropertyChanged
    {
        #region Member Variables
        /// <summary>
        /// Root of the cache. Every directory property below is derived from it with Path.Combine,
        /// so it must be assigned before any of them is read.
        /// </summary>
        private string mAppCacheDirectory;
        /// <summary>
        /// Collections handed out to bindings. Refresh clears and refills them in place rather than
        /// replacing them, so existing subscribers keep receiving change notifications.
        /// </summary>
        private ObservableCollection<MonitorUserView> mMonitorUserViews;
        private ObservableCollection<OverviewUserView> mOverviewUserViews;
        /// <summary>
        /// Paths found by Refresh, or null when the folder held no matching file. Only Refresh
        /// writes them, through the private setters.
        /// </summary>
        private string mCachedDatabaseFile;
        private string mCachedSecurityLibraryFile;
        private string mCachedUserPressureWaveformsFile;
        /// <summary>
        /// Built-in views loaded once from resources in the constructor. On every call, Refresh
        /// copies them into the public collections ahead of the views read from disk.
        /// </summary>
        private List<MonitorUserView> mInternalMonitorUserViews;
        private List<OverviewUserView> mInternalOverviewUserViews;
        #endregion

        #region Properties
        public string AppCacheDirectory
        {
            get { return mAppCacheDirectory; }
            // The field is written first because the Exists checks below read the derived
            // directory properties, which combine it with fixed subfolder names. For example, a
            // root of <LocalApplicationData>\LECMAuxRTCDC gives
            // <LocalApplicationData>\LECMAuxRTCDC\Database for the database folder.
            private set
            {
                mAppCacheDirectory = value;
                if (!Directory.Exists(AppCacheDirectory))
                    Directory.CreateDirectory(mAppCacheDirectory);
                if (!Directory.Exists(DatabaseAppCacheDirectory))
                    Directory.CreateDirectory(DatabaseAppCacheDirectory);
                if (!Directory.Exists(SecurityLibraryAppCacheDirectory))
                    Directory.CreateDirectory(SecurityLibraryAppCacheDirectory);
                if (!Directory.Exists(MonitorUserViewsCacheDirectory))
                    Directory.CreateDirectory(MonitorUserViewsCacheDirectory);
                if (!Directory.Exists(OverviewUserViewsCacheDirectory))
                    Directory.CreateDirectory(OverviewUserViewsCacheDirectory);
                if (!Directory.Exists(WorkspaceDirectory))
                    Directory.CreateDirectory(WorkspaceDirectory);
                if (!Directory.Exists(PressureWaveformsCacheDirectory))
                    Directory.CreateDirectory(PressureWaveformsCacheDirectory);
                // All seven path properties are announced because each derived one changes
                // together with the root.
                UpdateProperty("AppCacheDirectory");
                UpdateProperty("DatabaseAppCacheDirectory");
                UpdateProperty("SecurityLibraryAppCacheDirectory");
                UpdateProperty("MonitorUserViewsCacheDirectory");
                UpdateProperty("OverviewUserViewsCacheDirectory");
                UpdateProperty("WorkspaceDirectory");
                UpdateProperty("PressureWaveformsCacheDirectory");
            }
        }

        public string DatabaseAppCacheDirectory
        {
            get { return Path.Combine(AppCacheDirectory, "Database"); }
        }

        public string SecurityLibraryAppCacheDirectory
        {
            get { return Path.Combine(AppCacheDirectory, "SecurityLibrary"); }
        }

        public string MonitorUserViewsCacheDirectory
        {
            get { return Path.Combine(AppCacheDirectory, "MonitorUserViews"); }
        }

        public string OverviewUserViewsCacheDirectory
        {
            get { return Path.Combine(AppCacheDirectory, "OverviewUserViews"); }
        }

        public string PressureWaveformsCacheDirectory
        {
            get { return Path.Combine(AppCacheDirectory, "Waveforms"); }
        }

        public string WorkspaceDirectory
        {
            get { return Path.Combine(AppCacheDirectory, "Workspace"); }
        }

        public string CachedDatabaseFile
        {
            get { return mCachedDatabaseFile; }
            private set
            {
                mCachedDatabaseFile = value;
                UpdateProperty("CachedDatabaseFile");
                UpdateProperty("HasCachedDatabaseFile");
            }
        }

        /// <summary>
        /// True only when a path is set and that file still exists. File.Exists is re-checked on
        /// every read, so the value turns false once the file is deleted, even though the stored
        /// path is kept.
        /// </summary>
        public bool HasCachedDatabaseFile
        {
            get { return !string.IsNullOrEmpty(CachedDatabaseFile) && System.IO.File.Exists(CachedDatabaseFile); }
        }

        public string CachedSecurityLibraryFile
        {
            get { return mCachedSecurityLibraryFile; }
            private set
            {
                mCachedSecurityLibraryFile = value;
                UpdateProperty("CachedSecurityLibraryFile");
                UpdateProperty("HasCachedSecurityLibraryFile");
            }
        }

        /// <summary>
        /// Same rule as HasCachedDatabaseFile, applied to the security library path; the waveform
        /// flag below works the same way.
        /// </summary>
        public bool HasCachedSecurityLibraryFile
        {
            get { return !string.IsNullOrEmpty(CachedSecurityLibraryFile) && System.IO.File.Exists(CachedSecurityLibraryFile); }
        }

        public string CachedUserPressureWaveformsFile
        {
            get { return mCachedUserPressureWaveformsFile;  }
            private set
            {
                mCachedUserPressureWaveformsFile = value;
                UpdateProperty("CachedUserPressureWaveformsFile");
                UpdateProperty("HasCachedUserPressureWaveformsFile");
            }
        }

        public bool HasCachedUserPressureWaveformsFile
        {
            get { return !string.IsNullOrEmpty(CachedUserPressureWaveformsFile) && System.IO.File.Exists(CachedUserPressureWaveformsFile); }
        }

        /// <summary>
        /// The runtime type is ObservableCollection, so bindings see the Clear and Add calls made
        /// by Refresh. Callers holding this IEnumerable cannot add or remove items without a cast.
        /// </summary>
        public IEnumerable<MonitorUserView> MonitorUserViews
        {
            get { return mMonitorUserViews; }
        }

        /// <summary>
        /// Counts built-in and file views together, so it stays true whenever any resource view
        /// loaded, even with an empty folder.
        /// </summary>
        public bool HasMonitorUserViews
        {
            get { return mMonitorUserViews.Count > 0; }
        }

        public IEnumerable<OverviewUserView> OverviewUserViews
        {
            get { return mOverviewUserViews; }
        }

        public bool HasOverviewUserViews
        {
            get { return mOverviewUserViews.Count > 0; }
        }
        #endregion

        #region Function
        public AppCacheManager()
        {
            mMonitorUserViews = new ObservableCollection<MonitorUserView>();
            mOverviewUserViews = new ObservableCollection<OverviewUserView>();
            mInternalMonitorUserViews = new List<MonitorUserView>();
            mInternalOverviewUserViews = new List<OverviewUserView>();
            // Assigning the root creates every cache folder. Refresh needs them because
            // Directory.EnumerateFiles throws DirectoryNotFoundException for a missing folder.
            AppCacheDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "LECMAuxRTCDC");
            // Must run before Refresh, which copies the internal lists into the public
            // collections.
            TryLoadDefaultUserViewsFromResources();
            Refresh();
        }

        /// <summary>
        /// Adds three overview views and four monitor views from embedded resources. All loads
        /// share one try, so an exception from any of them ends the sequence. For example, if the
        /// second overview fails, the third overview and all four monitor views are skipped, while
        /// the views already added stay. The error is only traced, and construction continues.
        /// </summary>
        private void TryLoadDefaultUserViewsFromResources()
        {
            try
            {
                mInternalOverviewUserViews.Add(OverviewUserView.LoadFromStream(LECMAuxPlatform.Core.Resources.LECMAuxResourceManager.GetResourceStream(LECMAuxPlatform.Core.Resources.ResourceItems.OverviewUserView_HighEngineLoad_xml)));
                mInternalOverviewUserViews.Add(OverviewUserView.LoadFromStream(LECMAuxPlatform.Core.Resources.LECMAuxResourceManager.GetResourceStream(LECMAuxPlatform.Core.Resources.ResourceItems.OverviewUserView_MidEngineLoad_xml)));
                mInternalOverviewUserViews.Add(OverviewUserView.LoadFromStream(LECMAuxPlatform.Core.Resources.LECMAuxResourceManager.GetResourceStream(LECMAuxPlatform.Core.Resources.ResourceItems.OverviewUserView_LowEngineLoad_xml)));
                mInternalMonitorUserViews.Add(MonitorUserView.LoadFromStream(LECMAuxPlatform.Core.Resources.LECMAuxResourceManager.GetResourceStream(LECMAuxPlatform.Core.Resources.ResourceItems.MonitorUserView_MinCylPress_xml)));
                mInternalMonitorUserViews.Add(MonitorUserView.LoadFromStream(LECMAuxPlatform.Core.Resources.LECMAuxResourceManager.GetResourceStream(LECMAuxPlatform.Core.Resources.ResourceItems.MonitorUserView_Thresholds_xml)));
                mInternalMonitorUserViews.Add(MonitorUserView.LoadFromStream(LECMAuxPlatform.Core.Resources.LECMAuxResourceManager.GetResourceStream(LECMAuxPlatform.Core.Resources.ResourceItems.MonitorUserView_KnockStatusStatisticTables_xml)));
                mInternalMonitorUserViews.Add(MonitorUserView.LoadFromStream(LECMAuxPlatform.Core.Resources.LECMAuxResourceManager.GetResourceStream(LECMAuxPlatform.Core.Resources.ResourceItems.MonitorUserView_HealthStatus_xml)));
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError(ex.Message);
            }
        }

        /// <summary>
        /// Recomputes the three cached file paths and rebuilds both view collections from the
        /// built-in lists plus the XML files currently on disk.
        /// </summary>
        private void Refresh()
        {
            // Only the top folder is searched, and ElementAt(0) takes whichever match the file
            // system enumerates first. The Update methods keep a single file in the database and
            // security library folders by clearing them before copying.
            IEnumerable<string> cacheFiles = Directory.EnumerateFiles(DatabaseAppCacheDirectory, "*.a2ls", SearchOption.TopDirectoryOnly);
            if (cacheFiles != null && cacheFiles.Count() > 0)
            {
                CachedDatabaseFile = cacheFiles.ElementAt(0);
            }
            else
            {
                CachedDatabaseFile = null;
            }
            cacheFiles = Directory.EnumerateFiles(SecurityLibraryAppCacheDirectory, "*.dll", SearchOption.TopDirectoryOnly);
            if (cacheFiles != null && cacheFiles.Count() > 0)
            {
                CachedSecurityLibraryFile = cacheFiles.ElementAt(0);
            }
            else
            {
                CachedSecurityLibraryFile = null;
            }
            cacheFiles = Directory.EnumerateFiles(PressureWaveformsCacheDirectory, "*.xml", SearchOption.TopDirectoryOnly);
            if (cacheFiles != null && cacheFiles.Count() > 0)
            {
                CachedUserPressureWaveformsFile = cacheFiles.ElementAt(0);
            }
            else
            {
                CachedUserPressureWaveformsFile = null;
            }
            // Built-in views are added first, so they come before saved views in the list.
            mMonitorUserViews.Clear();
            if (mInternalMonitorUserViews.Count > 0)
            {
                foreach (MonitorUserView monitorUserView in mInternalMonitorUserViews)
                {
                    mMonitorUserViews.Add(monitorUserView);
                }
            }
            // A saved file whose Name matches a built-in view produces two entries; nothing here
            // removes duplicates.
            cacheFiles = Directory.EnumerateFiles(MonitorUserViewsCacheDirectory, "*.xml", SearchOption.TopDirectoryOnly);
            if (cacheFiles != null && cacheFiles.Count() > 0)
            {
                // One try covers the whole loop, so a file that fails to load quietly ends it.
                // Files enumerated after it are not added, and those before it stay.
                try
                {
                    foreach (string view in cacheFiles)
                    {
                        mMonitorUserViews.Add(MonitorUserView.LoadFromFile(view));
                    }
                }
                catch { }
            }
            UpdateProperty("MonitorUserViews");
            UpdateProperty("HasMonitorUserViews");
            // Same rebuild as for monitor views: built-in overview views first, then the saved
            // files under the same single try.
            mOverviewUserViews.Clear();
            if (mInternalOverviewUserViews.Count > 0)
            {
                foreach (OverviewUserView overviewUserView in mInternalOverviewUserViews)
                {
                    mOverviewUserViews.Add(overviewUserView);
                }
            }
            cacheFiles = Directory.EnumerateFiles(OverviewUserViewsCacheDirectory, "*.xml", SearchOption.TopDirectoryOnly);
            if (cacheFiles != null && cacheFiles.Count() > 0)
            {
                try
                {
                    foreach (string view in cacheFiles)
                    {
                        mOverviewUserViews.Add(OverviewUserView.LoadFromFile(view));
                    }
                }
                catch { }
            }
            UpdateProperty("OverviewUserViews");
            UpdateProperty("HasOverviewUserViews");
        }

        /// <summary>
        /// Deletes every file in the folder and, recursively, in its subfolders, but leaves the
        /// folders themselves. The layout created by the AppCacheDirectory setter therefore stays
        /// valid for Refresh. The stored cached paths are not reset here, but the Has getters
        /// re-check File.Exists, so they report false once the files are gone.
        /// </summary>
        private void ClearCache(string directory)
        {
            IEnumerable<string> allfiles = Directory.EnumerateFiles(directory, "*.*", SearchOption.TopDirectoryOnly);
            if (allfiles != null && allfiles.Count() > 0)
            {
                foreach (string filename in allfiles)
                {
                    File.Delete(filename);
                }
            }
            IEnumerable<string> alldirs = Directory.EnumerateDirectories(directory);
            if (alldirs != null && alldirs.Count() > 0)
            {
                foreach (string subdirectory in alldirs)
                {
                    ClearCache(subdirectory);
                }
            }
            // These notices are raised once per visited folder, including on every recursive call.
            UpdateProperty("HasMonitorUserViews");
            UpdateProperty("HasOverviewUserViews");
            UpdateProperty("HasCachedDatabaseFile");
            UpdateProperty("HasCachedSecurityLibraryFile");
            UpdateProperty("MonitorUserViews");
            UpdateProperty("OverviewUserViews");
            UpdateProperty("CachedSecurityLibraryFile");
            UpdateProperty("CachedDatabaseFile");
            UpdateProperty("CachedUserPressureWaveformsFile");
        }

        /// <summary>
        /// Returns early when the given path equals the cached one (ordinal, case-sensitive
        /// comparison) and that file exists, so re-selecting the cached file does not delete it
        /// before copying it onto itself. Otherwise the Database folder is emptied, the file is
        /// copied in under its own name, and Refresh picks it up as CachedDatabaseFile. If the copy
        /// throws, the folder has already been emptied and Refresh is not reached.
        /// </summary>
        public void UpdateDatabaseCache(string filename)
        {
            if (HasCachedDatabaseFile && filename.Equals(CachedDatabaseFile))
                return;
            // Clearing first leaves the new file as the only *.a2ls file, so the first-match rule
            // in Refresh selects it.
            ClearCache(DatabaseAppCacheDirectory);
            System.IO.File.Copy(filename, System.IO.Path.Combine(DatabaseAppCacheDirectory, System.IO.Path.GetFileName(filename)));
            Refresh();
        }

        /// <summary>
        /// Same steps as UpdateDatabaseCache, for a .dll in the SecurityLibrary folder.
        /// </summary>
        public void UpdateSecurityLibraryCache(string filename)
        {
            if (HasCachedSecurityLibraryFile && filename.Equals(CachedSecurityLibraryFile))
                return;
            ClearCache(SecurityLibraryAppCacheDirectory);
            System.IO.File.Copy(filename, System.IO.Path.Combine(SecurityLibraryAppCacheDirectory, System.IO.Path.GetFileName(filename)));
            Refresh();
        }

        /// <summary>
        /// Overwrites the existing cached waveform file when there is one; otherwise writes
        /// UserPressureWaveforms.xml into the Waveforms folder. Refresh is not called, so after a
        /// first save CachedUserPressureWaveformsFile stays null until Refresh next runs. A later
        /// call in that state takes the else branch and writes the same file name again.
        /// </summary>
        public void UpdateUserPressureWaveformsCache(IEnumerable<PressureWaveform> waveforms)
        {
            if (HasCachedUserPressureWaveformsFile)
            {
                PressureWaveform.SaveToXml(CachedUserPressureWaveformsFile, waveforms);
            }
            else
            {
                PressureWaveform.SaveToXml(Path.Combine(PressureWaveformsCacheDirectory, "UserPressureWaveforms.xml"), waveforms);
            }
        }

        /// <summary>
        /// Saves the view as &lt;Name&gt;.xml in the monitor views folder, overwriting any file
        /// with that name. Refresh runs only when no listed view has that Name. If one does,
        /// including a built-in view, the file is written but the collection keeps the object
        /// already listed.
        /// </summary>
        public void AddMonitorUserView(MonitorUserView userView, MonitorViewModel viewModel)
        {
            userView.SaveToFile(Path.Combine(MonitorUserViewsCacheDirectory, userView.Name + ".xml"), viewModel);
            if (mMonitorUserViews.FirstOrDefault(x => x.Name == userView.Name) == null)
                Refresh();
        }

        /// <summary>
        /// Deletes only the saved file &lt;name&gt;.xml. Built-in views have no file there, so they
        /// stay. An empty or null name, or a missing file, changes nothing and skips Refresh.
        /// </summary>
        public void RemoveMonitorUserView(string name)
        {
            if (!string.IsNullOrEmpty(name) && File.Exists(Path.Combine(MonitorUserViewsCacheDirectory, name + ".xml")))
            {
                File.Delete(Path.Combine(MonitorUserViewsCacheDirectory, name + ".xml"));
                Refresh();
            }
        }

        /// <summary>
        /// Same rules as AddMonitorUserView, applied to the OverviewUserViews folder.
        /// </summary>
        public void AddOverviewUserView(OverviewUserView userView, OverviewViewModel viewModel)
        {
            userView.SaveToFile(Path.Combine(OverviewUserViewsCacheDirectory, userView.Name + ".xml"), viewModel);
            if (mOverviewUserViews.FirstOrDefault(x => x.Name == userView.Name) == null)
                Refresh();
        }

        /// <summary>
        /// Same rules as RemoveMonitorUserView, applied to the OverviewUserViews folder.
        /// </summary>
        public void RemoveOverviewUserView(string name)
        {
            if (!string.IsNullOrEmpty(name) && File.Exists(Path.Combine(OverviewUserViewsCacheDirectory, name + ".xml")))
            {
                File.Delete(Path.Combine(OverviewUserViewsCacheDirectory, name + ".xml"));
                Refresh();
            }
        }

        /// <summary>
        /// Empties every cache subfolder, including the view folders. Refresh is not called, so
        /// both collections keep their current views until the next Refresh.
        /// </summary>
        public void ClearCache()
        {
            ClearCache(AppCacheDirectory);
        }
        #endregion

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The handler is copied to a local first, so an unsubscribe between the null check and the
        /// call cannot leave a null delegate to invoke.
        /// </summary>
        private void UpdateProperty(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
