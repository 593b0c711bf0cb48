/*
 * Finds and loads a conversion library for the target document and wraps it in the matching
 * conversion class. The constructor looks for a DLL named after the encoded target specification
 * in the conversion directory. It instantiates the first type that declares either
 * conversion-library interface. Build then returns a SettingsConversion1 or SettingsConversion2,
 * or null when no library was loaded. Load failures are written to the trace rather than thrown.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Obtanix.Sid;
using Obtanix.SettingsConversion;

namespace Obtanix.Settings
{
    public class SettingsConversionBuilder : IDisposable
    {
        public SettingsConversionBuilder(ISidDocument targetSidDocument, SettingsFile originalSettings, ISettingsEditor settingsEditor,
            string settingsConversionDirectory, ISynchronizeInvoke synchronizer)
        {
            _targetSidDocument = targetSidDocument;
            _sourceSettings = originalSettings;
            _settingsEditor = settingsEditor;
            _settingsConversionDirectory = settingsConversionDirectory;
            _synchronizer = synchronizer;
            LoadLibrary();
        }

        /// <summary>
        /// Only clears the references, so Build returns null afterwards.
        /// </summary>
        public void Dispose()
        {
            _conversionAssembly = null;
            _conversionLibrary = null;
        }

        public SettingsConversion Build()
        {
            // The version-1 interface is tested first, so a type implementing both interfaces gets
            // SettingsConversion1.
            if (_conversionLibrary is ISettingsConversionLibrary1)
                return new SettingsConversion1(_targetSidDocument, _sourceSettings, _settingsEditor, _settingsConversionDirectory,
                    _synchronizer, _conversionLibrary as ISettingsConversionLibrary1);
            else if (_conversionLibrary is ISettingsConversionLibrary2)
                return new SettingsConversion2(_targetSidDocument, _sourceSettings, _settingsEditor, _settingsConversionDirectory,
                    _synchronizer, _conversionLibrary as ISettingsConversionLibrary2);
            else
                return null;
        }

        private void LoadLibrary()
        {
            try
            {
                // For example, directory "conv" and an encoded specification "X" give
                // "conv\X.dll". A missing file returns quietly and leaves the library null.
                string path = _settingsConversionDirectory + "\\" + _targetSidDocument.Specification.Encode() + ".dll";
                if (!File.Exists(path))
                    return;

                _conversionAssembly = Assembly.LoadFile(path);
                // Exceptions from loading, type enumeration, instance creation or the throw below
                // are all caught and traced. In that case the library stays null.
                CreateLibraryInstance();                
            }
            catch (Exception exc)
            {
                Trace.WriteLine(exc.ToString());
            }
        }

        private void CreateLibraryInstance()
        {
            foreach (Type t in _conversionAssembly.GetTypes())
            {
                // Interfaces are matched by name only. If the matched interface is a different
                // type from the one Build tests with "is", Build returns null.
                if (t.GetInterface("ISettingsConversionLibrary1") != null || t.GetInterface("ISettingsConversionLibrary2") != null)
                {
                    // CreateInstance by full name needs a public parameterless constructor; the
                    // first matching type in GetTypes order wins.
                    _conversionLibrary = _conversionAssembly.CreateInstance(t.FullName);
                    return;
                }
            }
            throw new Exception("Loaded assembly is not a conversion library!!! It neither implements ISettingsConversionLibrary1 nor ISettingsConversionLibrary2!!!");

        }

        private readonly string _settingsConversionDirectory;
        private Assembly _conversionAssembly;
        private readonly ISidDocument _targetSidDocument;
        private Object _conversionLibrary;
        private readonly SettingsFile _sourceSettings;
        private readonly ISettingsEditor _settingsEditor;
        private readonly ISynchronizeInvoke _synchronizer;

    }

}
