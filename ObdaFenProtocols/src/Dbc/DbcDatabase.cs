using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel;
using System.IO;
using System.Diagnostics;
using ObdaFen.Common.Interfaces;

namespace ObdaFen.Protocols.Dbc
{
    /// <summary>
    /// Messages are keyed by name, so the first loaded file that defines a name keeps it. Nodes,
    /// attribute definitions and unassociated attributes live in side lists that Clear empties
    /// together with the dictionary.
    /// </summary>
    public class DbcDatabase : Dictionary<string, DbcMessage>, INotifyPropertyChanged
    {
        /// <summary>
        /// Defines a reference to the global static database object that can be retrieved from any context.
        /// </summary>
        private static DbcDatabase mGlobalDatabase = null;

        /// <summary>
        /// Get a reference to the global database, or return a default database object and make it the global database.
        /// </summary>
        /// <returns>DbcDatabase class object initialized with any existing or default values.</returns>
        public static DbcDatabase GetGlobalDatabaseOrDefault()
        {
            // The instance is created lazily on the first call and then reused, so every caller
            // shares one database.
            if (mGlobalDatabase != null) return mGlobalDatabase;
            mGlobalDatabase = new DbcDatabase();
            return mGlobalDatabase;
        }

        /// <summary>
        /// Clear any existing global database.
        /// </summary>
        public static void ResetGlobalDatabase()
        {
            // The instance is emptied but kept, so references already handed out remain valid and
            // see an empty database.
            if (mGlobalDatabase != null)
                mGlobalDatabase.Clear();
        }

        /// <summary>
        /// Loads a global DBC database from any number of provided paths with .dbc file extension.
        /// </summary>
        /// <param name="paths">Array of paths Length must be equivalent to filters and searchOptions arrays.</param>
        /// <param name="filters">filters for a specified path.</param>
        /// <param name="searchOptions">Search options for files Length must be equivalent to paths and filters arrays.</param>
        /// <param name="logger">Logger to send any text or general status info to, typically a popup log window, can be null.</param>
        /// <returns>Returns true if all paths were traversed.</returns>
        public static bool LoadGlobalDatabase(string[] paths, string[] filters, bool[] searchOptions, ILogger logger)
        {
            try
            {
                // Mismatched lengths load nothing and return false. Null arrays throw, and the
                // catch below turns that into false.
                if (paths.Length == filters.Length && filters.Length == searchOptions.Length)
                {
                    // Create a references to the global database
                    DbcDatabase dbase = DbcDatabase.GetGlobalDatabaseOrDefault();

                    // Paths loop
                    for (int i = 0; i < paths.Length; i++)
                    {
                        // Generate a list of file names in the directory...
                        string[] fileNames = Directory.GetFiles(paths[i], filters[i], searchOptions[i] ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
                        // Traverse each file name
                        foreach (string filename in fileNames)
                        {
                            // LoadFile logs and swallows its own parse errors, so one bad file
                            // does not stop the loop. Errors that reach the catch come from
                            // Directory.GetFiles, such as a missing folder, and they skip the
                            // remaining paths but keep the files already loaded.
                            dbase.LoadFile(filename, logger);
                        }
                    }
                    // True means every path was listed, not that every file parsed.
                    return true;
                }
                return false;
            }
            catch (Exception x)
            {
                // The error is traced even when no logger is given.
                System.Diagnostics.Trace.TraceError(x.Message);
                if (logger != null)
                {
                    logger.WriteLine(x.Message);
                }
                return false;
            }
        }

        /// <summary>
        /// Raised only after a file has fully parsed and been registered. It is not raised for
        /// duplicates or failed files, and it fires before the LoadedFiles property change.
        /// </summary>
        public event EventHandler<EventArgs> FileLoaded;

        /// <summary>
        /// Loaded files observable collection.
        /// </summary>
        private ObservableCollection<DbcFile> mLoadedFiles;
        /// <summary>
        /// List of nodes that are defined and or contained in DBC files.
        /// </summary>
        private List<DbcNode> mNodes;
        /// <summary>
        /// Attribute definitions for dbc files.
        /// </summary>
        private List<DbcAttributeDefinition> mAttributeDefinitions;
        /// <summary>
        /// List of DbcAttribute classes that were pulled from a .dbc file.
        /// </summary>
        private List<DbcAttribute> mAttributes;

        /// <summary>
        /// Gets an enumerable for the dbc files loaded in the database.
        /// </summary>
        public IEnumerable<DbcFile> LoadedFiles { get { return mLoadedFiles.AsEnumerable(); } }
        /// <summary>
        /// Gets an enumerable for all the database attributes.
        /// </summary>
        public IEnumerable<DbcAttribute> Attributes { get { return this.mAttributes; } }
        /// <summary>
        /// Determines if the database has any attributes defined and cached.
        /// </summary>
        public Boolean HasAttributes { get { return this.mAttributes.Count > 0; } }
        /// <summary>
        /// Gets an enumerable for all the database attributes defintions.
        /// </summary>
        public IEnumerable<DbcAttributeDefinition> AttributeDefinitions { get { return this.mAttributeDefinitions; } }
        /// <summary>
        /// Determines if the database has any attributes defintions defined and cached.
        /// </summary>
        public Boolean HasAttributeDefinitions { get { return this.mAttributeDefinitions.Count > 0; } }
        /// <summary>
        /// Gets an enumerable for the nodes defined in the database.
        /// </summary>
        public IEnumerable<DbcNode> Nodes { get { return this.mNodes; } }
        /// <summary>
        /// Determines if the database has any nodes defined and cached.
        /// </summary>
        public Boolean HasNodes { get { return this.mNodes.Count > 0; } }

        /// <summary>
        /// Creates a new database for dbc files.
        /// </summary>
        public DbcDatabase()
        {
            // The Has* properties and LoadFile dereference these lists, so they must exist from
            // construction on.
            this.mLoadedFiles = new ObservableCollection<DbcFile>();
            this.mAttributeDefinitions = new List<DbcAttributeDefinition>();
            this.mAttributes = new List<DbcAttribute>();
            this.mNodes = new List<DbcNode>();
        }

        /// <summary>
        /// The change is only traced. The loaded content is not reparsed.
        /// </summary>
        private void OnDbcFileChanged(object sender, FileSystemEventArgs e)
        {
            System.Diagnostics.Trace.TraceInformation("{0} file has changed ({1})!\nLocated: {2}", e.Name, e.ChangeType, e.FullPath);
        }

        /// <summary>
        /// Clears the database and removes all registered files and messages.
        /// </summary>
        public new void Clear()
        {
            // Unregister the files...
            foreach (DbcFile file in this.mLoadedFiles)
            {
                // Unsubscribing before disposing keeps a disposed file from calling back into this
                // database.
                file.FileChanged -= OnDbcFileChanged;
                file.Dispose();
            }

            this.mLoadedFiles.Clear();
            this.mAttributeDefinitions.Clear();
            this.mAttributes.Clear();
            this.mNodes.Clear();
            // This method hides Dictionary.Clear rather than overriding it. A caller holding the
            // object as a Dictionary or IDictionary reaches only base.Clear, which leaves the
            // files and side lists in place.
            base.Clear();
        }
        /// <summary>
        /// Loads a .dbc file and parses its contents into the database.
        /// </summary>
        /// <param name="fileName">Full path to the .dbc file to load.</param>
        /// <param name="logger">Optional: Debug logging for database.</param>
        public void LoadFile(string fileName, ILogger logger = null)
        {
            // Ignore loading already loaded files...
            if (this.mLoadedFiles.FirstOrDefault(@file => @file.FullPath == fileName) != null)
            {
                // Duplicates are found by an exact, case-sensitive comparison between the stored
                // FileInfo.FullName and fileName as passed. A relative path or a path with
                // different casing therefore loads the same file again.
                if (logger != null)
                    logger.WriteLine("File {0} already exists in the database!", fileName);
            }
            else
            {
                // A failure anywhere below stops the rest of this file. The file is not
                // registered, and messages already added from it stay in the dictionary.
                try
                {
                    DbcMessageText dbcMessageText;

                    // Create a reference to our .dbc file.
                    DbcFile dbcFile = new DbcFile(fileName);

                    // Create a parser for the dbc file...
                    DbcParser dbcParser = new DbcParser(dbcFile);

                    if (logger != null)
                        logger.WriteLine("Parsing {0}...", Path.GetFileName(fileName));

                    // Load the contents of the .dbc file into the parser...
                    dbcParser.Load();

                    // Build a list of messages...
                    for (int i = 0; i < dbcParser.MessageCount; i++)
                    {
                        // Messages are added before attributes are parsed because
                        // DbcAttribute.Parse finds messages through Query on this dictionary.
                        dbcMessageText = dbcParser[i];
                        DbcMessage dbcMessage = DbcMessage.ParseDbcMessage(dbcMessageText.MessageText, this, dbcFile);
                        dbcMessage.Comment = dbcParser.GetMessageComment(dbcMessage.Identifier);

                        // Parse the signals contents...
                        for (int j = 0; j < dbcMessageText.Count; j++)
                        {
                            // Create a holder for the temporary signal
                            DbcSignal dbcSignal = DbcSignal.ParseDbcSignal(dbcMessageText[j], dbcMessage);
                            // Comments are looked up by the identifier and signal name the signal
                            // parser produced.
                            dbcSignal.Comment = dbcParser.GetSignalComment(dbcMessage.Identifier, dbcSignal.Name);

                            // Add the signal to the message...
                            dbcMessage.AddSignal(dbcSignal);
                        }

                        // Ensure message is not already defined...
                        if (!base.ContainsKey(dbcMessage.Name))
                        {
                            // Add message to the database.
                            base.Add(dbcMessage.Name, dbcMessage);
                        }
                        else
                        {
                            Trace.TraceWarning("Failed to add message {0} in {1} because it was already added to the database from {2}!",
                                dbcMessage.Name, dbcMessage.FileReference.Name, this[dbcMessage.Name].FileReference.Name);

                            // Log failures for the user...
                            if (logger != null)
                                logger.WriteLine("Failed to add message {0} in {1} because it was already added to the database from {2}!",
                                    dbcMessage.Name, dbcMessage.FileReference.Name, this[dbcMessage.Name].FileReference.Name);
                        }
                    }

                    // Build nodes
                    foreach (String nodeName in dbcParser.GetNodes())
                    {
                        // Nodes and definitions are built before the attribute pass because
                        // DbcAttribute.Parse resolves references from these lists. Nodes are
                        // appended without a duplicate check, so a node named in two files appears
                        // twice, and lookups by name find the first.
                        this.mNodes.Add(new DbcNode(nodeName, null));
                    }

                    // Build the attribute definitions cache
                    foreach (String attributeDef in dbcParser.GetAttributeDefinitions())
                    {
                        // Definitions from all files share one list. Lookups by name and
                        // association return the earliest loaded match.
                        this.mAttributeDefinitions.Add(DbcAttributeDefinition.Parse(this, attributeDef));
                    }

                    // Set the default values for each found definition
                    foreach (String defaultAttribute in dbcParser.GetDefaultAttributeValues())
                    {
                        // Get the attribute name and value to try to link to the cached defintion...
                        KeyValuePair<String, Object> namedValue = DbcAttributeDefinition.ParseDefaultAttribute(defaultAttribute);

                        // Find a matching attribute definition by name...
                        foreach (DbcAttributeDefinition definition in this.mAttributeDefinitions)
                        {
                            // Only the first definition with this name, of any association,
                            // receives the default.
                            if (definition.Name == namedValue.Key)
                            {
                                definition.DefaultValue = namedValue.Value;
                                break;
                            }
                        }
                    }

                    // Build the attributes cache
                    foreach (String attribute in dbcParser.GetAttributes())
                    {
                        // Attempt to parse the attribute from the line....
                        DbcAttribute dbcAttribute = DbcAttribute.Parse(attribute, this);

                        // Null means a signal attribute whose message or signal was not found. A
                        // node or message attribute whose target is missing comes back non-null
                        // with a Node or Message association, so it is neither cached here nor
                        // attached anywhere.
                        if (dbcAttribute == null)
                        {
                            // A reference could not be found for the attribute...
                            if (logger != null)
                                logger.WriteLine("WARNING: Attribute line \"{0}\" was ignored because a matching reference could not be found.", attribute);
                        }
                        else if (dbcAttribute.Association == AttributeAssociation.None)
                        {
                            // If not attributed to a node, message, or signal then cache it...
                            this.mAttributes.Add(dbcAttribute);
                        }
                    }

                    // The file is registered only after every section has parsed, so LoadedFiles
                    // never lists a file that failed.
                    dbcFile.FileChanged += OnDbcFileChanged;
                    this.mLoadedFiles.Add(dbcFile);

                    if (logger != null)
                        logger.WriteLine("{0} loaded successfully!", Path.GetFileName(fileName));

                    // Notify parents of loaded file
                    if (this.FileLoaded != null)
                        this.FileLoaded(this, EventArgs.Empty);

                    // This notifies bindings on LoadedFiles, which exposes the collection only as
                    // an IEnumerable.
                    this.UpdateProperty("LoadedFiles");
                }
                catch (Exception x)
                {
                    // Log errors for the user...
                    if (logger != null)
                        logger.WriteLine("FATAL ERROR: {0}", x.Message);
                }
            }
        }

        /// <summary>
        /// Queries the database for a message that has a certain name, could be optimized.
        /// </summary>
        /// <param name="name">Name of the message to query.</param>
        /// <param name="message">Message that was queried.</param>
        /// <param name="signals">Signals that were found in the message.</param>
        /// <returns>Returns true if a message was found.</returns>
        public bool Query(string name, out DbcMessage message, out DbcSignal[] signals)
        {
            // Message names are matched exactly and case-sensitively by the dictionary.
            if (this.TryGetValue(name, out message))
            {
                // The signals are copied into a new array, so callers may filter it without
                // touching the message.
                signals = message.Signals.ToArray();
                return true;
            }

            signals = null;
            message = null;
            return false;
        }

        /// <summary>
        /// Queries the database for a message that has a certain arbitration Id, could be optimized.
        /// </summary>
        /// <param name="identifier">Arbitration Id to query in the database.</param>
        /// <param name="message">Message that was queried, null if not found.</param>
        /// <returns>Returns true if a message was found.</returns>
        public bool Query(int identifier, out DbcMessage message)
        {
            // This is a linear scan. If two messages share an identifier, the first one in
            // enumeration order is returned. The identifier is compared as given, without masking.
            foreach (DbcMessage msg in this.Values)
            {
                if (msg.Identifier == identifier)
                {
                    message = msg;
                    return true;
                }
            }

            message = null;
            return false;
        }

        /// <summary>
        /// Queries the database for a message that has a certain name and a certain set of signal names. IgnoreCase indicates that the comparison is case insensitive.
        /// </summary>
        /// <param name="name">Message name will be compared to message names in the database.</param>
        /// <param name="signalNames">Signal names to be compared to signal names in the messages that are found.</param>
        /// <param name="message">Reference to the located massage.</param>
        /// <param name="signals">Reference to the located signals.</param>
        /// <param name="ignoreCase">Indicates that the comparison is case insignificant. Warning: Will be slower since we will have to compare both lowercase strings.</param>
        /// <returns>Returns true if a message and any desired signals are found.</returns>
        public bool Query(string name, string[] signalNames, out DbcMessage message, out DbcSignal[] signals, Boolean ignoreCase = true)
        {
            if (this.Query(name, out message, out signals))
            {
                // A null or empty signalNames keeps every signal of the message.
                if (signalNames != null && signalNames.Length > 0)
                {
                    if (ignoreCase)
                    {
                        signals = signals.Where(sig =>
                            {
                                // Both sides are lower-cased with the invariant culture, so the
                                // match does not depend on the current culture.
                                string lc = sig.Name.ToLowerInvariant();
                                foreach (string signalName in signalNames)
                                {
                                    if (signalName.ToLowerInvariant() == lc)
                                        return true;
                                }
                                return false;
                            }).ToArray();
                    }
                    else
                    {
                        // Without ignoreCase, names must match exactly, including case.
                        signals = signals.Where(sig => signalNames.Contains(sig.Name)).ToArray();
                    }
                }

                // A found message with no remaining signals returns false, but message stays set
                // for the caller.
                return (signals != null && signals.Length > 0);
            }
            return false;
        }

        /// <summary>
        /// Searches all loaded files and messages for attributes with matching names and values. The value requires an exact match.
        /// </summary>
        /// <param name="name">Attribute name to search for in all messages.</param>
        /// <param name="value">Attribute value to search for.</param>
        /// <param name="message">Message that is found or null if none found.</param>
        /// <returns>Returns true if the message is found.</returns>
        public Boolean QueryMessageByAttribute(string name, object value, out DbcMessage message)
        {
            // Find the first message with a matching attribute name and value...
            foreach (DbcMessage msg in this.Values)
            {
                // Object.Equals also requires the same runtime type. An attribute parsed as int 5
                // does not match a search for 5L or "5".
                if (msg.ContainsAttribute(name) && Object.Equals(msg.GetAttribute(name).Value, value))
                {
                    message = msg;
                    return true;
                }
            }

            message = null;
            return false;
        }

        /// <summary>
        /// Searches all loaded files and messages for signal attributes with matching name and values. The value requires an exact match.
        /// </summary>
        /// <param name="name">Attribute name to search for in all messages.</param>
        /// <param name="value">Attribute value to search for.</param>
        /// <param name="message">Message that is found or null if none found.</param>
        /// <param name="signals">Refernce to the signals that matched the queried attributes name and value.</param>
        /// <returns>Returns true if any signals are found.</returns>
        public Boolean QuerySignalByAttribute(string name, object value, out DbcMessage message, out DbcSignal[] signals)
        {
            // The list is never cleared between messages. This is harmless only because the loop
            // returns at the first message that has any matches.
            List<DbcSignal> sigs = new List<DbcSignal>();
            // Find the first message with a matching attribute name and value...
            foreach (DbcMessage msg in this.Values)
            {
                foreach (DbcSignal sig in msg)
                {
                    if (sig.ContainsAttribute(name) && Object.Equals(sig.GetAttribute(name).Value, value))
                    {
                        // Add to the list of signals
                        sigs.Add(sig);
                    }
                }
                // The search stops at the first message with a match, so matching signals in later
                // messages are not returned.
                if (sigs.Count > 0)
                {
                    message = msg;
                    signals = sigs.ToArray();
                    return true;
                }
            }

            message = null;
            signals = null;
            return false;
        }

        /// <summary>
        /// Notifies the parent of a property changed event.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Updates a property to the UI front end and notifies the parent of the change.
        /// </summary>
        /// <param name="propertyName">Name of the property that changed.</param>
        public void UpdateProperty(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
