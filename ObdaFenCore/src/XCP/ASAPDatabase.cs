/*
 * Holds what an A2L parse yields: the ASAP2 version, project metadata, include references and the
 * parsed devices keyed by name. It also keeps the source file's path, that file's write time when
 * loaded, and a GUID. Custom serialization writes these under fixed keys in GetObjectData and
 * reads them back in the serialization constructor, so the two must change together. ArrangePaths
 * first links each function to the function that lists it as a sub function. It then gives each
 * measurement and characteristic named by a function a "|"-separated path from the top function
 * down to the item. Adding a device reruns this.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

namespace ObdaFen.Core.XCP
{
    /// <summary>
    /// Implements ISerializable, so only the values written in GetObjectData survive a round trip.
    /// </summary>
    [Serializable]
    public class ASAPDatabase : ISerializable, IDisposable
    {
        /// <summary>
        /// Both versions are -1 from the constructor until a version line sets them.
        /// </summary>
        private int mASAPVersion;
        private int mASAPUpgradeVersion;

        // ASAP2_PROJECT
        private string mProjectName;
        private string mProjectDescription;
        private string mProjectNumber;
        private string mProjectVersion;
        private string mProjectComments;

        /// <summary>
        /// The setter accepts any list, including null, which IncludeReferenceCount counts as zero.
        /// </summary>
        private List<string> mProjectIncludeReferences;

        /// <summary>
        /// Keyed by ASAPDevice.Name; AddASAPDevice keeps the keys unique.
        /// </summary>
        private Dictionary<string, ASAPDevice> mASAPDevices;

        private string mSourceFilePath;
        /// <summary>
        /// Write time of the source file when the database was built. IsInSyncWithCachedSourceFile
        /// compares the file's current write time against it, and it is kept across serialization.
        /// </summary>
        private DateTime mLastSourceFileWriteTime;

        // A GUID to distingish between diferrent databases
        private string mGUID;

        public int ASAPVersion
        {
            get
            {
                return mASAPVersion;
            }
            set
            {
                mASAPVersion = value;
            }
        }

        public int ASAPUpgradeVersion
        {
            get
            {
                return mASAPUpgradeVersion;
            }
            set
            {
                mASAPUpgradeVersion = value;
            }
        }

        public string ProjectName
        {
            get
            {
                return mProjectName;
            }

            set
            {
                mProjectName = value;
            }
        }

        public string ProjectDescription
        {
            get
            {
                return mProjectDescription;
            }

            set
            {
                mProjectDescription = value;
            }
        }

        public string ProjectNumber
        {
            get
            {
                return mProjectNumber;
            }

            set
            {
                mProjectNumber = value;
            }
        }

        public string ProjectVersion
        {
            get
            {
                return mProjectVersion;
            }

            set
            {
                mProjectVersion = value;
            }
        }

        public string ProjectComments
        {
            get
            {
                return mProjectComments;
            }

            set
            {
                mProjectComments = value;
            }
        }

        public List<string> ProjectIncludeReferences
        {
            get
            {
                return mProjectIncludeReferences;
            }

            set
            {
                mProjectIncludeReferences = value;
            }
        }

        public int IncludeReferenceCount
        {
            get
            {
                return mProjectIncludeReferences == null ? 0 : mProjectIncludeReferences.Count;
            }
        }

        public bool HasReferences
        {
            get
            {
                return (IncludeReferenceCount != 0);
            }
        }

        public bool HasASAPDevices
        {
            get
            {
                return (mASAPDevices.Count > 0);
            }
        }

        public bool HasSingleASAPDevice
        {
            get
            {
                return (ASAPDeviceCount == 1);
            }
        }

        public bool HasMultipleASAPDevices
        {
            get
            {
                return (HasASAPDevices && (ASAPDeviceCount > 1));
            }
        }

        public int ASAPDeviceCount
        {
            get
            {
                return mASAPDevices.Count;
            }
        }

        public Dictionary<string, ASAPDevice> ASAPDevices
        {
            get
            {
                return mASAPDevices;
            }
        }

        /// <summary>
        /// Checks the disk on every read and returns "N/A" once the file is missing. The stored
        /// path itself stays unchanged for serialization.
        /// </summary>
        public string SourceFilePath
        {
            get
            {
                return File.Exists(mSourceFilePath) ? mSourceFilePath : "N/A";
            }
        }

        public string SourceFileName
        {
            get
            {
                // Name without directory or extension, so C:\data\engine.a2l gives engine.
                return File.Exists(mSourceFilePath) ? Path.GetFileNameWithoutExtension(mSourceFilePath) : "N/A";
            }
        }

        public string GUID
        {
            get
            {
                return mGUID;
            }
        }

        /// <summary>
        /// Joins function names and the item identifier in paths. The char array holds the same
        /// separator for Trim.
        /// </summary>
        static string PATH_DELIMITER = "|";
        static char[] PATH_DELIMETER_CHAR = new char[] { '|' };

        /// <summary>
        /// Requires the A2L file to exist, reads its last write time now, and assigns a fresh GUID,
        /// so each construction gets a distinct identity. The project name starts empty while the
        /// other project texts start null.
        /// </summary>
        public ASAPDatabase(string sourceFilePath)
        {
            if (!File.Exists(sourceFilePath))
            {
                throw new FileNotFoundException("Source file path does not exist!");
            }

            mASAPVersion = -1;
            mASAPUpgradeVersion = -1;

            mProjectName = "";
            mProjectDescription = null;
            mProjectNumber = null;
            mProjectVersion = null;
            mProjectComments = null;

            mProjectIncludeReferences = new List<string>();

            mASAPDevices = new Dictionary<string, ASAPDevice>();

            mSourceFilePath = sourceFilePath;
            mLastSourceFileWriteTime = new FileInfo(mSourceFilePath).LastWriteTime;

            // Create a new GUID
            mGUID = System.Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Overloaded constructor for the sake of serialization.
        /// </summary>
        /// <param name="info">The info object to deserialize from.</param>
        /// <param name="context">The streaming context.</param>
        public ASAPDatabase(SerializationInfo info, StreamingContext context)
        {
            // Deserialize
            mASAPVersion = info.GetInt32("ASAPVersion");
            mASAPUpgradeVersion = info.GetInt32("ASAPUpgradeVersion");

            mProjectName = info.GetString("ProjectName");
            mProjectDescription = info.GetString("ProjectDescription");
            mProjectNumber = info.GetString("ProjectNumber");
            mProjectVersion = info.GetString("ProjectVersion");
            mProjectComments = info.GetString("ProjectComments");

            // Collections are read back with the exact generic types GetObjectData wrote them as.
            // A key missing from the stream makes SerializationInfo throw.
            mProjectIncludeReferences = (List<string>)info.GetValue("ProjectIncludeReferences", typeof(List<string>));

            mASAPDevices = (Dictionary<string, ASAPDevice>)info.GetValue("ASAPDevices", typeof(Dictionary<string, ASAPDevice>));

            mSourceFilePath = info.GetString("SourceFilePath");
            mLastSourceFileWriteTime = (DateTime)info.GetValue("LastSourceFileWriteTime", typeof(DateTime));

            mGUID = info.GetString("GUID");
        }

        /// <summary>
        /// Adds the device unless one with the same name exists; in that case it returns false and
        /// leaves the existing device untouched. On success ArrangePaths reruns over all devices,
        /// so each addition costs a full pass.
        /// </summary>
        public bool AddASAPDevice(ASAPDevice asapdevice)
        {
            if (!mASAPDevices.ContainsKey(asapdevice.Name))
            {
                mASAPDevices.Add(asapdevice.Name, asapdevice);

                // Rearrange function-measurement/characteristic paths
                ArrangePaths();

                return true;
            }

            return false;
        }

        /// <summary>
        /// True only when the file's current write time equals the one captured at construction. A
        /// changed file, or an exception while reading the time, gives false.
        /// </summary>
        public bool IsInSyncWithCachedSourceFile()
        {
            // Return false in case an error occurs while fetching write time
            try
            {
                return mLastSourceFileWriteTime.Equals(File.GetLastWriteTime(mSourceFilePath));
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// CreateFunctionPaths must run first, because AddPath walks the Parent links it sets. With
        /// no devices nothing happens.
        /// </summary>
        public void ArrangePaths()
        {
            // Create the join references and resolve multi-parents issue
            if (HasASAPDevices)
            {
                CreateFunctionPaths();
                ASAPDevice device;

                for (int i = 0; i < ASAPDeviceCount; i++)
                {
                    device = ASAPDevices.ElementAt(i).Value;

                    foreach (Function f in device.Functions.Values)
                    {
                        AddPath(f, ref device);
                    }
                }
            }
        }

        /// <summary>
        /// Stops at the first device that fails and returns that device's error. With no devices it
        /// succeeds with a null error.
        /// </summary>
        public bool ResolveComputeMethods(out string error)
        {
            foreach (ASAPDevice device in mASAPDevices.Values)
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
        /// Sets the Parent of each function named in another function's SubFunction list to that
        /// function's name. Identifiers with no matching function are skipped. If several functions
        /// list the same child, the one processed last in dictionary order sets its Parent.
        /// </summary>
        void CreateFunctionPaths()
        {
            if (HasASAPDevices)
            {
                Function child;
                ASAPDevice device;
                Function function;

                for (int d = 0; d < ASAPDeviceCount; d++)
                {
                    device = ASAPDevices.ElementAt(d).Value;

                    for (int f = 0; f < device.FunctionsCount; f++)
                    {
                        function = device.Functions.ElementAt(f).Value;

                        if (function.SubFunction != null)
                        {
                            // Iterate SubFunction Identifiers
                            foreach (string identifier in function.SubFunction.Value.Identifiers)
                            {
                                // Does the sub function exist? True if yes!
                                if (device.Functions.TryGetValue(identifier, out child))
                                {
                                    // Remove the function with given key from dictionary
                                    device.Functions.Remove(identifier);

                                    // The updated child is stored back under the same identifier,
                                    // so later lookups by AddPath see the new Parent.
                                    child.Parent = function.Name;

                                    // Update new function with correct parent
                                    device.Functions.Add(identifier, child);
                                }
                            }

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Updates path variable of the function's measurements and characteristics. Does not regard other references.
        /// </summary>
        /// <param name="function"></param>
        void AddPath(Function function, ref ASAPDevice device)
        {
            // Function Measurements
            Measurement measurement;
            Characteristic characteristic;

            Function ancestor;
            string path;

            // Each of the five identifier lists runs the same steps. Look the identifier up in the
            // device, start the path as function|identifier, then prepend ancestor names while
            // Parent is non-blank and found in Functions. Example: OUT_MEASUREMENT rpm in function
            // Ign, whose Parent Engine has no Parent, gives Ign|rpm and then Engine|Ign|rpm.
            if (function.OutMeasurement != null)
            {
                // Iterate each OUT_MEASUREMENT Identifier
                foreach (string identifier in function.OutMeasurement.Value.Identifiers)
                {
                    // Does the ASAPDevice contain the given measurement? True if yes!
                    if (device.Measurements.TryGetValue(identifier, out measurement))
                    {
                        // Reached this function in the search
                        ancestor = function;

                        // Begin building path
                        path = function.Name + PATH_DELIMITER + identifier;

                        // Prepend the parent functions
                        while (!string.IsNullOrWhiteSpace(ancestor.Parent) && device.Functions.TryGetValue(ancestor.Parent, out ancestor))
                        {
                            // The walk ends at a blank Parent or at a Parent missing from
                            // Functions. In the second case TryGetValue leaves ancestor at its
                            // default, but the loop exits before using it, and ancestor is set
                            // again for the next identifier.
                            path = ancestor.Name + PATH_DELIMITER + path;
                        }

                        // Set the path of the given measurement
                        measurement.Path = path.Trim(PATH_DELIMETER_CHAR);
                    }
                }
            }

            if (function.InMeasurement != null)
            {
                // Iterate each IN_MEASUREMENT Identifier
                foreach (string identifier in function.InMeasurement.Value.Identifiers)
                {
                    // Does the ASAPDevice contain the given measurement? True if yes!
                    if (device.Measurements.TryGetValue(identifier, out measurement))
                    {
                        // Reached this function in the search
                        ancestor = function;

                        // Begin building path
                        path = function.Name + PATH_DELIMITER + identifier;

                        // Prepend the parent functions
                        while (!string.IsNullOrWhiteSpace(ancestor.Parent) && device.Functions.TryGetValue(ancestor.Parent, out ancestor))
                        {
                            // Trim drops a separator left at either end, so a blank function name
                            // turns |rpm into rpm.
                            path = ancestor.Name + PATH_DELIMITER + path;
                        }

                        // Set the path of the given measurement
                        measurement.Path = path.Trim(PATH_DELIMETER_CHAR);
                    }
                }
            }

            // A measurement named in several lists or functions keeps the path written last.
            // Within one function, IN overrides OUT and LOC overrides both, and later functions
            // override earlier ones.
            if (function.LocMeasurement != null)
            {
                // Iterate each LOC_MEASUREMENT Identifier
                foreach (string identifier in function.LocMeasurement.Value.Identifiers)
                {
                    // Does the ASAPDevice contain the given measurement? True if yes!
                    if (device.Measurements.TryGetValue(identifier, out measurement))
                    {
                        // Reached this function in the search
                        ancestor = function;

                        // Begin building path
                        path = function.Name + PATH_DELIMITER + identifier;

                        // Prepend the parent functions
                        while (!string.IsNullOrWhiteSpace(ancestor.Parent) && device.Functions.TryGetValue(ancestor.Parent, out ancestor))
                        {
                            path = ancestor.Name + PATH_DELIMITER + path;
                        }

                        // Set the path of the given measurement
                        measurement.Path = path.Trim(PATH_DELIMETER_CHAR);
                    }
                }
            }

            // Characteristics get their paths the same way. REF_CHARACTERISTIC is written after
            // DEF_CHARACTERISTIC, so it wins for an identifier that appears in both lists.
            if (function.DefCharacteristic != null)
            {
                // Iterate each DEF_CHARACTERISTIC Identifier
                foreach (string identifier in function.DefCharacteristic.Value.Identifiers)
                {
                    // Does the ASAPDevice contain the given characteristic? True if yes!
                    if (device.Characteristics.TryGetValue(identifier, out characteristic))
                    {
                        // Reached this function in the search
                        ancestor = function;

                        // Begin building path
                        path = function.Name + PATH_DELIMITER + identifier;

                        // Prepend the parent functions
                        while (!string.IsNullOrWhiteSpace(ancestor.Parent) && device.Functions.TryGetValue(ancestor.Parent, out ancestor))
                        {
                            path = ancestor.Name + PATH_DELIMITER + path;
                        }

                        // Set the path of the given characteristic
                        characteristic.Path = path.Trim(PATH_DELIMETER_CHAR);
                    }
                }
            }

            if (function.RefCharacteristic != null)
            {
                // Iterate each REF_CHARACTERISTIC Identifier
                foreach (string identifier in function.RefCharacteristic.Value.Identifiers)
                {
                    // Does the ASAPDevice contain the given characteristic? True if yes!
                    if (device.Characteristics.TryGetValue(identifier, out characteristic))
                    {
                        // Reached this function in the search
                        ancestor = function;

                        // Begin building path
                        path = function.Name + PATH_DELIMITER + identifier;

                        // Prepend the parent functions
                        while (!string.IsNullOrWhiteSpace(ancestor.Parent) && device.Functions.TryGetValue(ancestor.Parent, out ancestor))
                        {
                            path = ancestor.Name + PATH_DELIMITER + path;
                        }

                        // Set the path of the given characteristic
                        characteristic.Path = path.Trim(PATH_DELIMETER_CHAR);
                    }
                }
            }
        }

        /// <summary>
        /// Serializes the ASAPDatabase by adding its properties to the provided info parameter.
        /// </summary>
        /// <param name="info">The info object used for serialzation.</param>
        /// <param name="context">The streaming context.</param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Serialize
            info.AddValue("ASAPVersion", ASAPVersion);
            info.AddValue("ASAPUpgradeVersion", ASAPUpgradeVersion);
            info.AddValue("ProjectName", ProjectName);
            info.AddValue("ProjectDescription", ProjectDescription);
            info.AddValue("ProjectNumber", ProjectNumber);
            info.AddValue("ProjectVersion", ProjectVersion);
            info.AddValue("ProjectComments", ProjectComments);

            info.AddValue("ProjectIncludeReferences", ProjectIncludeReferences);

            // The device dictionary is serialized with its contents, so ASAPDevice and everything
            // it holds must be serializable.
            info.AddValue("ASAPDevices", ASAPDevices);
            // Stores the field rather than SourceFilePath, so the real path is saved even when the
            // property would return "N/A".
            info.AddValue("SourceFilePath", mSourceFilePath);
            info.AddValue("LastSourceFileWriteTime", mLastSourceFileWriteTime);

            // The GUID is saved, so a deserialized copy keeps the identity of the database it came
            // from.
            info.AddValue("GUID", mGUID);
        }

        /// <summary>
        /// Disposes every device and then empties the dictionary, after which HasASAPDevices is
        /// false. The dictionary itself remains, so AddASAPDevice still works afterwards.
        /// </summary>
        public void Dispose()
        {
            foreach (ASAPDevice device in mASAPDevices.Values)
            {
                device.Dispose();
            }

            mASAPDevices.Clear();
        }
    }
}
