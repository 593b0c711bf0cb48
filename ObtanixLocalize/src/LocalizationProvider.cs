/*
 * Holds process-wide localization state in static fields: the current culture, an optional add-in
 * loaded from a DLL, and a folder of per-culture .resources files. Text lookup goes through
 * LocalizedText. It reads the ResourceSet that UpdateResourceSet opens for the current culture,
 * and otherwise returns the caller's default text. CreateLocalizations asks the add-in to
 * regenerate the resource files for every add-in locale except en-US, then reopens the set.
 * Setting CurrentCulture also reopens the set and raises CurrentCultureChanged. ResourcesFolder
 * and LocalizationAddInFolderPath must be assigned before the methods that read those folders are
 * called.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Diagnostics;
using System.Text;
using Obtanix.LocalizationAddIn;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Localize
{
    public static class LocalizationProvider
    {

        /// <summary>
        /// en-US is treated as the language of the default texts: it has no resource file, is
        /// always listed first by ResourceLocales, and is skipped by CreateLocalizations.
        /// </summary>
        private static readonly CultureInfo _defaultLocale = CultureInfo.GetCultureInfo("en-US");

        /// <summary>
        /// Starts at the default locale, so until another culture is set UpdateResourceSet opens
        /// nothing and every lookup returns its default text.
        /// </summary>
        private static CultureInfo _currentCulture = CultureInfo.GetCultureInfo("en-US");
        public static event Action<CultureInfo> CurrentCultureChanged;
        public static event Action<bool> LocalizationAddInChanged;

        private static ILocalizationAddInLibrary1 _localizationAddIn;

        private const string ResourceFileExtension = ".resources";
        private static DirectoryInfo _resourcesFolder;
        private static string _localizationAddInFolderPath;
        /// <summary>
        /// Open reader for the current culture's file, or null when the culture is en-US or its
        /// file is missing; LocalizedText falls back to default text while it is null.
        /// </summary>
        private static ResourceSet     _resourceSet;

        public static bool  AddInAssigned { get { return _localizationAddIn != null; } }

        public static bool ResourceLocalesAvailable { get { return _resourcesFolder != null && _resourcesFolder.Exists; } }
        /// <summary>
        /// Null rather than empty when no add-in is loaded.
        /// </summary>
        public static CultureInfo[] AddInLocales { get { return (_localizationAddIn == null) ? null : _localizationAddIn.Locales; } }
        public static CultureInfo[] ResourceLocales
        {
            get
            {
                // Each file name without its extension is read as a culture name, so a file named
                // fr-FR.resources adds fr-FR after the leading en-US entry.
                var resourceFiles = Directory.GetFiles(_resourcesFolder.FullName, '*' + ResourceFileExtension);
                var cultures = new List<CultureInfo> {_defaultLocale};
                foreach (string resourceFile in resourceFiles)
                {
                    CultureInfo culture = new CultureInfo(Path.GetFileNameWithoutExtension(resourceFile));
                    if (culture != null)
                        cultures.Add(culture);
                }
                return cultures.ToArray();
            }
        }

        /// <summary>
        /// Disposes the add-in and forgets the resource folder and set; the current culture and the
        /// add-in folder path are kept, so lookups return default text until a folder is assigned
        /// and the set is reopened.
        /// </summary>
        public static void Clear()
        {
            DisposeLocalizationAddIn();
            _resourcesFolder = null;
            _resourceSet = null;
        }

        public static CultureInfo CurrentCulture
        {
            get { return _currentCulture; }
            set
            {
                // Assigning the same culture again does nothing, so there is no reload and no
                // event; a null value is not caught here and is mapped to en-US below.
                if (_currentCulture != null && _currentCulture.Equals(value)) // No Change
                    return;
                    
                if (value == null)
                    _currentCulture = _defaultLocale;
                else
                    _currentCulture = value;

                // The resource set is reopened before listeners are told, so handlers that call
                // LocalizedText already see the new culture's strings.
                UpdateResourceSet();
                if (CurrentCultureChanged != null)
                    CurrentCultureChanged(_currentCulture);
            }
        }

        public static DirectoryInfo ResourcesFolder
        {
            get { return _resourcesFolder; }
            set { _resourcesFolder = value; }
        }

        public static string LocalizationAddInFolderPath
        {
            get { return _localizationAddInFolderPath; }
            set { _localizationAddInFolderPath = value; }
        }

        /// <summary>
        /// Closes any open set first, then opens the file for the current culture. For fr-FR and
        /// folder F this opens F/fr-FR.resources if that file exists; for en-US, or when the file
        /// is missing, the set stays null.
        /// </summary>
        public static void UpdateResourceSet() 
        {
            if (_resourceSet != null)
            {
                _resourceSet.Close();
                _resourceSet = null;
            }

            if (_currentCulture == null || _currentCulture.Equals(_defaultLocale))
            {
                return;
            }

            // ResourceFilePath returns null when no folder is set, and File.Exists(null) is false,
            // so that case also ends with no set.
            string resourceFilePath = ResourceFilePath(_currentCulture);
            if (!File.Exists(resourceFilePath))
            {
                return;
            }

            _resourceSet = new ResourceSet(resourceFilePath);
        }

        /// <summary>
        /// Returns the entry stored under index in the current culture's set. With no set, a null
        /// index or no matching entry, the caller's defaultText comes back unchanged. The entry is
        /// cast to string, matching what CreateLocalizations writes.
        /// </summary>
        public static string LocalizedText(string index, string defaultText)        
        {
            if (_resourceSet == null || index == null)
                return defaultText;

            object value = _resourceSet.GetObject(index);
            if (value != null)
                return (string)value;

            return defaultText;
        }

        /// <summary>
        /// Forwards to the loaded add-in, which turns a parameter name path and its default text
        /// into an index; an add-in must have been created first.
        /// </summary>
        public static string GetLocalizationIndex(string[] parameterName, string defaultText)
        {
            return _localizationAddIn.GetLocalizationIndex(parameterName, defaultText);
        }

        /// <summary>
        /// Regenerates the whole resource folder from the add-in. It writes one file per add-in
        /// locale other than en-US, each holding every non-null index that has a non-null add-in
        /// translation.
        /// </summary>
        public static void CreateLocalizations(IEnumerable<string> localizationIndices)
        {
            // The open set holds the current culture's file, so it is closed before the folder is
            // deleted and rebuilt.
            if (_resourceSet != null)
            {
                _resourceSet.Close();
                _resourceSet = null;
            }

            if (_resourcesFolder.Exists)
                _resourcesFolder.Delete(true);
            _resourcesFolder.Create();

            // An add-in must be loaded here, because its locales drive the loop.
            CultureInfo[] addInLocales = AddInLocales;

            foreach (var culture in addInLocales)
            {
                // en-US is skipped because lookups in that culture use the default texts directly.
                if (!culture.Equals(_defaultLocale))
                    using (IResourceWriter writer = new ResourceWriter(ResourceFilePath(culture)))
                        foreach (string locIndex in localizationIndices)
                        {
                            if (locIndex == null)
                                continue;

                            // Indices the add-in cannot translate for this culture are left out,
                            // so LocalizedText returns the default text for them.
                            string localizedString = _localizationAddIn.LocalizedText(locIndex, culture);
                            if (localizedString != null)
                                writer.AddResource(locIndex, localizedString);
                        }
            }

            // Refresh updates the cached Exists state that ResourceLocalesAvailable reads; the set
            // for the current culture is then reopened from the new files.
            _resourcesFolder.Refresh();
            UpdateResourceSet();
        }

        /// <summary>
        /// Replaces the add-in: the old one is disposed first, and a null or empty name leaves none
        /// loaded. LocalizationAddInChanged is raised in every case with whether an add-in is now
        /// assigned. If the DLL does not load, LoadLibrary gives null and the event reports false.
        /// </summary>
        public static void CreateLocalizationAddIn(string localizationAddInName)
        {
            DisposeLocalizationAddIn();

            if (!String.IsNullOrEmpty(localizationAddInName)) 
                _localizationAddIn = LoadLibrary(_localizationAddInFolderPath + Path.DirectorySeparatorChar + localizationAddInName);

            if (LocalizationAddInChanged != null)
                LocalizationAddInChanged(AddInAssigned);
        }

        public static void DisposeLocalizationAddIn()
        {
            if (_localizationAddIn != null)
            {
                _localizationAddIn.Dispose();
                _localizationAddIn = null;
            }
        }

        /// <summary>
        /// Returns the bare file names of the DLLs in the add-in folder that LoadLibrary can turn
        /// into an add-in instance. Each name is cut after the last directory separator, so a path
        /// ending in Foo.dll yields just Foo.dll.
        /// </summary>
        public static string[] GetAvailableAddInNames()
        {
            var availableAddIns = new List<string>();

            string[] files = Directory.GetFiles(_localizationAddInFolderPath, "*.dll");
            foreach (string file in files)
            {
                if (LoadLibrary(file) != null)
                    availableAddIns.Add(file.Substring(file.LastIndexOf(Path.DirectorySeparatorChar) + 1));
            }

            return availableAddIns.ToArray();
        }

        private static string ResourceFilePath(CultureInfo culture)
        {
            if (_resourcesFolder == null)
                return null;

            // Joins folder, separator, culture name and extension; for example, folder F and
            // culture de-DE give F/de-DE.resources with the platform's separator.
            StringBuilder path = new StringBuilder(_resourcesFolder.FullName);
            path.Append(Path.DirectorySeparatorChar);
            path.Append(culture.Name);
            path.Append(ResourceFileExtension);
            return path.ToString();
        }

        /// <summary>
        /// Loads the assembly at the given path and creates the first type found that implements
        /// ILocalizationAddInLibrary1, matched by interface name, through its public parameterless
        /// constructor. A missing file, no matching type, or any exception during loading gives
        /// null, and exceptions are written to Trace.
        /// </summary>
        private static ILocalizationAddInLibrary1 LoadLibrary(string localizationAddInFileName)
        {
            try
            {
                if (!File.Exists(localizationAddInFileName))
                    return null;

                Assembly localizationAddInAssembly = Assembly.LoadFile(localizationAddInFileName);
                foreach (Type type in localizationAddInAssembly.GetTypes())
                {
                    if (type.GetInterface("ILocalizationAddInLibrary1") != null)
                        return localizationAddInAssembly.CreateInstance(type.FullName) as ILocalizationAddInLibrary1;
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.ToString());
            }

            return null;
        }
    }
}
