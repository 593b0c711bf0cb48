using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Runtime.Serialization;
using ObdaFen.Core.XCP;

namespace ObdaFen.Protocols.Xcp
{
    /// <summary>
    /// A class to retain the ASAP2 database.
    /// </summary>
    [Serializable()]
    public class ASAPDatabase : ISerializable, IDisposable
    {
        #region Members

        private int mASAPVersion;
        private int mASAPUpgradeVersion;
        private string mProjectName;
        private string mProjectDescription;
        private string mProjectNumber;
        private string mProjectVersion;
        private string mProjectComments;
        private List<string> mProjectIncludeReferences;
        private Dictionary<string, ASAPDevice> mASAPDevices;

        private string mSourceFilePath;
        private string mOriginalFileName;
        private DateTime mLastSourceFileWriteTime;
        private string mGUID;
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the ASAP version in this database.
        /// </summary>
        public int ASAPVersion
        {
            get { return mASAPVersion; }
            set { mASAPVersion = value; }
        }

        /// <summary>
        /// Gets or sets the upgrade version of the ASAP database.
        /// </summary>
        public int ASAPUpgradeVersion { get { return mASAPUpgradeVersion; } set { mASAPUpgradeVersion = value; } }

        /// <summary>
        /// Gets or sets the name of the project for this ASAP database.
        /// </summary>
        public string ProjectName
        {
            get { return mProjectName; }
            set { mProjectName = value; }
        }

        /// <summary>
        /// Gets or sets the description of the project in this database.
        /// </summary>
        public string ProjectDescription
        {
            get { return mProjectDescription; }
            set { mProjectDescription = value; }
        }

        /// <summary>
        /// Gets or sets the project number of the targeted project for this ASAP2 database.
        /// </summary>
        public string ProjectNumber
        {
            get { return mProjectNumber; }
            set { mProjectNumber = value; }
        }

        /// <summary>
        /// Gets or sets the version of the project targeted by this ASAP database.
        /// </summary>
        public string ProjectVersion
        {
            get { return mProjectVersion; }
            set { mProjectVersion = value; }
        }

        /// <summary>
        /// Gets or sets the comments on this ASAP database.
        /// </summary>
        public string ProjectComments
        {
            get { return mProjectComments; }
            set { mProjectComments = value; }
        }

        /// <summary>
        /// Gets or sets all the A2L include references in this ASAP database.
        /// </summary>
        public List<string> ProjectIncludeReferences
        {
            get { return mProjectIncludeReferences; }
            set { mProjectIncludeReferences = value; }
        }

        /// <summary>
        /// Gets the number of include references in this ASAP database.
        /// </summary>
        public int IncludeReferenceCount
        {
            get
            {
                return this.mProjectIncludeReferences == null ? 0 : this.mProjectIncludeReferences.Count;
            }
        }

        /// <summary>
        /// Gets whether this ASAP database has include references.
        /// </summary>
        public bool HasReferences { get { return IncludeReferenceCount != 0; } }

        /// <summary>
        /// Gets whether this ASAP database has any ASAP devices.
        /// </summary>
        public bool HasASAPDevices
        {
            get { return mASAPDevices.Count > 0; }
        }

        /// <summary>
        /// Gets whether this ASAP database has only one ASAP device.
        /// </summary>
        public bool HasSingleASAPDevice { get { return ASAPDeviceCount == 1; } }

        /// <summary>
        /// Gets whether this ASAP database has multiple ASAP devices.
        /// </summary>
        public bool HasMultipleASAPDevices
        {
            get { return HasASAPDevices && ASAPDeviceCount > 1; }
        }

        /// <summary>
        /// Gets the number of ASAP devices in this ASAP database.
        /// </summary>
        public int ASAPDeviceCount
        {
            get
            {
                return mASAPDevices.Count;
            }
        }

        /// <summary>
        /// Gets all the ASAP devices in this ASAP database.
        /// </summary>
        public Dictionary<string, ASAPDevice> ASAPDevices
        {
            get { return mASAPDevices; }
        }

        /// <summary>
        /// Gets the original file name from which this database was validated.
        /// </summary>
        public string OriginalFileName
        {
            get { return mOriginalFileName; }
        }

        /// <summary>
        /// Gets the source file path from which this database was validated.
        /// </summary>
        public string SourceFilePath
        {
            get { return System.IO.File.Exists(mSourceFilePath) ? mSourceFilePath : "N/A"; }
        }

        /// <summary>
        /// Gets the source file name without extension from which this database was validated.
        /// </summary>
        public string SourceFileName
        {
            get { return System.IO.File.Exists(mSourceFilePath) ? System.IO.Path.GetFileNameWithoutExtension(mSourceFilePath) : "N/A"; }
        }

        /// <summary>
        /// Gets the GUID of this ASAP database.
        /// </summary>
        public string GUID { get { return this.mGUID; } }
        #endregion

        /// <summary>
        /// Creates an instance of an ASAP Database and initializes necessary variables.
        /// </summary>
        /// <param name="sourceFilePath">Full path to the .a2l source file.</param>
        public ASAPDatabase(string sourceFilePath)
        {
            if (!System.IO.File.Exists(sourceFilePath))
            {
                throw new FileNotFoundException("Source file path does not exist!");
            }
            else
            {
                mASAPVersion = -1;
                mASAPUpgradeVersion = -1;
                mProjectName = String.Empty;
                mProjectDescription = null;
                mProjectNumber = null;
                mProjectVersion = null;
                mProjectComments = null;
                mProjectIncludeReferences = new List<string>();
                mASAPDevices = new Dictionary<string, ASAPDevice>();

                mSourceFilePath = sourceFilePath;
                mOriginalFileName = System.IO.Path.GetFileName(sourceFilePath);
                mLastSourceFileWriteTime = new System.IO.FileInfo(mSourceFilePath).LastWriteTime;

                mGUID = Guid.NewGuid().ToString();
            }
        }

        public ASAPDatabase(SerializationInfo info, StreamingContext context)
        {
            this.mASAPVersion = info.GetInt32("ASAPVersion");
            this.mASAPUpgradeVersion = info.GetInt32("ASAPUpgradeVersion");
            this.mProjectName = info.GetString("ProjectName");
            this.mProjectDescription = info.GetString("ProjectDescription");
            this.mProjectNumber = info.GetString("ProjectNumber");
            this.mProjectVersion = info.GetString("ProjectVersion");
            this.mProjectComments = info.GetString("ProjectComments");
            this.mProjectIncludeReferences = (List<string>)info.GetValue("ProjectIncludeReferences", typeof(List<string>));
            this.mASAPDevices = (Dictionary<string, ASAPDevice>)info.GetValue("ASAPDevices", typeof(Dictionary<string, ASAPDevice>));
            this.mSourceFilePath = info.GetString("SourceFilePath");
            this.mOriginalFileName = info.GetString("OriginalFileName");
            this.mLastSourceFileWriteTime = (DateTime)info.GetValue("LastSourceFileWriteTime", typeof(DateTime));
            this.mGUID = info.GetString("GUID");
        }

        /// <summary>
        /// Adds a ASAP device to this ASAP database.
        /// </summary>
        /// <param name="asapdevice">The ASAP device to add.</param>
        /// <returns>Whether the device was added to the database.</returns>
        public bool AddASAPDevice(ASAPDevice asapdevice)
        {
            if (!mASAPDevices.ContainsKey(asapdevice.Name))
            {
                mASAPDevices.Add(asapdevice.Name, asapdevice);

                ArrangePaths();

                return true;
            }
            else
            {
                return false;
            }
        }

        public bool IsInSyncWithCachedSourceFile()
        {
            try
            {
                return this.mLastSourceFileWriteTime.Equals(System.IO.File.GetLastWriteTime(this.mSourceFilePath));
            }
            catch
            {
                return false;
            }
        }

        #region Utility

        /// <summary>
        /// Finalizes this ASAP database by assigning paths to variables from functions.
        /// </summary>
        public void ArrangePaths()
        {
            if (HasASAPDevices)
            {
                // Attach Sub-functions to Parent
                CreateFunctionPaths();

                // Create full names and paths
                ASAPDevice device;

                for (int i = 0; i < ASAPDeviceCount; i++)
                {
                    device = mASAPDevices.ElementAt(i).Value;
                    foreach (var f in device.Functions.Values)
                    {
                        AddPath(f, ref device);
                    }
                }
            }
        }

        /// <summary>
        /// Resolves compute methods into recursive function calls for all composite calculations from basic components (i.e., identity, linear, rational, etc.)
        /// </summary>
        public bool ResolveComputeMethods(out string error)
        {
            foreach (var device in this.mASAPDevices.Values)
            {
                if (!device.ResolveComputeMethods(out error))
                {
                    return false;
                }
            }

            error = null;
            return true;
        }

        /// <summary>
        /// Creates path names for functions to reside in.
        /// </summary>
        private void CreateFunctionPaths()
        {
            if (HasASAPDevices)
            {
                ASAPDevice device;
                Function parentFunction;
                Function childFunction;

                for (int i = 0; i < ASAPDeviceCount; i++)
                {
                    device = mASAPDevices.ElementAt(i).Value;

                    for (int x = 0; x < device.FunctionsCount; x++)
                    {
                        childFunction = device.Functions.ElementAt(x).Value;
                        if (childFunction.SubFunction.HasValue)
                        {
                            foreach (string key in childFunction.SubFunction.Value.Identifiers)
                            {
                                if (device.Functions.TryGetValue(key, out parentFunction))
                                {
                                    device.Functions.Remove(key);
                                    parentFunction.Parent = childFunction.Name;
                                    device.Functions.Add(key, parentFunction);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets all paths in a function.
        /// </summary>
        private void AddPath(Function function, ref ASAPDevice device)
        {
            Measurement m;
            Characteristic c;
            Function f;
            string path;

            const string PATH_DELIMITER = "|";
            const char PATH_DELIMETER_CHAR = '|';

            if (function.OutMeasurement.HasValue)
            {
                foreach (string name in function.OutMeasurement.Value.Identifiers)
                {
                    if (device.Measurements.TryGetValue(name, out m))
                    {
                        f = function;
                        path = function.Name + PATH_DELIMITER + name;

                        while (!String.IsNullOrWhiteSpace(f.Parent) && device.Functions.TryGetValue(f.Parent, out f))
                        {
                            path = f.Name + PATH_DELIMITER + path;
                        }

                        m.Path = path.Trim(PATH_DELIMETER_CHAR);
                    }
                }
            }

            if (function.InMeasurement.HasValue)
            {
                foreach (string name in function.InMeasurement.Value.Identifiers)
                {
                    if (device.Measurements.TryGetValue(name, out m))
                    {
                        f = function;
                        path = function.Name + PATH_DELIMITER + name;

                        while (!String.IsNullOrWhiteSpace(f.Parent) && device.Functions.TryGetValue(f.Parent, out f))
                        {
                            path = f.Name + PATH_DELIMITER + path;
                        }

                        m.Path = path.Trim(PATH_DELIMETER_CHAR);
                    }
                }
            }

            if (function.LocMeasurement.HasValue)
            {
                foreach (string name in function.LocMeasurement.Value.Identifiers)
                {
                    if (device.Measurements.TryGetValue(name, out m))
                    {
                        f = function;
                        path = function.Name + PATH_DELIMITER + name;

                        while (!String.IsNullOrWhiteSpace(f.Parent) && device.Functions.TryGetValue(f.Parent, out f))
                        {
                            path = f.Name + PATH_DELIMITER + path;
                        }

                        m.Path = path.Trim(PATH_DELIMETER_CHAR);
                    }
                }
            }

            if (function.DefCharacteristic.HasValue)
            {
                foreach (string name in function.DefCharacteristic.Value.Identifiers)
                {
                    if (device.Characteristics.TryGetValue(name, out c))
                    {
                        f = function;
                        path = function.Name + PATH_DELIMITER + name;

                        while (!String.IsNullOrWhiteSpace(f.Parent) && device.Functions.TryGetValue(f.Parent, out f))
                        {
                            path = f.Name + PATH_DELIMITER + path;
                        }

                        c.Path = path.Trim(PATH_DELIMETER_CHAR);
                    }
                }
            }

            if (function.RefCharacteristic.HasValue)
            {
                foreach (string name in function.RefCharacteristic.Value.Identifiers)
                {
                    if (device.Characteristics.TryGetValue(name, out c))
                    {
                        f = function;
                        path = function.Name + PATH_DELIMITER + name;

                        while (!String.IsNullOrWhiteSpace(f.Parent) && device.Functions.TryGetValue(f.Parent, out f))
                        {
                            path = f.Name + PATH_DELIMITER + path;
                        }

                        c.Path = path.Trim(PATH_DELIMETER_CHAR);
                    }
                }
            }
        }
        #endregion

        #region Serialization

        /// <summary>
        /// Serializes this A2L database.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("ASAPVersion", this.ASAPVersion);
            info.AddValue("ASAPUpgradeVersion", this.ASAPUpgradeVersion);
            info.AddValue("ProjectName", this.ProjectName);
            info.AddValue("ProjectDescription", this.ProjectDescription);
            info.AddValue("ProjectNumber", this.ProjectNumber);
            info.AddValue("ProjectVersion", this.ProjectVersion);
            info.AddValue("ProjectComments", this.ProjectComments);
            info.AddValue("ProjectIncludeReferences", this.ProjectIncludeReferences);
            info.AddValue("ASAPDevices", this.ASAPDevices);
            info.AddValue("SourceFilePath", this.mSourceFilePath);
            info.AddValue("OriginalFileName", this.mOriginalFileName);
            info.AddValue("LastSourceFileWriteTime", this.mLastSourceFileWriteTime);
            info.AddValue("GUID", this.mGUID);
        }
        #endregion

        #region IDisposable Pattern

        public void Dispose()
        {
            foreach (var device in this.mASAPDevices.Values)
            {
                device.Dispose();
            }

            this.mASAPDevices.Clear();
        }
        #endregion
    }
}
