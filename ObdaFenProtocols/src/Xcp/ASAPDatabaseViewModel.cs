/*
 * Wraps an ASAPDatabase for data binding: the constructor builds one ASAPDeviceViewModel per
 * database device and selects the first. Database details are read straight through, while the
 * auto-load flag and selected device are held here and raise PropertyChanged when set. GetSettings
 * and RestoreSettings move that state to and from UserSettings, and the restore step matches the
 * device by its saved name against the list built at construction.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using ObdaFen.Common.Settings;


namespace ObdaFen.Protocols.Xcp
{
  public class ASAPDatabaseViewModel : INotifyPropertyChanged
  {
    private ASAPDatabase mDatabase;

    private ASAPDeviceViewModel mSelectedDeviceViewModel;

    private bool mAutoLoad;

    private List<ASAPDeviceViewModel> mDeviceViewModels;

    public ASAPDatabase Database
    {
      get { return mDatabase; }
    }

    public string FileName
    {
      get { return Path.GetFileName(mDatabase.SourceFilePath); }
    }

    public string FilePath
    {
      get { return mDatabase.SourceFilePath; }
    }

    public string ProjectName
    {
      get { return mDatabase.ProjectName; }
    }

    public string ProjectDescription
    {
      get { return mDatabase.ProjectDescription; }
    }

    public int NumberDevices
    {
      get { return mDatabase.ASAPDeviceCount; }
    }

    public IEnumerable<ASAPDeviceViewModel> Devices
    {
      get { return mDeviceViewModels; }
    }

    public bool AutoLoad
    {
      get { return mAutoLoad; }
      set
      {
        mAutoLoad = value;
        UpdateProperty("AutoLoad");
      }
    }

    public int IndexOfSelectedDevice
    {
      // Yields -1 both when nothing is selected and when the selected object is not one of the
      // view models in the list.
      get { return mSelectedDeviceViewModel != null ? mDeviceViewModels.IndexOf(mSelectedDeviceViewModel) : -1; }
    }

    public ASAPDeviceViewModel SelectedDevice
    {
      get { return mSelectedDeviceViewModel; }
      set
      {
        mSelectedDeviceViewModel = value;
        UpdateProperty("SelectedDevice");
      }
    }

    public ASAPDatabaseViewModel(ASAPDatabase database)
    {
      mDatabase = database;
      mDeviceViewModels = new List<ASAPDeviceViewModel>();

      // Device order, and so each index, follows the enumeration order of ASAPDevices.Values.
      for( var index = 0; index < mDatabase.ASAPDevices.Values.Count(); index++)
      {
        var device = mDatabase.ASAPDevices.Values.ElementAt(index);
        mDeviceViewModels.Add(new ASAPDeviceViewModel(device));
      }
      // Stays null for a database with no devices, which makes IndexOfSelectedDevice -1 and leaves
      // SelectedDevice out of the saved settings.
      mSelectedDeviceViewModel = mDeviceViewModels.FirstOrDefault();
    }

    public UserSettings GetSettings()
    {
      var settings = new UserSettings();
      settings.Write("AutoLoad", AutoLoad);
      settings.Write("FileName", FileName);
      settings.Write("FilePath", FilePath);
      if (SelectedDevice != null)
      {
        // RestoreSettings expects this nested block to hold a Name entry.
        settings.Write("SelectedDevice", SelectedDevice.GetSettings());
      }
      return settings;
    }

    public void RestoreSettings(UserSettings settings)
    {
      if(settings.Exists("AutoLoad"))
      {
        AutoLoad = settings.ReadBoolean("AutoLoad");
      }
      if( settings.Exists("SelectedDevice"))
      {
        var selectedSettings = settings.ReadUserSettings("SelectedDevice");
        var deviceName = selectedSettings.ReadString("Name");
        // Matching is exact and case-sensitive, so the first device with that name wins, and no
        // match keeps the current selection.
        foreach( var device in Devices)
        {
          if( device.Name.Equals(deviceName))
          {
            SelectedDevice = device;
            break;
          }
        }
      }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// PropertyChanged is null while nothing is subscribed, so notifications are skipped then.
    /// </summary>
    private void UpdateProperty(string propertyName)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
    }
  }
}
