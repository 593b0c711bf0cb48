/*
 * An abstract store of named settings held in a Hashtable and persisted to one file with
 * BinaryFormatter. Subclasses supply the file path and a label used in trace messages. Load reads
 * the file's header to decide whether the data is wrapped in a FormattedStream header or stored
 * raw, then replaces the cache. Every SetProperty writes the whole cache back at once. Read
 * failures fall back to an empty cache, and save failures are only traced.
 */
using System;
using System.IO;
using System.Collections;
using System.Runtime.Serialization;
using Obtanix.Utility;

namespace Obtanix.ToolKit
{
    /// <summary>
    /// Others should extend this class and provide their own interface.
    /// </summary>
    public abstract class PropertiesFile
    {
        /// <summary>
        /// Written into the header of every saved file; files loaded with a header version of 1 or
        /// more are read through FormattedStream.
        /// </summary>
        private const Int32 FormatVersion = 7;
        /// <summary>
        /// Keys are property names and values are any serializable objects; this whole table is
        /// what gets written to disk.
        /// </summary>
        private Hashtable _cache;

        protected abstract String GetFilePath();
        protected abstract String GetPropertiesType();

        public PropertiesFile()
        {
            _cache = new Hashtable();
        }

        /// <summary>
        /// Load the cache
        /// </summary>
        private void Load(Stream inStream, Int32 version)
        {
            try
            {
                // An empty file leaves the current cache untouched instead of making the formatter
                // throw.
                if (inStream.Length <= 0)
                {
                    return;
                }
                IFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();

                // Provide a custom binder to handle version changes
                formatter.Binder = new AppPropLegacySerializationBinder();
                // The formatter's binder can map older type names, so files written by earlier
                // builds may still load.
                _cache = (Hashtable)formatter.Deserialize(inStream);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(GetPropertiesType() + " Properties load failed. " + ex.ToString());
                if (ex.InnerException != null) System.Diagnostics.Trace.WriteLine(ex.InnerException.ToString());

                // Any read error, such as a corrupt or incompatible file, leaves an empty cache
                // rather than a half-loaded one.
                _cache = new Hashtable();

                //exception thrown if encountered an old properties file
            }
        }

        /// <summary>
        /// Save the cache
        /// </summary>
        private void Save(Stream outStream)
        {
            try
            {
                // The header with the format type and FormatVersion is written first, and the
                // hashtable is serialized through the wrapper after it.
                FormattedStream stream = new FormattedStream(outStream, FormattedStream.FormatTypes.PropertiesFile, FormatVersion);


                IFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                formatter.Serialize(stream, _cache);
            }
            catch (Exception)
            {
                // The stream is rewound before the exception is passed on to Save(), which traces
                // it instead of rethrowing.
                outStream.Position = 0;
                throw;
            }
        }

        public void Load()
        {
            // With no file, the cache keeps whatever it already holds; this is not treated as an
            // error.
            if (!File.Exists(GetFilePath())) return;

            FileStream inFile = new FileStream(GetFilePath(), FileMode.Open, FileAccess.Read);
            try
            {
                // The version is only peeked at; the stream is rewound so the chosen reader starts
                // again from the beginning.
                Int32 version = GetSerializationFormatVersion(inFile);
                // Version 0 means no recognised properties header, so the whole file is given raw
                // to the formatter.
                if (version >= 1)
                {
                    // V1 put our version information on the outside of the file.
                    Load(new FormattedStream(inFile), version);
                }
                else
                {
                    Load(inFile, (Int32)0);
                }
            }
            finally
            {
                inFile.Close();
            }
        }

        /// <summary>
        /// A readable header of another format type also yields 0. A header that cannot be read
        /// becomes a FormatException, and since public Load only has a finally block, that
        /// exception reaches its caller.
        /// </summary>
        private Int32 GetSerializationFormatVersion(Stream stream)
        {
            Int64 oldPosition = stream.Position;
            Int32 version = 0;
            try
            {
                FormattedStream formattedStream = new FormattedStream(stream);
                if (formattedStream.FormatType == FormattedStream.FormatTypes.PropertiesFile)
                {
                    version = formattedStream.Version;
                }
            }
            catch (SerializationException e)
            {
                throw new FormatException("Unsupported File Format.", e);
            }
            finally
            {
                stream.Position = oldPosition;
            }

            return version;

        }

        /// <summary>
        /// FileMode.Create truncates any existing file, so a failed write can leave it partial or
        /// empty; errors are traced and not thrown.
        /// </summary>
        public void Save()
        {
            FileStream outFile = null;
            try
            {
                //  Open the file for saving
                outFile = new FileStream(GetFilePath(), FileMode.Create, FileAccess.Write);

                //  Save the cache to the file
                Save(outFile);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(GetPropertiesType() + " Properties save failed. " + ex.ToString());
                if (ex.InnerException != null) System.Diagnostics.Trace.WriteLine(ex.InnerException.ToString());
            }
            finally
            {
                if (outFile != null) outFile.Close();
            }
        }

        public object GetProperty(String name)
        {
            // Returns null for a name that was never set.
            return _cache[name];
        }

        public object GetProperty(String name, object defaultValue)
        {
            // A stored null cannot be told apart from a missing name, so both give defaultValue.
            return GetProperty(name) == null ? defaultValue : GetProperty(name);
        }

        /// <summary>
        /// Each call rewrites the whole file, so setting many values one after another costs one
        /// save each.
        /// </summary>
        public virtual void SetProperty(String name, object value)
        {
            _cache[name] = value;
            Save();
        }
    }
}
