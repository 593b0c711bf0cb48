/*
 * Persists application-wide user settings through the PropertiesFile base, stored as named values
 * in a file under ToolKitApplication.UserDataPath. These include window positions, remembered
 * directories and files, MRU lists, splitter distances, user options and per-network properties.
 * Singleton exposes one lazily created instance. Getters call GetProperty with a fallback value,
 * and directory getters replace a missing or no longer existing path with the desktop. Every write
 * goes through the overridden SetProperty, which stores the value and then raises PropertyChanged
 * with the storage key. AppPropLegacySerializationBinder maps type names found in older serialized
 * data to the types that now hold that data.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.IO;

using Obtanix.DataAccess;
using Obtanix.ToolKit.Tool;
using Obtanix.Localize;

namespace Obtanix.ToolKit
{
    public class ApplicationProperties : PropertiesFile, INetworkPropertiesStore, System.ComponentModel.INotifyPropertyChanged
    {
        #region params

        // name for window position property
        public static string PropertiesWindowPosition = "PropertiesWindowPosition";
        public static string SettingsWindowPosition = "SettingsWindowPosition";
        public static string ToolboxWindowPosition = "ToolboxWindowPosition";
        public static string ParameterExplorerWindowPosition = "ParameterExplorerWindowPosition";
        public static string MainWindowPosition = "MainWindowPosition";
        public static string CommunicationsWindowPosition = "CommunicationsWindowPosition";
        public static string ToolPropertiesWindowPosition = "ToolPropertiesWindowPosition";

        /// <summary>
        /// These strings are storage keys; renaming one leaves values saved under the old text
        /// unreachable.
        /// </summary>
        public static string GenericSettingsWindowPosition = "GenericSettingsWindowPosition";
        public static string DesignedSettingsWindowPosition = "DesignedSettingsWindowPosition";

        public static string PartialSettingsWindowPosition = "PartialSettingsWindowPosition";

        // names for persisted file paths
        public static string UserSidFilePaths = "SID file directories";
        /// <summary>
        /// Keys used by the directory properties below; each holds a single path string, except
        /// UserSidFilePaths, which may hold either a string or a List&lt;string&gt;.
        /// </summary>
        public static string ToolDocumentFilePath = "Tool files";
        public static string SettingsFilePath = "Settings files";
        public static string ApplicationFilePath = "Device Application files";
        public static string ObjectFilePath = "Application Object files";
        public static string SidSpecFilePath = "Sid Specification files";
        public static string ImageFilePath = "Image files";
        public static string DataLogFilePath = "DataLog files";
        /// <summary>
        /// Computed once during type initialization; it is the fallback for every directory getter,
        /// and because the field is public and writable, assigning it changes that fallback
        /// everywhere.
        /// </summary>
        public static string DefaultFilePath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

        #endregion

        /// <summary>
        /// Joined to ToolKitApplication.UserDataPath by GetFilePath to locate the persisted file.
        /// </summary>
        public const string FileName = "Application.properties";
        private const string PropertiesType = "Application";

        /// <summary>
        /// Every caller shares this one instance, so settings written anywhere in the application
        /// are seen everywhere.
        /// </summary>
        public static ApplicationProperties Singleton
        {
            get
            {
                return Nested.Singleton;
            }
        }

        /// <summary>
        /// Keeping the instance in a nested class defers construction until Singleton is first
        /// read, so touching the public static key strings does not create it; CLR type
        /// initialization runs the initializer once without an explicit lock.
        /// </summary>
        private class Nested
        {
            // explicit static constructor to tell C# compiler
            // not to mark type as beforefieldinit
            static Nested()
            { }

            internal static readonly ApplicationProperties Singleton =
                new ApplicationProperties();
        }

        protected override string GetFilePath()
        {
            // Joined with a literal "//", so a UserDataPath of "D:\Data" gives
            // "D:\Data//Application.properties".
            return ToolKitApplication.UserDataPath + "//" + FileName;
        }

        protected override string GetPropertiesType()
        {
            return PropertiesType;
        }

        // Certain properties are a path to a single directory to look for settings
        private string GetFilePath(string pathPropertyName)
        {
            // The direct cast throws InvalidCastException when the stored value is not a string,
            // such as the List<string> that may sit under UserSidFilePaths.
            string filePath = (string)GetProperty(pathPropertyName);

            // Both an absent key and a directory deleted after it was saved give the desktop path;
            // the stale value stays stored.
            if (filePath == null || !Directory.Exists(filePath))
            {
                return DefaultFilePath;
            }
            else
            {
                return filePath;
            }
        }

        private List<string> GetFilePaths(string pathPropertyName)
        {
            // The cast throws when a plain string is stored, which is why SidFileDirectories sends
            // legacy string values to the single-path overload instead.
            List<string> filePaths = (List<string>)GetProperty(pathPropertyName);
            if (filePaths == null)
            {
                // The new empty list is not stored; it only lets the filtering below run.
                filePaths = new List<string>();
            }

            //remove invalid paths from the list.
            int i = 0;
            // The index advances only when an item is kept, because removing shifts the later
            // items down; ["A", "B" (missing), "C"] keeps A at i=0, removes B at i=1, then keeps C
            // at i=1.
            while (i < filePaths.Count)
            {
                if (!Directory.Exists(filePaths[i]))
                {
                    filePaths.Remove(filePaths[i]);
                }
                else
                {
                    i++;
                }
            }

            // Callers always receive at least one entry: an empty or entirely invalid list becomes
            // a single DefaultFilePath.
            if (filePaths.Count < 1) //no paths in filePaths
            {
                filePaths.Add(DefaultFilePath);
            }

            return filePaths;
        }

        #region Public properties, generic settings

        // Special Get/Set.
        public string DefaultComPort
        {
            get
            {
                // The 'as' cast yields null rather than throwing if a non-string value is stored.
                return GetProperty("DefaultComPort", string.Empty) as string;
            }
            set
            {
                SetProperty("DefaultComPort", value);
            }
        }

        public bool UseDefaultPort
        {
            get
            {
                // A value saved as text is converted to bool once and written back, which also
                // raises PropertyChanged from inside this getter; text other than "true" or
                // "false" (case-insensitive, surrounding spaces allowed) makes bool.Parse throw
                // FormatException.
                string useDefaultPort = GetProperty("UseDefaultPort") as string;
                if (useDefaultPort != null)
                {
                    SetProperty("UseDefaultPort", bool.Parse(useDefaultPort));
                }

                return (bool) GetProperty("UseDefaultPort", false);
            }
            set
            {
                SetProperty("UseDefaultPort", value);
            }
        }

        public NumberFormat DecimalPrecision
        {
            // The fallback is Auto with 0, and any stored value that is not a NumberFormat gives
            // null.
            get 
            {
                //this is the application wide decimal setting. it should be locked in settings
                return GetProperty("DecimalPrecision", new NumberFormat(NumberFormat.NumberFormats.Auto, 0)) as NumberFormat;
            } 
            set 
            {
                SetProperty("DecimalPrecision", value);
            }
        }

        public Size WorkingAreaSize
        {
            get
            {
                // Unboxing cast: a stored value of another type throws, and the fallback is the
                // zero-sized Size.Empty.
                return (Size)GetProperty("WorkingAreaSize", Size.Empty);
            }
            set
            {
                SetProperty("WorkingAreaSize", value);
            }
        }

        public string LastUsedAppFile
        {
            get
            {
                return GetProperty("LastUsedAppFile", string.Empty) as string;
            }
            set
            {
                SetProperty("LastUsedAppFile", value);
            }
        }

        public string LastUsedXcpSecurityDll
        {
            get
            {
                return GetProperty("LastUsedXcpSecurityDll", string.Empty) as string;
            }
            set
            {
                SetProperty("LastUsedXcpSecurityDll", value);
            }
        }

        public System.Collections.Specialized.StringCollection ToolMRUList
        {
            get
            {
                // A missing list is created and stored at once, so later reads return the same
                // instance and items added to it are kept; storing also raises PropertyChanged
                // with the key "ToolMruList".
                StringCollection mruList = GetProperty("ToolMruList") as StringCollection;

                if (mruList == null)
                {
                    mruList = new StringCollection();
                    ToolMRUList = mruList;
                }

                return mruList;
            }
            set
            {
                SetProperty("ToolMruList", value);
            }
        }

        public System.Collections.Specialized.StringCollection SettingsMRUList
        {
            get
            {
                // Same create-and-store behavior as ToolMRUList, under the key "SettingsMruList".
                StringCollection mruList = GetProperty("SettingsMruList") as StringCollection;

                if (mruList == null)
                {
                    mruList = new StringCollection();
                    SettingsMRUList = mruList;
                }

                return mruList;
            }
            set
            {
                SetProperty("SettingsMruList", value);
            }
        }


        public int? ToolMruCount
        {
            get
            {
               // Falls back to 4 entries; a stored value that is not an int gives null.
               return GetProperty("ToolMruCount", 4) as int?;
            }
            set
            {
                SetProperty("ToolMruCount", value);
            }
        }

        public int? SettingsMruCount
        {
            get
            {
                // Falls back to 10 entries.
                return GetProperty("SettingsMruCount", 10) as int?;
            }
            set
            {
                SetProperty("SettingsMruCount", value);
            }
        }


        // if the last action was release/download settings, this stores the 
        // behavior the user chose during the OPERATE or RELEASE steps.
        public SettingsPreservationOption PreserveDeviceSettings
        {
            get
            {
                // The storage key differs from the property name, and PropertyChanged reports the
                // key.
                return (SettingsPreservationOption)GetProperty("LastUsedSettingsPreservationOption", SettingsPreservationOption.Preserve);
            }
            set
            {
                SetProperty("LastUsedSettingsPreservationOption", value);
            }
        }

        #endregion

        #region File Paths

        // Property-change notification when this property is changed.
        public event Action<List<string>> SidFileDirectoriesChanged;
        // these are paths to multiple directories where source settings and parameter spec files are
        // saved.  This overwrites the User SID file directories property from before.. that property
        // is no longer supported since we are moving to multiple importable sid specificaiton files.
        public List<string> SidFileDirectories
        {
            get
            {
                //Older releases stored a single directory under this property; it is returned as a one-item list.
                if (GetProperty(UserSidFilePaths) is string)
                {
                    // A legacy single path that no longer exists is returned as a one-item list
                    // holding the desktop path.
                    return new List<string>{ GetFilePath(UserSidFilePaths) };
                }
                return GetFilePaths(UserSidFilePaths);
            }
            set
            {
                // The new value is compared with the getter's filtered view, which has already
                // dropped vanished directories and may be only the desktop; value must not be
                // null, because AreArraysEqual reads its Count.
                bool valueChanged = AreArraysEqual(value, SidFileDirectories) == false;
                // Stores a List<string>, so from now on the getter takes the list path instead of
                // the legacy string path.
                SetProperty(UserSidFilePaths, value);

                // This fires after SetProperty has already raised PropertyChanged for the same
                // key.
                if (valueChanged && SidFileDirectoriesChanged != null)
                {
                    // invoke the delegate
                    SidFileDirectoriesChanged(value);
                }
            }
        }

        /// <summary>
        /// The comparison depends on order and uses ordinal, case-sensitive string.Equals, so
        /// ["A","B"] and ["B","A"] are unequal, and so are "C:\x" and "c:\x".
        /// </summary>
        private bool AreArraysEqual(List<string> array1, List<string> array2)
        {
            if(array1.Count != array2.Count)
            {
                return false;
            }

            for(int i = 0; i < array1.Count; i++)
            {
                if(!array1[i].Equals(array2[i]))
                {
                    return false;
                }
            }

            //loop got through all items, and count is the same, so arrays are the same.
            return true;
        }

        /// <summary>
        /// As with the other single-directory properties, the getter returns the stored path only
        /// while it exists; the setter stores any string unchecked.
        /// </summary>
        public string ToolDocumentFileDirectory
        {
            get 
            {
                return GetFilePath(ToolDocumentFilePath);
            }
            set
            {
                SetProperty(ToolDocumentFilePath, value);
            }
        }

        public string ApplicationFileDirectory
        {
            get 
            {
                return GetFilePath(ApplicationFilePath);
            }
            set
            {
                SetProperty(ApplicationFilePath, value);
            }
        }

        public string SettingsFileDirectory
        {
            get 
            {
                return GetFilePath(SettingsFilePath);
            }
            set
            {
                SetProperty(SettingsFilePath, value);
            }
        }

        // the default log file location
        public string DataLogFileDirectory
        {
            get
            {
                return GetFilePath(DataLogFilePath);
            }
            set
            {
                SetProperty(DataLogFilePath, value);
            }
        }

        // the default SID file location
        // this is used for importing
        public string SidSpecFileDirectory
        {
            get
            {
                return GetFilePath(SidSpecFilePath);
            }
            set
            {
                SetProperty(SidSpecFilePath, value);
            }
        }



        // the default object file location

        public string ObjectFileDirectory
        {
            get
            {
                return GetFilePath(ObjectFilePath);
            }
            set
            {
                SetProperty(ObjectFilePath, value);
            }
        }

        /// <summary>
        /// Stored as given, with no check that the file exists, unlike the directory properties.
        /// </summary>
        public string LastUsedObjectFile
        {
            get
            {
                return GetProperty("LastUsedObjectFile", string.Empty) as string;
            }
            set
            {
                SetProperty("LastUsedObjectFile", value);
            }
        }

        public string LastUsedSidProjFile
        {
            get
            {
                return GetProperty("LastUsedSidProjFile", string.Empty) as string;
            }
            set
            {
                SetProperty("LastUsedSidProjFile", value);
            }
        }

        public SidSourceOption LastUsedSidBuilderSource
        {
            get
            {
                // Unboxing cast with None as the fallback; a stored value that is not this enum
                // throws.
                return (SidSourceOption)GetProperty("LastUsedSidSourceOption", SidSourceOption.None);
            }
            set
            {
                SetProperty("LastUsedSidSourceOption", value);
            }
        }

        // the default image file location
        // this is used for importing
        public string ImageFileDirectory
        {
            get
            {
                return GetFilePath( ImageFilePath);
            }
            set
            {
                SetProperty(ImageFilePath, value);
            }
        }
        #endregion

        #region window layout

        public int? CommWindowSplitterDistance
        {
            get
            {
                // The null fallback lets callers tell "never saved" apart from a saved distance,
                // and the same applies to the other splitter and width values here.
                return GetProperty("CommWindowSplitterDistance", null) as int?;
            }
            set
            {
                SetProperty("CommWindowSplitterDistance", value);
            }
        }

        public int? NetworkSelectionPanelSplitterDistanceVertical
        {
            get
            {
                return GetProperty("NetworkSelectionPanelSplitterDistanceVertical", null) as int?;
            }
            set
            {
                SetProperty("NetworkSelectionPanelSplitterDistanceVertical", value);
            }
        }

        public int? NetworkSelectionPanelSplitterDistanceHorizontal
        {
            get
            {
                return GetProperty("NetworkSelectionPanelSplitterDistanceHorizontal", null) as int?;
            }
            set
            {
                SetProperty("NetworkSelectionPanelSplitterDistanceHorizontal", value);
            }
        }

        public string[] NetworkSelectionPanelsSize
        {
            get
            {
                // The 'as' cast gives null both when nothing is stored and when another type is
                // stored.
                return GetProperty("NetworkSelectionPanelsSize", null) as string[];
            }
            set
            {
                SetProperty("NetworkSelectionPanelsSize", value);
            }
        }

        public int? ToolPropertiesWindowSplitter1Distance
        {
            get
            {
                return GetProperty("ToolPropertiesWindowSplitter1Distance", null) as int?;
            }
            set
            {
                SetProperty("ToolPropertiesWindowSplitter1Distance", value);
            }
        }

        public int? ToolPropertiesWindowSplitter2Distance
        {
            get
            {
                return GetProperty("ToolPropertiesWindowSplitter2Distance", null) as int?;
            }
            set
            {
                SetProperty("ToolPropertiesWindowSplitter2Distance", value);
            }
        }

        #endregion

        #region user options

        // settings files that can be opened in multiple tools
        // usually these are from ServiceTools
        public bool AlwaysPromptForViews
        {
            get
            {
                // Unboxing cast: a stored value that is not a bool throws InvalidCastException.
                return (bool)GetProperty("AlwaysPromptForViews", false);
            }
            set
            {
                SetProperty("AlwaysPromptForViews", value);
            }
        }

        // flag to control default UI names for properties (only applied when a parameter is added to the tree).
        public bool UseFullParameterNameAsDefaultIdentifier
        {
            get
            {
                // Saved files hold this value under exactly this key spelling, so the key text
                // must stay as it is to read existing settings.
                return (bool)GetProperty("UseFullParaemterNameAsDefaultIdentifier", true);
            }
            set
            {
                SetProperty("UseFullParaemterNameAsDefaultIdentifier", value);
            }
        }

        public System.Globalization.CultureInfo CurrentCulture
        {
            get
            {
                // The en-US fallback comes from GetCultureInfo, which returns a cached read-only
                // culture.
                return (System.Globalization.CultureInfo)GetProperty("CurrentCulture", System.Globalization.CultureInfo.GetCultureInfo("en-US"));
            }
            set
            {
                SetProperty("CurrentCulture", value);
            }
        }

        public bool UserPromptedToSetCurrentCulture
        {
            get
            {
                return (bool)GetProperty("UserPromptedToSetCurrentCulture", false);
            }
            set
            {
                SetProperty("UserPromptedToSetCurrentCulture", value);
            }
        }

        // last position of the history panel when the application shuts down..used to restore
        // the window state of the docking windows.
        public int? NavigationHistoryPanelWidth
        {
            get
            {
                return GetProperty("NavigationHistoryPanelWidth", null) as int?;
            }
            set
            {
                SetProperty("NavigationHistoryPanelWidth", value);
            }
        }

        // used by the default icon picker for recently used colors
        public string[] RecentColors
        {
            get
            {
                // When nothing is stored, each read returns a new empty array that is not saved;
                // changes must be assigned through the setter to persist.
                return (string[])GetProperty("RecentColors", new string[0]);
            }

            set
            {
                SetProperty("RecentColors", value);
            }
        }

        public string ColorTheme
        {
            get
            {
                // Direct cast, so a stored non-string throws; the fallback is an empty string.
                return (string)GetProperty("ColorTheme", string.Empty);
            }
            set
            {
                SetProperty("ColorTheme", value);
            }
        }

        #endregion

        public LocalizedString DefaultParameterIdentifier(ToolParameterName toolParameterName)
        {
            // The option decides whether the identifier is the whole ToolParameterName text or
            // only the last sub-name of its ParameterName.
            return new LocalizedString(UseFullParameterNameAsDefaultIdentifier ? toolParameterName.ToString() : toolParameterName.ParameterName.LastSubName);
        }

        #region INetworkPropertiesStore Members

        public INetworkProperties GetNetworkProperties(string networkName, INetworkProperties defaultProperties)
        {
            // The network name itself is the storage key, so it shares the key space with every
            // other setting here.
            object networkProperties = GetProperty(networkName);
            if (networkProperties != null && networkProperties is INetworkProperties)
            {
                return networkProperties as INetworkProperties;
            }
            else
            {
                // A missing value or a stored value of another type gives the caller's defaults,
                // which are not saved.
                return defaultProperties;
            }
        }

        public void SaveNetworkProperties(string networkName, INetworkProperties properties)
        {
            // Storing under the network name replaces any other setting saved under the same text.
            SetProperty(networkName, properties);
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Every setter, and the getters that create or convert values, pass through here; the
        /// event reports the storage key, which can differ from the CLR property name, for example
        /// "ToolMruList" for ToolMRUList.
        /// </summary>
        public override void SetProperty(string name, object value)
        {
            base.SetProperty(name, value);

            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
            }
        }
        #endregion

        #region ApplicationProperties Classes

        public enum SettingsPreservationOption
        {
            None,
            Preserve,
            Overwrite
        }

        public enum SidSourceOption
        {
            None,
            ObjectFile,
            Device
        }



        public System.Collections.Specialized.StringDictionary LastUsedTcpNames
        {
            get
            {
                // When nothing is stored, the returned dictionary is a new unsaved object, so
                // changes to it persist only if it is assigned back through the setter.
                return (StringDictionary)GetProperty("LastUsedTcpNames", new StringDictionary());
            }

            set
            {
                SetProperty("LastUsedTcpNames", value);
            }
        }

        public System.Collections.Specialized.StringCollection LastConnectedTcpNames
        {
            get
            {
                // Same as LastUsedTcpNames: the fallback collection is not stored until it is
                // assigned.
                return (StringCollection)GetProperty("LastConnectedTcpNames", new StringCollection());
            }

            set
            {
                SetProperty("LastConnectedTcpNames", value);
            }
        }


        #endregion
    }

    /// <summary>
    /// Resolves each serialized type name to the type used for deserialization, redirecting a fixed
    /// set of older names; Type.GetType returns null for a target it cannot resolve.
    /// </summary>
    internal class AppPropLegacySerializationBinder : System.Runtime.Serialization.SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            // Plain type names are matched exactly; the generic list cases below match a prefix,
            // so any version, culture and key text after the assembly name still matches.
            if (typeName.Equals("Obtanix.CanOpen.Network+NetworkProperties"))
            {
                return Type.GetType("Obtanix.Can.CanNetwork+NetworkProperties,Can");
            }
            else if (typeName.Equals("Obtanix.CanOpen.Network+BaudRateMode") ||
                     typeName.Equals("Obtanix.CanOpen.Network+SupportedBaudRates"))
            {
                // CanOpen changed to static class from enum
                return Type.GetType("Obtanix.Can.BaudRateMode,Can");
            }
            else if (typeName.Equals("Obtanix.Can.CanNetwork+CanOpenProtocolProperties"))
            {
                return Type.GetType("Obtanix.Can.CanOpenProtocolProperties,Can");
            }
            else if (typeName.Equals("Obtanix.Can.CanNetwork+XcpProtocolProperties"))
            {
                return Type.GetType("Obtanix.Can.XcpProtocolProperties,Can");
            }
            else if (typeName.Equals("Obtanix.Servlink.TelephoneNetwork+NetworkProperties"))
            {
                // This target keeps the assembly name from the serialized data instead of a fixed
                // one, as do the other mappings that append assemblyName.
                return Type.GetType("Obtanix.Servlink.Serial.TelephoneNetwork+NetworkProperties," + assemblyName);
            }
            else if (typeName.Equals("Obtanix.Servlink.ServlinkSerialNetwork+NetworkProperties"))
            {
                return Type.GetType("Obtanix.Servlink.Serial.ServlinkSerialNetwork+NetworkProperties," + assemblyName);
            }
            else if (typeName.Equals("Obtanix.Servlink.DataLink.Serial.BaudRateMode"))
            {
                //This BaudRateMode enum was used before the move into a common serial library. 
                return Type.GetType("Obtanix.Servlink.Serial.BaudRateMode," + assemblyName);
            }
            else if (typeName.Equals("Obtanix.Servlink.Serial.ServlinkSerialNetwork+BaudRateMode"))
            {
                //This BaudRateMode was used before we made Baud rate an extendable class
                return Type.GetType("Obtanix.Servlink.Serial.BaudRateMode," + assemblyName);
            }
            else if (typeName.StartsWith("System.Collections.Generic.List`1[[Obtanix.Servlink.TcpNetwork+NetworkProperties+DeviceIdentifier, Servlink"))
            {
                return Type.GetType("System.Collections.Generic.List`1[[Obtanix.Tcp.NetworkProperties+DeviceIdentifier, Tcp]]");
            }
            else if (typeName.StartsWith("System.Collections.Generic.List`1[[Obtanix.Servlink.Tcp.TcpNetwork+NetworkProperties+DeviceIdentifier, Servlink"))
            {
                return Type.GetType("System.Collections.Generic.List`1[[Obtanix.Tcp.NetworkProperties+DeviceIdentifier, Tcp]]");
            }
            else if (typeName.Equals("Obtanix.Servlink.TcpNetwork+NetworkProperties"))
            {
                return Type.GetType("Obtanix.Tcp.NetworkProperties,Tcp");
            }
            else if (typeName.Equals("Obtanix.Servlink.TcpNetwork+NetworkProperties+DeviceIdentifier"))
            {
                return Type.GetType("Obtanix.Tcp.NetworkProperties+DeviceIdentifier,Tcp");
            }
            else if (typeName.Equals("Obtanix.Servlink.Tcp.TcpNetwork+NetworkProperties"))
            {
                return Type.GetType("Obtanix.Tcp.NetworkProperties,Tcp");
            }
            else if (typeName.Equals("Obtanix.Servlink.Tcp.TcpNetwork+NetworkProperties+DeviceIdentifier"))
            {
                return Type.GetType("Obtanix.Tcp.NetworkProperties+DeviceIdentifier,Tcp");
            }
            else
            {
                // Any name without a mapping is looked up unchanged in the assembly that the
                // serialized data names.
                return Type.GetType(typeName + "," + assemblyName);
            }
        }
    }
}
