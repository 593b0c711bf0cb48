/*
 * Builds CAN, serial and IP network objects on ServiceProvider.Singleton, creates or opens
 * settings against SID files or sealed .wstool tool documents, starts a trace log, and builds a
 * SID from a project file and an object file. The obsolete session helpers each open a serial
 * network with auto-detected baud rate and run one operation through a Session. They dispose that
 * session, which also disposes its network, and rethrow any exception the session stored in its
 * Exception property. Value, at the end, is an immutable record of a timestamp, an error message
 * and convertible data.
 */
using System;
using System.Collections.Generic;
using Obtanix.Tcp;
using Obtanix.Xcp;
using System.Xml;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool;
using Obtanix.DataAccess.Serialization;

namespace Obtanix.Automation
{
    public static class Tasks
    {
        /// <summary>
        /// Each network factory here passes ServiceProvider.Singleton instead of taking a provider
        /// from the caller.
        /// </summary>
        public static CanNetwork CreateCanNetwork(string adapterName, CanBaudRate baudRate)
        {
            return new CanNetwork(adapterName, baudRate, ServiceProvider.Singleton);
        }

        public static SerialNetwork CreateSerialNetwork(string portName, SerialBaudRate baudRate)
        {
            return new SerialNetwork(portName, baudRate, ServiceProvider.Singleton);
        }

        public static IpNetwork CreateIpNetwork()
        {
            return new IpNetwork(ServiceProvider.Singleton);
        }

        [Obsolete("This method is deprecated and will be removed in a future version.")]
        public static Session CreateSession(string networkName, string deviceId, string sidLocation, string password, int securityLevel)
        {
            // The network is owned by the session returned below; the caller never sees it
            // directly.
            SerialNetwork network = CreateSerialNetwork(networkName, SerialBaudRate.AutoDetection);
            try
            {
                Session session = network.CreateServlinkSession(sidLocation, password, securityLevel);
                // Ties the network's lifetime to the session: when the session raises Disposed,
                // the network is disposed too, so callers dispose only the session.
                session.Disposed = (s) => network.Dispose();
                return session;
            }
            catch
            {
                // No session exists yet to own the network, so it is disposed here before the
                // original exception is rethrown unchanged.
                network.Dispose();
                throw;
            }
        }

        [Obsolete("This method is deprecated and will be removed in a future version.")]
        public static void LoadSettings(string filePath, string networkName, string deviceId, string sidPath, bool strictCompatibility, string password, int securityLevel)
        {
            using (Session session = CreateSession(networkName, deviceId, sidPath, password, securityLevel))
            {
                session.LoadSettings(filePath, strictCompatibility);
                // A failure stored in session.Exception is thrown inside the using block, so the
                // session, and through its Disposed callback the network, is still disposed.
                if (session.Exception != null)
                {
                    throw session.Exception;
                }
            }
        }

        public static Settings CreateSettings(string sidSpecification, string sidFilePath)
        {
            // With an empty group list the Settings is built with no group descriptors.
            return CreateSettings(sidSpecification, sidFilePath, new string[] { });
        }

        public static Settings CreateSettings(string sidSpecification, string sidFilePath, string[] settingsGroupNames)
        {
            // Only the first compatible document is used, and sidFilePath may name either a plain
            // SID file or a .wstool document, as decided by GetSidDocumentProvider.
            var docs = GetSidDocumentProvider(sidFilePath).GetFirstCompatibleSidDocuments(new string[] { sidSpecification });
            if ((docs == null) || (docs.Count == 0))
            {
                throw new ArgumentException("No SID files that support the SID specification found");
            }
            else
            {
                List<GroupDescriptor> groupDescriptors = new List<GroupDescriptor>();
                // The outer loop follows the requested names, so the result keeps request order;
                // names are compared case-sensitively, unmatched names are skipped, and break
                // keeps the first group with that name. Example: requesting B, A, X against groups
                // A and B gives [B, A].
                foreach (string settingsGroupName in settingsGroupNames)
                {
                    foreach (GroupDescriptor groupDescriptor in docs[0].GroupDescriptors.Values)
                    {
                        if (groupDescriptor.Name.Equals(settingsGroupName))
                        {
                            groupDescriptors.Add(groupDescriptor);
                            break;
                        }
                    }
                }
                return new Settings(docs[0], groupDescriptors);
            }
        }

        /// <summary>
        /// Compatibility is tested by attempting to open the settings file against the SID; any
        /// exception during construction or disposal gives false and its message goes to the trace
        /// output.
        /// </summary>
        public static bool IsSettingsBasedOnSID(string settingsFilePath, string sidFilePath)
        {
            try
            {
                using (Obtanix.Sid.SidDocument sid = new Obtanix.Sid.SidDocument(sidFilePath))
                {
                    // The empty block just constructs the Settings and disposes it at once.
                    using (Settings setting = new Settings(settingsFilePath, sid))
                    {
                    }
                }
                return true;
            }
            catch (Exception exp)
            {
                System.Diagnostics.Trace.WriteLine("AreCompatible error: " + exp.Message);
                return false;
            }
        }

        public static Settings OpenSettings(string settingsFilePath, string sidFilePath)
        {
            // Unlike IsSettingsBasedOnSID, both the SidDocument and the Settings stay open for the
            // caller.
            return new Settings(settingsFilePath, new Obtanix.Sid.SidDocument(sidFilePath));
        }

        public static void StartTraceLog(string fullLogFileName)
        {
            try
            {
                // FileMode.Create truncates an existing log, and FileShare.Read lets others read
                // it while this process writes; a second writer gets an IOException, reported
                // below as a general Exception without the original as its inner exception.
                System.IO.FileStream logFile = new System.IO.FileStream(fullLogFileName, System.IO.FileMode.Create,
                    System.IO.FileAccess.Write, System.IO.FileShare.Read);
                System.Diagnostics.Trace.Listeners.Add(new ToolKit.ToolKitDiagnosticTraceListner(logFile));
            }
            catch (System.IO.IOException)
            {
                throw new Exception("The trace log is already in use or there was an error creating the log. " +
                    "This automation instance will not write to the log.");
            }
            // Reached only after the listener was added; AutoFlush flushes every Trace write
            // straight to the listeners.
            System.Diagnostics.Trace.AutoFlush = true;
        }

        [Obsolete("This method is deprecated and will be removed in a future version.")]
        public static void SaveSettings(string filePath, string networkName, string deviceId, string sidPath, string[] settingsGroupNames, string password, int securityLevel, string notes)
        {
            using (Session session = CreateSession(networkName, deviceId, sidPath, password, securityLevel))
            {
                // Same pattern as LoadSettings: a failure stored in session.Exception is thrown
                // while the session is still being disposed by the using block.
                session.SaveSettings(filePath, settingsGroupNames, notes);
                if (session.Exception != null)
                {
                    throw session.Exception;
                }
            }
        }

        [Obsolete("This method is deprecated and will be removed in a future version.")]
        public static void LoadApplication(string filePath, string networkName, string deviceId, ISecurityPasswordProvider securityPasswordProvider)
        {
            using (SerialNetwork network = CreateSerialNetwork(networkName, SerialBaudRate.AutoDetection))
            {
                // The cast types the null argument as Action<Progress>, so no progress callback is
                // passed.
                network.ProgramDeviceServlink(filePath, securityPasswordProvider, (Action<Progress>)null);
            }
        }

        [Obsolete("This method is deprecated and will be removed in a future version.")]
        public static bool DeviceSettingsMatch(string filePath, string networkName, string deviceId,
            string sidPath, string[] settingsGroupNames, string password, int securityLevel)
        {
            Session session = CreateSession(networkName, deviceId, sidPath, password, securityLevel);
            using (session)
            {
                // The match result is returned only when the session recorded no exception.
                bool match = session.DeviceSettingsMatch(filePath, settingsGroupNames);
                if (session.Exception != null)
                {
                    throw session.Exception;
                }
                else
                {
                    return match;
                }
            }
        }

        [Obsolete("This method is deprecated and will be removed in a future version.")]
        public static XmlDocument CreateToolSpecification(string toolPath)
        {
            ToolKit.ToolSpecification.ToolSpecificationGenerator generator =
                new ToolKit.ToolSpecification.ToolSpecificationGenerator(new System.IO.FileStream(toolPath, System.IO.FileMode.Open, System.IO.FileAccess.Read), toolPath);
            // Generate has to run before ToolSpecification is read.
            generator.Generate();
            return generator.ToolSpecification;
        }


        public static ICollection<string> BuildSid(string projectFilePath, string objectFilePath, bool saveProjectChanges)
        {
            // This list is handed to SidProjectDocument.Create and returned as a read-only wrapper
            // once the SID file is written.
            List<string> diagnostics = new List<string>();
            try
            {
                Obtanix.SidBuilder.SidProjectDocument project = 
                    Obtanix.SidBuilder.SidProjectDocument.Create(projectFilePath, objectFilePath, diagnostics);
                // If the object file changed the project, the SID is written only after the
                // project is saved; with saveProjectChanges false an exception is thrown instead.
                if (project.HasChanged)
                {
                    if (saveProjectChanges)
                    {
                        project.Save();
                    }
                    else
                    {
                        throw new System.Exception("The object file caused changes to the SID project that need to be reviewed " +
                            "and saved before a SID is built.  Open and save the project manually.");
                    }
                }
                project.WriteToSidFile();
                return diagnostics.AsReadOnly();
            }
            catch (System.Exception ex)
            {
                // Every failure, including the unsaved-changes one above, is rewrapped with both
                // paths and the original message, keeping the original as the inner exception.
                throw new Exception(string.Format("Failed to create SID using projectFile={0}; " +
                    "objectFile={1}.  {2}", projectFilePath, objectFilePath, ex.Message), ex);
            }
        }

        private static ISidDocumentProvider GetSidDocumentProvider(string sidFilePath)
        {
            //FB 73671 allow wstool files as valid SidFile
            if (!System.IO.Path.HasExtension(sidFilePath) || !System.IO.Path.GetExtension(sidFilePath).Equals(".wstool"))
            {
                // Path.GetExtension includes the leading dot and the comparison is case-sensitive,
                // so "a.wstool" takes the sealed-tool branch while "a.WSTOOL" or a path with no
                // extension becomes a file store holding just that path.
                return new Obtanix.ToolKit.SidSelection.SidFileStore(null, new string[] { sidFilePath });
            }
            else
            {
                // The existence check applies only to the .wstool branch.
                if (!System.IO.File.Exists(sidFilePath))
                {
                    throw new ArgumentException("Invalid file path");
                }
                // The document is named after the file name without its extension, and each
                // serialization version gets its own binder and context from the two factories.
                return Obtanix.ToolKit.Tool.SealedToolDocument.Open(sidFilePath, System.IO.Path.GetFileNameWithoutExtension(sidFilePath),
                                  version => new ToolKit.Tool.Serialization.LegacySerializationBinder(version),
                              version => new DocumentSerializationContext(version));
            }
        }
    }

    /// <summary>
    /// Class will be used to store Parameter Values.
    /// </summary>    
    public class Value : IValue
    {
        private readonly DateTime _timeStamp;
        private readonly string _errorMessage;
        private readonly IConvertible _value;
        /// <summary>
        /// No argument is checked, so any of them may be null.
        /// </summary>
        public Value(DateTime timeStamp, string errorMessage, IConvertible value) 
        {
            _timeStamp = timeStamp;
            _errorMessage = errorMessage;
            _value = value;
        }

        public DateTime TimeStamp
        {
            get { return _timeStamp; }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
        }

        public IConvertible Data
        {
            get { return _value; }
        }

        public override string ToString()
        {
            // Null data gives an empty string instead of a null reference.
            if (_value == null)
            {
                return string.Empty;
            }
            return _value.ToString();
        }
    }
}
