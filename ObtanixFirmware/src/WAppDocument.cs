using System;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Obtanix.Utility;

namespace Obtanix.Firmware
{
    /// <summary>
    /// Represents an open application file that can be programmed into a device.
    /// </summary>
    public class WAppDocument : IApplicationDocument
    {
        /// <summary>
        /// Current V3FSU file format.
        /// </summary>
        public const int CurrentFileFormatVersion = 3;

        /// <summary>
        /// Supported V3FSU file format versions for importing/upgrading.
        /// </summary>
        private static readonly int[] SupportedVersions = { 2, 3 };

        private readonly string _filePath;
        private WAppFirmware _wAppFirmware;
        private int _version = CurrentFileFormatVersion;

        /// <summary>
        /// Initializes a new instance of the WAppDocument class.
        /// </summary>
        /// <param name="filePath">Full path and name of the opened document file.</param>
        public WAppDocument(string filePath)
        {
            _filePath = filePath;
        }

        public WAppDocument(string filePath, WAppFirmware wAppFirmware)
            : this(filePath)
        {
            _wAppFirmware = wAppFirmware;
        }

        public static Boolean IsSupportedVersion(int formatVersion)
        {
            return Array.IndexOf( SupportedVersions, formatVersion ) > -1;
        }

        /// <summary>
        /// Gets the application portion of the program's firmware.
        /// </summary>
        public WAppFirmware Firmware
        {
            get { return _wAppFirmware; }
        }

        /// <summary>
        /// Reads an application file from the given stream and stores the contained application firmware.
        /// </summary>
        /// <param name="fileStream">Stream containing application file data.</param>
        public void Read(Stream fileStream)
        {
            // don't read the source file again if the firmware is already loaded
            if ( _wAppFirmware != null )
                return;

            FormattedStream formattedStream = null;
            try
            {
                formattedStream = new FormattedStream( fileStream );

                try
                {
                    if ( formattedStream.FormatType != Utility.FormattedStream.FormatTypes.WfsuFile )
                        throw new FormatException( "Unsupported file type." );
                    _version = formattedStream.Version;
                    if ( false == IsSupportedVersion( _version ) )
                        throw new FormatException( "Unsupported file version: " + _version + "." );
                    // The binder limits the types the formatter can build from the file to the
                    // firmware's own types and plain arrays.
                    IFormatter formatter = new BinaryFormatter { Binder = new WAppFirmwareBinder() };
                    _wAppFirmware = (WAppFirmware)formatter.Deserialize( formattedStream );
                    // A file with no program data is rejected here, because Load indexes the first
                    // block.
                    if (_wAppFirmware.IsEmpty)
                        throw new Exception("The program (.wapp) is invalid because it has no program data.");
                }
                catch (Exception e)
                {
                    formattedStream.Close();
                    Trace.WriteLine(String.Format("Error reading application file {0}: {1}", _filePath, e.Message), "ApplicationFile");
                    throw;
                }
            }
            finally
            {
                // close the source file.
                fileStream.Close();
            }
        }

        /// <summary>
        /// Create a new application document by opening the application file located at the given path.
        /// </summary>
        /// <param name="filePath">Path of the application file that should be opened.</param>
        /// <returns>The new document for accessing the opened file.</returns>
        public static WAppDocument Open(string filePath)
        {
            Stream fileStream = null;
            WAppDocument document = null;
            try
            {
                // The file is opened without sharing, so it fails while another process has it
                // open.
                fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.None);
                document = new WAppDocument(filePath);
                document.Read(fileStream);
            }
            catch
            {
                if (fileStream != null)
                    fileStream.Close();
                throw;
            }          
            return document;
        }

        /// <summary>
        /// Checks only the wrapper type and version; the firmware body is not deserialized.
        /// </summary>
        public static Boolean IsValidWAppDocument(string filePath)
        {
            FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.None);

            try
            {
                var formattedStream = new FormattedStream(fileStream);
                if (formattedStream.FormatType != FormattedStream.FormatTypes.WfsuFile)
                    return false;
                if (false == IsSupportedVersion(formattedStream.Version))
                    return false;
            }
            catch
            {
                return false;
            }
            finally
            {
                fileStream.Close();
            }
            return true;
        }

        /// <summary>
        /// Always writes the current format version. The wrapper is closed after a successful save
        /// or a failure, and close errors are ignored.
        /// </summary>
        public void Save(Stream fileStream)
        {
            FormattedStream formattedStream = null;
            try
            {
                formattedStream = new FormattedStream(fileStream, FormattedStream.FormatTypes.WfsuFile, CurrentFileFormatVersion);
                var formatter = new BinaryFormatter();
                formatter.Serialize(formattedStream, _wAppFirmware);
            }
            catch (Exception)
            {
                if (formattedStream != null)
                {
                    try
                    {
                        formattedStream.Close();
                        formattedStream = null;
                    }
                    catch (Exception) { }
                }
                else if (fileStream != null)
                { 
                    try
                    {
                        fileStream.Close();
                    }
                    catch (Exception) { }
                }
                throw;
            }
            finally
            {
                if (formattedStream != null)
                {
                    try
                    {
                        formattedStream.Close();
                    }
                    catch (Exception) { }
                }
            }
        }

        public string GetNullTerminatedAscii(uint address, uint maximumLength)
        {
            return _wAppFirmware.GetNullTerminatedAscii(address, maximumLength);
        }

        /// <summary>
        /// Restricts deserialization of application files to the types they are made of.
        /// </summary>
        private sealed class WAppFirmwareBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (typeName == typeof(WAppFirmware).FullName)
                    return typeof(WAppFirmware);
                if (typeName == typeof(WAppFirmware.DataBlock).FullName)
                    return typeof(WAppFirmware.DataBlock);
                if (typeName == typeof(WAppFirmware.DataBlock[]).FullName)
                    return typeof(WAppFirmware.DataBlock[]);
                if (typeName == typeof(string[]).FullName)
                    return typeof(string[]);
                if (typeName == typeof(byte[]).FullName)
                    return typeof(byte[]);
                throw new SerializationException("Unexpected type in application file: " + typeName);
            }
        }
    }
}
