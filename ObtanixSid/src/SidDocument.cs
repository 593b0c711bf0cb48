/*
 * Loads a SID definition from a file or a stream, decompressing gzip content on the fly when the
 * stream reports that format, and exposes the definition as descriptor collections. Parsing is
 * lazy and runs in two stages. The first access to an attribute property reads the XML declaration
 * and the whole root element into memory, checks the schema version and closes the reader. The
 * first access to a collection property walks the root's children, sends each element to a parser
 * that fills shared tables, then runs cross-reference checks in a fixed order that may drop,
 * rewrite or reject entries. Two parsed documents can then be compared, with removed, added and
 * changed parameters reported through a callback.
 */
using Obtanix.Sid.Descriptors;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml;
using Obtanix.Utility;
using System.Diagnostics;

namespace Obtanix.Sid
{
    /// <summary>
    /// Holds one parsed SID. Equality and hash code come from the SID attributes alone, and
    /// disposing closes the XML reader. Most members call ParseDescriptors first, so the first such
    /// access can throw a FormatException for malformed content.
    /// </summary>
    public class SidDocument : ISidDocument, IDisposable
    {
        #region Public Fields
        /// <summary>
        /// The default maximum percentage changed.
        /// </summary>
        public const uint DefaultMaximumPercentageChanged = 10;

        /// <summary>
        /// A collection of SID versions at which we can support.
        /// </summary>
        public static readonly IReadOnlyCollection<Int32> SupportedSidVersions = new List<int>
        {
            2,
            3,
            4,
            5,
            6,
            7,
            8,
            9,
            10,
            11,
            12,
            13,
            14,
            15,
            16,
            17,
            18,
            19,
            20,
            21,
            22,
        }.AsReadOnly();

        /// <summary>
        /// The name used for the Prepare function of the NonVolatileGroup protocol.
        /// </summary>
        public const string NonVolatilePrepareProtocolFunctionName = "PrepareValues";
        #endregion

        #region Private Fields
        /// <summary>
        /// Lookup table descriptors keyed by name. Filled by top-level LookupTable elements and by
        /// namespaces, then pruned by ValidateLookupTableDependencies.
        /// </summary>
        private Hashtable _lookupTableDescriptors;
        /// <summary>
        /// Array descriptors keyed by name. The namespace, data item and lookup table parsers all
        /// add to it, and every reader in this class treats its values as ParameterDescriptor.
        /// </summary>
        private Hashtable _arrayDescriptors;
        /// <summary>
        /// Plain parameter descriptors keyed by ParameterName. After the element walk, entries with
        /// invalid dependencies are removed, and computed entries or their base parameters may have
        /// their initial values rewritten.
        /// </summary>
        private Hashtable _parameterDescriptors;
        /// <summary>
        /// Constant descriptors, filled from top-level Constant elements and from namespaces.
        /// </summary>
        private Hashtable _constantDescriptors;
        /// <summary>
        /// Passed to the parsers of namespaces, data items, enumerations, momentary functions,
        /// events, logic managers and structures, and not exposed through any public property.
        /// </summary>
        private Hashtable _enumerationDescriptors;
        /// <summary>
        /// Structure type definitions keyed by a string. Unlike the table below, these are types,
        /// not parameter instances, and StructureItem parsing receives them alongside its own
        /// table.
        /// </summary>
        private Dictionary<String, StructureDescriptor> _structureDescriptors;

        /// <summary>
        /// Structure instances keyed by ParameterName. They take part in Settings, in the
        /// default-values check and in document comparison alongside the other parameter kinds.
        /// Because this is a generic Dictionary, callers test ContainsKey before indexing.
        /// </summary>
        private Dictionary<ParameterName, StructureParameterDescriptor>
            _structureParameterDescriptors;
        /// <summary>
        /// Group descriptors. A non-empty table makes SupportsGroups true, and that feeds
        /// EnforceStrictSettingsConversion.
        /// </summary>
        private Hashtable _groupDescriptors;
        /// <summary>
        /// Functions of every kind share one table keyed by ParameterName: plain, legacy, momentary
        /// and the settings pre-load and post-load functions. The runtime class of the entry named
        /// SaveValues decides the non-volatile protocol.
        /// </summary>
        private Hashtable _functionDescriptors;
        /// <summary>
        /// Created as HybridDictionary, like the two tables below, which switches from a list to a
        /// hashtable as it grows.
        /// </summary>
        private IDictionary _eventStatusDescriptors;
        private IDictionary _bitVectorEventDescriptors;
        /// <summary>
        /// Logic manager descriptors. Settings and the default-values check include every one of
        /// them without an IsSetting filter.
        /// </summary>
        private IDictionary _logicMgrDescriptors;
        /// <summary>
        /// Set by ParseSidAttributes. Null means the attribute stage has not run yet.
        /// </summary>
        private SidAttributesDescriptor _sidAttributes;
        /// <summary>
        /// Set by whichever security protocol element comes last in the file. It stays null when
        /// the file has none, and then both security support flags read false.
        /// </summary>
        private SecurityDescriptor _securityDescriptor;
        /// <summary>
        /// Starts as None. ParseNonVolatileProtocol sets it from the file, and
        /// ValidateNonVolatileProtocol may then refine it from the SaveValues command and function.
        /// </summary>
        private NonVolatileProtocolType _nonVolatileProtocol = NonVolatileProtocolType.None;
        /// <summary>
        /// Command security levels. Commands/Command entries are appended to the current list, and
        /// a CommandSecurityLevels element replaces the field with a new list. The
        /// SecurityDescriptor constructor receives whichever list object exists when its element is
        /// reached.
        /// </summary>
        private List<CommandSecurityLevelDescriptor> _commandSecurityLevelDescriptors = new List<CommandSecurityLevelDescriptor>();
        /// <summary>
        /// Defaults to true when no SettingsPolicies element sets AllowGroupCombinations.
        /// </summary>
        private bool _allowSettingsGroupCombinations = true;
        /// <summary>
        /// Both flags default to false. EnforceStrictSettingsConversion also derives strictness
        /// from groups and partial creation, not from this field alone.
        /// </summary>
        private bool _enforceStrictSettingsConversion;
        private bool _allowPartialSettingsCreation;
        /// <summary>
        /// After a successful SettingsPolicies parse, the pre-load and post-load functions are
        /// either both set or both null.
        /// </summary>
        private FunctionDescriptor _preSettingsLoadFunction;
        private FunctionDescriptor _postSettingsLoadFunction;
        /// <summary>
        /// Directory of the SID file, handed to SecurityDescriptor during content parsing. It stays
        /// empty when the document is built from a stream.
        /// </summary>
        private string _securityDllDirectory = String.Empty;
        /// <summary>
        /// Root element read whole into memory by ParseSidAttributes. ParseContent walks its
        /// children after the reader has been closed.
        /// </summary>
        private XmlNode _serviceIntDefNode;
        /// <summary>
        /// Only used to read the declaration and the root element, and closed once that is done.
        /// </summary>
        private XmlTextReader _xmlReader;
        /// <summary>
        /// Created with the document so it is never null. CommunicationProperties parsing fills it,
        /// and each security descriptor receives it, whatever order those elements appear in.
        /// </summary>
        private XcpApplicationProtocolConfiguration _xcpApplicationProtocolConfiguration
            = new XcpApplicationProtocolConfiguration();
        /// <summary>
        /// Set at the start of ParseDescriptors, so content is parsed at most once, even when that
        /// parse throws.
        /// </summary>
        private bool _contentHasBeenParsed;
        #endregion Private Fields

        #region Public Properties
        /// <summary>
        /// Gets the name used for the Save Values function.
        /// </summary>
        /// <value>The name used for the Save Values function.</value>
        public String NonVolatileSaveProtocolFunctionName { get; private set; }
            = "SaveValues";

        #endregion
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the SidDocument class.
        /// </summary>
        /// <param name="inStream">
        /// The in Stream.
        /// </param>
        public SidDocument(Stream inStream)
        {
            // Stream-based construction leaves the security directory empty, so SecurityDescriptor
            // receives String.Empty.
            InitializeXMLReader(inStream);
        }

        /// <summary>
        /// Initializes a new instance of the SidDocument class.
        /// </summary>
        public SidDocument(String sidFilePath)
        {
            // Path.GetDirectoryName returns the folder part of the path, for example dir for
            // dir\app.sid. It is only used later, when a security protocol element is parsed.
            _securityDllDirectory = Path.GetDirectoryName(sidFilePath);
            Stream inStream = null;

            // If opening the file or creating the reader fails, the file stream is closed so the
            // handle is released, and the exception is passed on to the caller.
            try
            {
                inStream
                    = new FileStream(
                        sidFilePath,
                        FileMode.Open,
                        FileAccess.Read);

                // On success the stream is not kept in a field. It lives on inside the reader
                // chain built by InitializeXMLReader.
                InitializeXMLReader(inStream);
            }
            catch (Exception e)
            {
                // inStream stays null when the FileStream constructor itself throws, so there is
                // nothing to close then.
                if (inStream != null)
                {
                    inStream.Close();
                }

                throw e;
            }
        }
        /// <summary>
        /// Closing an XmlTextReader built on a stream also closes that stream. The parsed
        /// descriptor tables are held in memory and stay readable after disposal.
        /// </summary>
        public void Dispose()
        {
            if (_xmlReader != null)
            {
                _xmlReader.Close();
            }
        }
        #endregion

        /// <summary>
        /// Initializes the XML reader.
        /// </summary>
        /// <param name="inStream">The stream being used to hold the deciphered contents
        /// of the Service Information Definition</param>
        private void InitializeXMLReader(Stream inStream)
        {
            // Any failure while detecting the format or creating the reader is traced, then
            // rethrown by the bare throw, which keeps its original stack trace.
            try
            {
                // Construction errors are traced and then passed on to the caller.
                var sidStream = GetSidStream(inStream);
                // The reader pulls either from the decompressing stream or from the rewound
                // original stream, whichever GetSidStream returned.
                _xmlReader = new XmlTextReader(sidStream);
                // Whitespace nodes are dropped so that child-node walks see only elements.
                // ParseCommands in particular rejects any child whose name it does not recognise.
                _xmlReader.WhitespaceHandling = WhitespaceHandling.None;
            }
            catch (Exception e)
            {
                // The message goes to the trace listeners before the exception propagates, because
                // callers may not log it.
                Trace.WriteLine("Error initializing SID document. " + e.Message);
                throw;
            }
        }

        /// <summary>
        /// Gets the sid stream.
        /// </summary>
        /// <param name="encodedStream">
        /// The encoded stream.
        /// </param>
        /// <returns>
        /// The <see cref="System.IO.Stream"/>.
        /// </returns>
        private Stream GetSidStream(Stream encodedStream)
        {
            // Both wrappers are declared outside the try so they can be closed if format detection
            // fails part way.
            GZipStream gzipStream = null;
            FormattedStream gzipFormatStream = null;

            try
            {
                gzipFormatStream
                    = new FormattedStream(encodedStream);

                // The gzip stream is created before the format is known, but it is only handed out
                // when FormatType reports GZip.
                gzipStream = new GZipStream(gzipFormatStream, CompressionMode.Decompress);

                // Gzip content is decompressed lazily as the XML reader pulls bytes through the
                // gzip stream and the formatted stream.
                if (gzipFormatStream.FormatType == FormattedContentType.GZip)
                {
                    return gzipStream;
                }
                else
                {
                    // Rewinding to 0 lets the XML reader start from the first byte of plain
                    // content. Setting Position needs a seekable stream, and a non-seekable one
                    // throws NotSupportedException here.
                    encodedStream.Position = 0;
                    return encodedStream;
                }
            }
            catch (Exception ex)
            {
                // On failure both wrappers are closed before rethrowing. Closing a GZipStream
                // built without leaveOpen also closes the stream beneath it.
                if (gzipStream != null)
                {
                    gzipStream.Close();
                }

                if (gzipFormatStream != null)
                {
                    gzipFormatStream.Close();
                }

                throw ex;
            }
        }
        #region Class Properties
        /// <summary>
        /// Gets the SID attributes descriptor.
        /// </summary>
        private SidAttributesDescriptor SidAttributes 
        {
            get
            {
                // The first access runs ParseSidAttributes, which reads from the XML reader and
                // then closes it. Later accesses return the cached descriptor.
                if (_sidAttributes == null)
                {
                    ParseSidAttributes();
                }

                return _sidAttributes;    
            }
        }
        /// <summary>
        /// Gets the specification.
        /// </summary>
        public string Specification
        {
            get
            {
                // Like the other attribute-backed properties, this needs only the root element,
                // not the full content parse.
                return SidAttributes.Specification;
            }
        }

        /// <summary>
        /// Gets the application's identifier.
        /// </summary>
        public ApplicationIdentifier Identifier
        {
            get
            {
                return SidAttributes.Identifier;
            }
        }

        /// <summary>
        /// Gets the identifier address.
        /// </summary>
        public uint? IdentifierAddress
        {
            get
            {
                return SidAttributes.IdentifierAddress;
            }
        }

        /// <summary>
        /// Gets the schema version.
        /// </summary>
        /// <value>
        /// The schema version for the associated SID file.
        /// </value>
        public int SchemaVersion
        {
            get
            {
                // Once attribute parsing has succeeded, this is one of SupportedSidVersions, 2
                // through 22, because ParseSidAttributes rejects any other value.
                return SidAttributes.SchemaVersion;
            }
        }

        /// <summary>
        /// Gets the application description.
        /// </summary>
        public string ApplicationDescription
        {
            get
            {
                // When the file gives no description, the identifier's string form is returned
                // instead.
                if (SidAttributes.ApplicationDescription != null)
                {
                    return SidAttributes.ApplicationDescription;
                }

                return SidAttributes.Identifier.ToString();
            }
        }

        /// <summary>
        /// Gets the size of the handles reported back in statistics or event notifications.
        /// </summary>
        /// <value>
        /// The size of the handle.
        /// </value>
        public int HandleSize
        {
            get
            {
                // Size of handles in statistics and event notifications, as read from the root
                // element.
                return SidAttributes.HandleSize;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is most significant byte first.
        /// </summary>
        public bool IsMostSignificantByteFirst
        {
            get 
            {
                // Byte order flag taken from the SID attributes, not from the host platform.
                return SidAttributes.IsMostSignificantByteFirst;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is strict specification compatibility.
        /// </summary>
        public bool StrictSpecificationCompatibility
        {
            get
            {
                // When true, ParseSettingsPolicies also forces strict settings conversion,
                // provided the file has a SettingsPolicies element.
                return SidAttributes.StrictSpecificationCompatibility;
            }
        }

        public NonVolatileProtocolType NonVolatileProtocol
        {
            get
            {
                // Reading forces the full content parse, but the setter does not. A value assigned
                // before the first read can therefore be replaced by what ParseContent derives
                // from the file.
                ParseDescriptors();
                return _nonVolatileProtocol;
            }
            
            set
            {
                // Assigned directly, with no validation against the function table.
                _nonVolatileProtocol = value;
            }
        }

        public XcpApplicationProtocolConfiguration XcpApplicationProtocolConfiguration
        {
            get
            {
                // Returns the single instance created with the document and filled during content
                // parsing.
                ParseDescriptors();
                return _xcpApplicationProtocolConfiguration;
            }
        }

        public bool AllowSettingsGroupCombinations
        {
            get
            {
                // True unless a SettingsPolicies element sets AllowGroupCombinations to false.
                ParseDescriptors();
                return _allowSettingsGroupCombinations;
            }
        }

        public bool AllowPartialSettingsCreation
        {
            get
            {
                ParseDescriptors();
                // Only a SettingsPolicies AllowPartial attribute can make this true.
                return _allowPartialSettingsCreation;
            }
        }

        public bool EnforceStrictSettingsConversion
        {
            get
            {
                // Strictness comes either from the StrictConversion flag, which strict
                // specification compatibility also sets, or from having groups without partial
                // creation. Example: no SettingsPolicies element and one Group element give false
                // || (true && !false), which is true.
                ParseDescriptors();
                return _enforceStrictSettingsConversion ||
                    (SupportsGroups && !AllowPartialSettingsCreation);
            }
        }

        public FunctionDescriptor PreSettingsLoadFunction
        {
            get
            {
                // Reads the field without calling ParseDescriptors, so it stays null until some
                // other member has triggered the content parse.
                return _preSettingsLoadFunction;
            }
        }

        public FunctionDescriptor PostSettingsLoadFunction
        {
            get
            {
                // Same as the pre-load function: it does not start parsing and is null until
                // content has been parsed.
                return _postSettingsLoadFunction;
            }
        }

        public bool AllowSettingsCreationFromDefaultValues
        {
            get
            {
                // Partial creation short-circuits the per-descriptor check. Otherwise every
                // setting must support creation from default values.
                ParseDescriptors();
                return AllowPartialSettingsCreation || CanCreateAllSettingsFromDefaultValues;
            }
        }

        private bool CanCreateAllSettingsFromDefaultValues
        {
            get
            {
                // Each category is checked in turn, and the first failing one returns false. All
                // is true on an empty sequence, so a kind with no settings passes its step, and a
                // document with no settings at all yields true. Derived parameters are left out of
                // the first check, and logic managers are checked with no IsSetting filter.
                if (ParameterDescriptors.Values.Cast<ParameterDescriptor>()
                .Where(paramDesc => paramDesc.IsSetting && !paramDesc.IsDerived)
                .All(paramDesc => paramDesc.AllowSettingsCreationFromDefaultValues))
                {
                    if (ArrayDescriptors.Values.Cast<ParameterDescriptor>()
                        .Where(arrayDesc => arrayDesc.IsSetting)
                        .All(arrayDesc => arrayDesc.AllowSettingsCreationFromDefaultValues))
                    {
                        if (LookupTableDescriptors.Values.Cast<LookupTableDescriptor>()
                            .Where(arrayDesc => arrayDesc.IsSetting)
                            .All(lookupTableDesc => lookupTableDesc.AllowSettingsCreationFromDefaultValues))
                        {
                            if (LogicManagerDescriptors.Values.Cast<LogicManagerDescriptor>()
                                .All(logicMgrDesc => logicMgrDesc.AllowSettingsCreationFromDefaultValues))
                            {
                                if (StructureParameterDescriptors.Values.Cast<StructureParameterDescriptor>()
                                    .Where(structureDesc => structureDesc.IsSetting)
                                    .All(structureDesc => structureDesc.AllowSettingsCreationFromDefaultValues))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }

                return false;
            }
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the lookup table descriptors.
        /// </summary>
        public IDictionary LookupTableDescriptors
        {
            get
            {
                // Like the other collection properties, this forces the one-time content parse.
                // After a successful parse the collection is never null, because ParseContent
                // creates every table before reading any element.
                ParseDescriptors();

                return _lookupTableDescriptors;
            }
        }

        /// <summary>
        /// Gets the array descriptors.
        /// </summary>
        public IDictionary ArrayDescriptors
        {
            get
            {
                // Array values are ParameterDescriptor instances, which is how the rest of the
                // class casts them.
                ParseDescriptors();

                return _arrayDescriptors;
            }
        }

        /// <summary>
        /// Gets the parameter array descriptors.
        /// </summary>
        public IDictionary ParameterDescriptors
        {
            get
            {
                ParseDescriptors();

                return _parameterDescriptors;
            }
        }

        /// <summary>
        /// Gets the constant descriptors.
        /// </summary>
        public IDictionary ConstantDescriptors
        {
            get
            {
                // Contains both top-level constants and those declared in namespaces.
                ParseDescriptors();

                return _constantDescriptors;
            }
        }

        /// <summary>
        /// Gets all settings from the SID document.
        /// </summary>
        public IEnumerable<IParameterDescriptor> Settings
        {
            get
            {
                // Combines structure items, parameters, arrays and lookup tables flagged IsSetting
                // with every logic manager. Union drops items that are equal under default
                // equality. It returns a deferred query over the dictionaries read here, evaluated
                // each time it is enumerated.
                return
                    StructureParameterDescriptors.Values.Cast<StructureParameterDescriptor>()
                        .Where(strucDesc => strucDesc.IsSetting)
                        .Union(
                        ParameterDescriptors.Values.Cast<ParameterDescriptor>()
                        .Where(paramDesc => paramDesc.IsSetting).Cast<IParameterDescriptor>())
                    .Union(
                        ArrayDescriptors.Values.Cast<ParameterDescriptor>()
                        .Where(arrayDesc => arrayDesc.IsSetting).Cast<IParameterDescriptor>())
                    .Union(
                        LookupTableDescriptors.Values.Cast<LookupTableDescriptor>()
                        .Where(lookupDesc => lookupDesc.IsSetting).Cast<IParameterDescriptor>())
                    .Union(LogicManagerDescriptors.Values.Cast<LogicManagerDescriptor>().Cast<IParameterDescriptor>());
            }
        }

        /// <summary>
        /// Gets the security descriptor.
        /// </summary>
        public SecurityDescriptor SecurityDescriptor
        {
            get
            {
                ParseDescriptors();

                // Null when the file has no security protocol element.
                return _securityDescriptor;
            }
        }

        /// <summary>
        /// Gets the command security level descriptors.
        /// </summary>
        public List<CommandSecurityLevelDescriptor> CommandSecurityLevelDescriptors
        {
            get
            {
                // When a security protocol element was parsed, that descriptor's list is returned
                // instead of the document's own. Reading SecurityDescriptor here also forces the
                // content parse.
                var securityDescriptor = SecurityDescriptor;
                return securityDescriptor != null
                    ? securityDescriptor.CommandSecurityLevelDescriptors
                    : _commandSecurityLevelDescriptors;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the control application supports SERVLINK based security.
        /// </summary>
        /// <value>
        /// <c>True</c> if control application supports SERVLINK based security; otherwise, <c>false</c>.
        /// </value>
        public bool SupportsServlinkSecurity
        {
            get
            {
                // False when no security protocol element was found. Otherwise the security
                // descriptor decides.
                return this.SecurityDescriptor != null
                       && this.SecurityDescriptor.SupportsServlinkSecurity;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the control applicaiotn supports XCP based security.
        /// </summary>
        /// <value>
        /// <c>True</c> if control application supports XCP based security; otherwise, <c>false</c>.
        /// </value>
        public bool SupportsXcpSecurity
        {
            get
            {
                // Same null guard as the SERVLINK flag.
                return this.SecurityDescriptor != null
                       && this.SecurityDescriptor.SupportsXcpSecurity;
            }
        }

        public IDictionary GroupDescriptors
        {
            get
            {
                ParseDescriptors();
                return _groupDescriptors;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance supports groups.
        /// </summary>
        public bool SupportsGroups
        {
            get
            {
                ParseDescriptors();

                // The null check matters when the one-time parse stopped before ParseContent
                // created the table. A later call then returns without reparsing.
                return _groupDescriptors != null && _groupDescriptors.Count > 0;
            }
        }


        /// <summary>
        /// Delegate functions that can be executed through the hmi. Such functions include Setpoint, Lock I/O, Save Values, etc
        /// </summary>
        public IDictionary FunctionDescriptors
        {
            get
            {
                // Includes the settings pre-load and post-load functions registered by
                // ParseSettingsPolicies, not only Function elements.
                ParseDescriptors();
                return _functionDescriptors;
            }
        }

        /// <summary>
        /// These are the definitions of the actual notification events that can be triggered.
        /// This is really nothing more than the name of the event.
        /// </summary>
        public IDictionary EventStatusDescriptors
        {
            get
            {
                ParseDescriptors();
                // Filled by top-level EventStatus elements and by namespaces.
                return _eventStatusDescriptors;
            }
        }

        /// <summary>
        /// These are the definitions of the bit vector event that can be triggered.
        /// This is really nothing more than the name of the events.
        /// </summary>
        public IDictionary BitVectorEventDescriptors
        {
            get
            {
                ParseDescriptors();
                // Filled only through namespace parsing, since no top-level element is dispatched
                // here.
                return _bitVectorEventDescriptors;
            }
        }

        /// <summary>
        /// StateInfo for the SAVE VALUES Command.
        /// This function is used to retreive the SAVE VALUES command
        /// </summary>
        public IFunctionDescriptor NonVolatileGroupSaveFunction
        {
            get
            {
                ParseDescriptors();
                // Looks up the function named SaveValues. A Hashtable indexer returns null for an
                // absent key, so this is null when the file defines no such function.
                return (IFunctionDescriptor)_functionDescriptors[
                    new ParameterName(NonVolatileSaveProtocolFunctionName)];
            }
        }

        /// <summary>
        /// StateInfo for the Prepare For Saving Command.
        /// This function is used to retreive the PrepareValues command.
        /// </summary>
        public Descriptors.FunctionDescriptor NonVolatileGroupPrepareFunction
        {
            get
            {
                ParseDescriptors();
                // Same lookup for the PrepareValues function, cast to the concrete
                // FunctionDescriptor type.
                return (FunctionDescriptor)_functionDescriptors[
                    new ParameterName(NonVolatilePrepareProtocolFunctionName)];
            }
        }

        /// <summary>
        /// Gets the structure parameter descriptors.
        /// </summary>
        /// <value>The structure parameter descriptors.</value>
        public Dictionary<ParameterName, StructureParameterDescriptor> StructureParameterDescriptors
        {
            get
            {
                // As a generic Dictionary, its indexer throws KeyNotFoundException for an absent
                // key, unlike the Hashtable-backed collections.
                ParseDescriptors();

                return _structureParameterDescriptors;
            }
        }

        /// <summary>
        /// Gets the non volatile group descriptorIds.
        /// </summary>
        public uint[] NonVolatileGroupIds
        {
            get
            {
                // Collects each distinct group id, parameters first and then arrays, in first-seen
                // order within each table's enumeration order. Every parameter counts, not only
                // settings. Example: parameters enumerating with ids 1, 2, 1 and one array with id
                // 3 give [1, 2, 3].
                var ids = new List<uint>();

                foreach (ParameterDescriptor parameter in ParameterDescriptors.Values)
                {
                    if (!ids.Contains(parameter.NonVolatileGroupId))
                    {
                        ids.Add(parameter.NonVolatileGroupId);
                    }
                }

                foreach (ParameterDescriptor parameter in ArrayDescriptors.Values)
                {
                    if (!ids.Contains(parameter.NonVolatileGroupId))
                    {
                        ids.Add(parameter.NonVolatileGroupId);
                    }
                }

                return ids.ToArray();
            }
        }

        public IDictionary LogicManagerDescriptors
        {
            get
            {
                // Only namespace parsing and top-level LogicManager elements fill this table.
                ParseDescriptors();
                return _logicMgrDescriptors;
            }
        }
        
        /// <summary>
        /// Gets the lock I/O descriptor.
        /// </summary>
        /// <value>The lock I/O descriptor.</value>
        public FunctionCommandDescriptor LockIOCommand
        {
            // Set only by ParseCommands. Like SaveValuesCommand, reading it does not start the
            // content parse.
            get;
            private set;
        }

        /// <summary>
        /// Gets the save values command descriptor.
        /// </summary>
        /// <value>The save values command descriptor.</value>
        public FunctionCommandDescriptor SaveValuesCommand
        {
            // Set by a SaveValues child of Commands, or by ParseNonVolatileProtocol when the
            // declared type is not None. Whichever element comes later in the file wins.
            get;
            private set;
        }
        #endregion
        #region Public Methods

        /// <summary>
        /// Compares the specified other SID document.
        /// </summary>
        /// <param name="otherSidDocument">
        /// The other SID document.
        /// </param>
        /// <param name="differencesCallback">
        /// The differences callback.
        /// </param>
        public void Compare(
            SidDocument otherSidDocument, 
            ISidDifferencesCallback differencesCallback)
        {
            //got through this SIDs parameters...see which ones are missing from the other SID.
            //these are parameters that have been removed in the "other" SID
            GetMissingParameters(otherSidDocument, differencesCallback.ParameterRemoved);

            //do the same but this time from the other SID to this one...we do this to 
            //find parameters that have been added to this SID
            otherSidDocument.GetMissingParameters(this, differencesCallback.ParameterAdded);

            //at this point we know which parameters exist in both, so get the difference between them
            GetParameterDifferences(otherSidDocument, differencesCallback);
        }

        /// <summary>
        /// Compares another SidDocument against this one.
        /// </summary>
        /// <param name="obj">
        /// The object.
        /// </param>
        /// <returns>
        /// True if the object is a SidDocument and has SID attributes equal to this one.
        /// </returns>
        public override bool Equals(object obj)
        {
            SidDocument sidDoc = obj as SidDocument;
            // Only the SID attributes are compared, and accessing SidAttributes may trigger
            // attribute parsing on either document.
            return sidDoc != null
                   && this.SidAttributes.Equals(sidDoc.SidAttributes);
        }

        /// <summary>
        /// Gets a hash code for this object.
        /// </summary>
        /// <returns>
        /// A hash code for this object.
        /// </returns>
        public override int GetHashCode()
        {
            // Matches Equals, because both use only SidAttributes.
            return this.SidAttributes.GetHashCode();
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// This function gets the SidAttributes for the SidDocument in the case that the SidAttributes
        /// haven't been parsed
        /// </summary>
        private void ParseSidAttributes()
        {
            // XmlException, FormatException and OverflowException from reading or from the
            // attributes descriptor become a FormatException through HandleException. Other
            // exceptions, for example I/O errors during decompression, pass through unchanged.
            try
            {
                // This XmlDocument only serves as a node factory for ReadNode and is not kept.
                var doc = new XmlDocument();
                // The first node must be the XML declaration, so a file that starts directly with
                // its root element is rejected.
                if (doc.ReadNode(_xmlReader).NodeType
                    != XmlNodeType.XmlDeclaration)
                {
                    throw new XmlException("Missing declaration element in SID file.");
                }

                // ReadNode consumes the root element with all its descendants. Everything later
                // parsing needs is then in memory, and the reader can be closed.
                _serviceIntDefNode = doc.ReadNode(_xmlReader);

                // Version, byte order, handle size and the other attribute values are taken from
                // this root node.
                _sidAttributes = new SidAttributesDescriptor(_serviceIntDefNode);

                // Example: a file declaring schema version 1 or 23 is rejected here. The caller
                // sees a FormatException that wraps this XmlException.
                if (!SupportedSidVersions.Contains(_sidAttributes.SchemaVersion))
                {
                    if (_xmlReader != null)
                    {
                        _xmlReader.Close();
                    }

                    throw new XmlException(
                        string.Format(
                            "Invalid SID file. Unsupported schema version({0}).", 
                            _sidAttributes.SchemaVersion));
                }
            }
            catch (XmlException e)
            {
                HandleException(e);
            }
            catch (FormatException e)
            {
                HandleException(e);
            }
            catch (OverflowException e)
            {
                HandleException(e);
            }
            finally
            {
                // Runs on success and on failure, so the reader is always closed when this method
                // ends.
                _xmlReader.Close();
            }
        }

        private void ParseDescriptors()
        {
            // Only parse the content one time.
            if (_contentHasBeenParsed)
            {
                return;
            }

            // The flag is set before parsing starts, so a parse that throws is not retried. Later
            // calls return at once, and the tables are left as the failed attempt left them.
            _contentHasBeenParsed = true;
            try
            {
                // Parse the SID attributes if that hasn't happened yet.
                if (_sidAttributes == null)
                {
                    ParseSidAttributes();
                }

                // Element parsing and every validator run inside this try.
                ParseContent();
            }
            catch (XmlException e)
            {
                HandleException(e);
            }
            catch (FormatException e)
            {
                // FormatExceptions from ParseContent, including those raised by the validators,
                // are wrapped again here. Callers therefore see one "Invalid SID format."
                // FormatException with the original as its inner exception.
                HandleException(e);
            }
            catch (OverflowException e)
            {
                HandleException(e);
            }
        }

        /// <summary>
        /// Handles exceptions that occur while parsing a SID file.
        /// </summary>
        /// <param name="e">The exception that was caught.</param>
        private void HandleException(Exception e)
        {
            Trace.WriteLine(
                "Exception thrown while parsing SID file. Exception: " + e.Message,
                "SID Parser");
            // Always throws, so every catch block that calls it ends the parse. The original
            // exception becomes the inner exception, and its message is traced under the SID
            // Parser category.
            throw new FormatException("Invalid SID format.", e);
        }

        /// <summary>
        /// Parses the actual content of the SID file.
        /// </summary>
        private void ParseContent()
        {
            // Every table is recreated before the walk. The same instances are passed to the
            // element parsers, which add into them, so they make up the shared state of the parse.
            _lookupTableDescriptors = new Hashtable();
            _arrayDescriptors = new Hashtable();
            _parameterDescriptors = new Hashtable();
            _constantDescriptors = new Hashtable();
            _enumerationDescriptors = new Hashtable();
            _functionDescriptors = new Hashtable();
            _groupDescriptors = new Hashtable();
            _eventStatusDescriptors = new HybridDictionary();
            _bitVectorEventDescriptors = new HybridDictionary();
            _logicMgrDescriptors = new HybridDictionary();
            _structureDescriptors
                = new Dictionary<String, StructureDescriptor>();
            _structureParameterDescriptors
                = new Dictionary<ParameterName, StructureParameterDescriptor>();

            // Top-level children are handled in document order, and each one fills the shared
            // tables it is given.
            foreach (XmlNode childNode in _serviceIntDefNode.ChildNodes)
            {
                switch (childNode.Name)
                {
                    case "Commands":
                        // May set SaveValuesCommand and LockIOCommand and append command security
                        // levels.
                        ParseCommands(childNode);
                        break;

                    case "Namespace":
                        // A namespace can hold most kinds of content, so it receives nearly every
                        // table, a fresh Stack and the null-termination setting from the
                        // attributes.
                        new NamespaceParser(
                            _sidAttributes.SchemaVersion,
                            childNode,
                            _lookupTableDescriptors,
                            _arrayDescriptors,
                            _parameterDescriptors,
                            _constantDescriptors,
                            _enumerationDescriptors,
                            _eventStatusDescriptors,
                            _bitVectorEventDescriptors,
                            _logicMgrDescriptors,
                            _structureDescriptors,
                            _structureParameterDescriptors,
                            new Stack(),
                            _sidAttributes.NullTerminateMaxLengthString)
                            .ParseNamespace();

                        break;

                    case "DataItem":
                        // Data items can produce plain parameters or arrays and may refer to
                        // enumerations.
                        new DataItemParser(
                            _sidAttributes.SchemaVersion,
                            childNode,
                            _arrayDescriptors,
                            _parameterDescriptors,
                            _enumerationDescriptors,
                            _sidAttributes.NullTerminateMaxLengthString)
                            .ParseDataItem();

                        break;

                    case "Constant":
                        ConstantDescriptor.Parse(
                            _sidAttributes.SchemaVersion,
                            childNode,
                            _constantDescriptors,
                            string.Empty);
                        break;

                    case "LookupTable":
                        // Receives the array and parameter tables as well as its own.
                        new LookupTableParser(
                            childNode,
                            _lookupTableDescriptors,
                            _arrayDescriptors,
                            _parameterDescriptors).ParseTable();
                        break;

                    case "NonVolatileProtocol":
                        // Only records the declared protocol type here. Checking it against the
                        // functions waits until every element has been read.
                        ParseNonVolatileProtocol(childNode);
                        break;

                    case "CommunicationProperties":
                        // Only the element's first child node is passed on.
                        _xcpApplicationProtocolConfiguration.ParseCommunicationProperties(
                            childNode.ChildNodes[0]);
                        break;

                    case "SecurityProtocols":
                    case "SecurityProtocol":
                    case "SecurityProtocol-ServlinkMsg":
                    case "SecurityProtocol-ServlinkDA":
                    case "SecurityProtocol-AccountBased":
                    case "SecurityProtocol-Seed-Key":
                        // Each of these element names builds a new SecurityDescriptor. When
                        // several appear, the last one replaces the earlier ones.
                        _securityDescriptor = 
                            new SecurityDescriptor(
                            _sidAttributes.SchemaVersion,
                            childNode, 
                            _securityDllDirectory,
                            _xcpApplicationProtocolConfiguration,
                            _sidAttributes.NullTerminateMaxLengthString,
                            _commandSecurityLevelDescriptors);
                        break;

                    case "CommandSecurityLevels":
                        // Replaces the list and discards any entries that earlier Commands
                        // elements appended to the previous one.
                        _commandSecurityLevelDescriptors 
                            = CommandSecurityLevelDescriptor
                            .ParseCommandSecurityLevels(childNode);
                        break;

                    case "SettingsPolicies":
                        // Adds the pre-load and post-load functions to _functionDescriptors, which
                        // already exists because the tables are created before the walk.
                        ParseSettingsPolicies(childNode);
                        break;

                    case "Enumeration":
                        // Top-level enumerations are parsed with a null third argument.
                        EnumerationDescriptor.Parse(
                            childNode,
                            _enumerationDescriptors,
                            null);
                        break;

                    case "Group":
                        // Group entries go into _groupDescriptors, which drives SupportsGroups.
                        GroupDescriptor.Parse(childNode, _groupDescriptors);
                        break;

                    case "Function":
                        // Plain, legacy and momentary functions all share _functionDescriptors.
                        // The class of the stored descriptor later tells
                        // ValidateNonVolatileProtocol which protocol is in use.
                        FunctionDescriptor.Parse(
                            _sidAttributes.SchemaVersion,
                            childNode,
                            _functionDescriptors);
                        break;
                    case "LegacyFunction1":
                        LegacyFunction1Descriptor.Parse(
                            _sidAttributes.SchemaVersion,
                            childNode,
                            _functionDescriptors);
                        break;
                    case "LegacyFunction2":
                        LegacyFunction2Descriptor.Parse(
                            _sidAttributes.SchemaVersion,
                            childNode,
                            _functionDescriptors);

                        break;

                    case "LegacyFunction3":
                        LegacyFunction3Descriptor.Parse(
                            _sidAttributes.SchemaVersion,
                            childNode,
                            _functionDescriptors);

                        break;

                    case "MomentaryFunction":
                    case "MomentaryBooleanFunction":
                        // Both momentary element names go through the same parser, which also
                        // receives the enumerations.
                        MomentaryFunctionDescriptor.Parse(
                            _sidAttributes.SchemaVersion,
                            childNode,
                            _functionDescriptors,
                            _enumerationDescriptors);

                        break;

                    case "EventStatus":
                        EventStatusDescriptor.Parse(
                            _sidAttributes.SchemaVersion,
                            childNode,
                            _eventStatusDescriptors,
                            _enumerationDescriptors);

                        break;

                    case "LogicManager":
                        // Logic managers may refer to enumerations, so that table is passed along.
                        LogicManagerDescriptor.Parse(
                            childNode,
                            _logicMgrDescriptors,
                            _enumerationDescriptors);
                        break;

                    case "Structure":
                        // Fills the structure type table that StructureItem parsing receives.
                        StructureDescriptor.Parse(
                            childNode, 
                            _sidAttributes.SchemaVersion,
                            _structureDescriptors,
                            _enumerationDescriptors,
                            String.Empty,
                            _sidAttributes.NullTerminateMaxLengthString);
                        break;

                    case "StructureItem":
                        // Receives the structure types and plain parameters along with its own
                        // table.
                        StructureParameterDescriptor.Parse(
                            childNode,
                            _structureParameterDescriptors,
                            _structureDescriptors,
                            _parameterDescriptors,
                            string.Empty);
                        break;

                    default:
                        // Unrecognised elements are traced and skipped instead of failing the
                        // parse.
                        Trace.WriteLine(
                            String.Format(
                             "Unsupported element ({0}) found in Service Interface Definition " +
                             "in SID File.", 
                             childNode.Name),
                            "SID Parser");
                        break;
                }

            }

            //Nonvolatile protocol validation must be done first since the protocol
            //is required to verify dependencies.
            ValidateNonVolatileProtocol();

            // Now that all parameters have been read in, finalize validation of the different descriptors.
            ValidateParameterDependencies();
            // Runs after dependency validation. A base parameter removed there counts as absent
            // and raises a FormatException.
            ValidateComputedParameterInitialValues();
            // Lookup tables are checked against the parameter table already pruned above.
            ValidateLookupTableDependencies();

            // Commands are checked last, so every function element, including the settings load
            // functions, is already in the table.
            ValidateCommands();
        }

        /// <summary>
        /// Validates commands.
        /// </summary>
        private void ValidateCommands()
        {
            // Each command is checked on its own, and a command that is absent or has no function
            // reference is skipped.
            ValidateFunctionCommandDescriptor(SaveValuesCommand, "Save Values");
            ValidateFunctionCommandDescriptor(LockIOCommand, "Lock I/O");
        }

        /// <summary>
        /// Validates the command descriptor.
        /// </summary>
        /// <param name="commandDescriptor">The command descriptor</param>
        /// <param name="commandName">The name of the command</param>
        private void ValidateFunctionCommandDescriptor(
            FunctionCommandDescriptor commandDescriptor, 
            string commandName)
        {
            if (commandDescriptor == null
                || commandDescriptor.Function == null)
            {
                return;
            }

            // A referenced function that is not in the table is a hard error. The permissive
            // problems below are only traced and repaired.
            if (_functionDescriptors[commandDescriptor.Function] == null)
            {
                if (_xmlReader != null)
                {
                    _xmlReader.Close();
                }

                // This FormatException is wrapped again by ParseDescriptors like the other parse
                // errors.
                throw new FormatException(
                    String.Format(
                        "Missing or invalid function referenced in {0} command in SID file: {1}.", 
                        commandName, 
                        commandDescriptor.Function.DisplayName));
            }

            // Only a concrete FunctionDescriptor can carry a permissive. Other function kinds, or
            // a function without a permissive, need no further checks.
            var function 
                = _functionDescriptors[commandDescriptor.Function] as FunctionDescriptor;
            if (function == null || function.PermissiveDescriptor == null)
            {
                return;
            }

            // The permissive parameter must be a boolean data item. At most one of the repairs
            // below applies, because they are chained with else-if.
            var parameterDesc 
                = ParameterDescriptors[function.PermissiveDescriptor.PermissiveParameter] 
                as ParameterDescriptor;
            if (parameterDesc == null)
            {
                Trace.WriteLine(
                    String.Format(
                     "Missing Permissive.Parameter data item for function {0} in SID file", 
                     function.Name),
                     "SID Parser");
                // The function stays in the table, only without its permissive.
                function.RemovePermissiveDescriptor();
            }
            else if (!(parameterDesc.DataTypeDescriptor is BooleanDescriptor))
            {
                // The parameter exists but is not boolean, so the permissive is removed the same
                // way.
                Trace.WriteLine(
                    String.Format(
                    "Incorrect data type for Permissive.Parameter: {0} for command in SID file", 
                    function.PermissiveDescriptor.PermissiveParameter.DisplayName),
                    "SID Parser");
                function.RemovePermissiveDescriptor();
            }
            else if (function.PermissiveDescriptor.EnablerFunction != null 
                && !(FunctionDescriptors[
                function.PermissiveDescriptor.EnablerFunction] is FunctionDescriptor))
            {
                // Only reached when the parameter is valid. The enabler is then checked against
                // the function table.
                Trace.WriteLine(
                    String.Format(
                     "Missing Permissive.Enabler function for reference {0} in SID file", 
                     function.PermissiveDescriptor.EnablerFunction.DisplayName),
                    "SID Parser");
                // Only the enabler reference is dropped. The permissive parameter itself stays.
                function.PermissiveDescriptor.RemoveEnablerFunctionReference();
            }
        }

        /// <summary>
        /// Iterates through all parameter descriptors and checks that parent
        /// dependency is valid for all children dependencies, including inherited
        /// bit set dependencies.
        /// </summary>
        private void ValidateParameterDependencies()
        {
            // Invalid names are collected first and removed after the loop, because removing from
            // a Hashtable while enumerating its Values throws InvalidOperationException. Each
            // entry is checked once against the table as it was before removals.
            var toDelete = new List<ParameterName>();
            foreach (ParameterDescriptor desc in _parameterDescriptors.Values)
            {
                if (!desc.ValidateDependencies(_parameterDescriptors))
                {
                    toDelete.Add(desc.Name);
                }
            }

            toDelete.ForEach(invalid => _parameterDescriptors.Remove(invalid));
        }

        /// <summary>
        /// Validate Computed Parameters Initial Values
        /// </summary>
        private void ValidateComputedParameterInitialValues()
        {
            // Only computed parameters are visited. Each must name a base parameter that is
            // present in the same table.
            Func<ParameterDescriptor, bool> isComputedPredicate = 
                desc => desc.IsComputed;

            foreach (var computedDescriptor in _parameterDescriptors.Values
                .Cast<ParameterDescriptor>()
                .Where(isComputedPredicate))
            {
                ParameterDescriptor baseParameterDescriptor = 
                    (ParameterDescriptor) _parameterDescriptors[computedDescriptor.ComputedBaseParameterName];
                if (baseParameterDescriptor == null)
                {
                    // Surfaces to the caller wrapped as an "Invalid SID format." FormatException.
                    throw new FormatException(
                        String.Format(
                            "Missing base parameter for computed parameter in SID file: {0}.",
                            computedDescriptor.Name.DisplayName));
                }
                // Acts only when exactly one of the pair has an initial value, and changes nothing
                // when both or neither do. The absent side is derived from the present one, so the
                // two start in step.
                if (computedDescriptor.InitialValue == null 
                    || baseParameterDescriptor.InitialValue == null)
                {
                    if (computedDescriptor.InitialValue != null 
                        || baseParameterDescriptor.InitialValue != null)
                    {
                        if (computedDescriptor.InitialValue == null)
                        {
                            //Use the initial value of the base parameter, and run it through
                            //the expression to get the initial value.
                            TextValue computedInitialValue;
                            // Example: a base initial value of 10 and an expression that doubles
                            // give the computed parameter the text 20, taken from the evaluated
                            // result's ToString.
                            if (baseParameterDescriptor.InitialValue.IsNumeric)
                            {
                                computedInitialValue
                                    = new TextValue(
                                        computedDescriptor.ExpressionDescriptor.Evaluate(
                                            baseParameterDescriptor.InitialValue, 
                                            null, 
                                            CultureInfo.InvariantCulture)
                                            .ToString());
                            }
                            else
                            {
                                // A non-numeric value is copied as it is, without applying the
                                // expression.
                                computedInitialValue = baseParameterDescriptor.InitialValue;
                            }

                            // Writes into the descriptor held in the table, so later readers see
                            // the derived value.
                            computedDescriptor.InitialValue = computedInitialValue;
                        }
                        else
                        {
                            //Compute the initial value of the base parameter and store it in the 
                            //base parameter's initial value, which will then be used in the synchronization
                            //between the two.
                            TextValue computedBaseInitialValue;
                            // Example: a computed initial value of 20 and a doubling expression
                            // give the base parameter 10 through the inverse, produced for the
                            // base parameter's data type.
                            if (computedDescriptor.InitialValue.IsNumeric)
                            {
                                computedBaseInitialValue
                                    = computedDescriptor.ExpressionDescriptor.InverseEvaluate(
                                        computedDescriptor.InitialValue,
                                        CultureInfo.InvariantCulture,
                                        baseParameterDescriptor.DataTypeDescriptor);
                            }
                            else
                            {
                                computedBaseInitialValue = computedDescriptor.InitialValue;
                            }

                            baseParameterDescriptor.InitialValue = computedBaseInitialValue;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Iterates through all lookup table descriptors and checks that parent
        /// dependency is valid for all children dependencies, including inherited
        /// bit set dependencies.
        /// </summary>
        private void ValidateLookupTableDependencies()
        {
            // Same collect-then-remove pattern as for parameters. A table is dropped when
            // HasValidDependencies returns false for the current parameter table.
            var toDelete = new List<ParameterName>();
            foreach (LookupTableDescriptor desc in _lookupTableDescriptors.Values)
            {
                if (!desc.HasValidDependencies(_parameterDescriptors))
                {
                    toDelete.Add(desc.Name);
                }
            }

            toDelete.ForEach(invalid => _lookupTableDescriptors.Remove(invalid));
        }

        private void ParseSettingsPolicies(
            XmlNode settingsPoliciesNode)
        {
            // Attribute names match case-sensitively, and unrecognised attributes are ignored.
            // XmlConvert.ToBoolean accepts true, false, 1 and 0 and throws FormatException for
            // anything else.
            foreach (XmlNode attribute in settingsPoliciesNode.Attributes)
            {
                if (attribute.Name.Equals("AllowGroupCombinations"))
                {
                    _allowSettingsGroupCombinations = XmlConvert.ToBoolean(attribute.Value);
                }
                if (attribute.Name.Equals("StrictConversion"))
                {
                    _enforceStrictSettingsConversion = XmlConvert.ToBoolean(attribute.Value);
                }
                if (attribute.Name.Equals("AllowPartial"))
                {
                    _allowPartialSettingsCreation = XmlConvert.ToBoolean(attribute.Value);
                }
            }

            // Child elements other than the two load-function names are ignored.
            foreach (XmlNode node in settingsPoliciesNode.ChildNodes)
            {
                if (node.Name.Equals("PreLoadFunction"))
                {
                    // Builds a FunctionDescriptor and registers it with the other functions.
                    // Hashtable.Add throws ArgumentException when a function of the same name is
                    // already present.
                    _preSettingsLoadFunction = new FunctionDescriptor(
                        _sidAttributes.SchemaVersion,
                        node);
                    _functionDescriptors.Add(
                        _preSettingsLoadFunction.Name, _preSettingsLoadFunction);
                }

                if (node.Name.Equals("PostLoadFunction"))
                {
                    _postSettingsLoadFunction = new FunctionDescriptor(
                        _sidAttributes.SchemaVersion,
                        node);
                    _functionDescriptors.Add(
                        _postSettingsLoadFunction.Name, _postSettingsLoadFunction);
                }
            }

            // Both functions must be present or both absent. Example: a PreLoadFunction child
            // alone leaves pre set and post null, which throws here.
            if ((_preSettingsLoadFunction != null && _postSettingsLoadFunction == null)
                || (_postSettingsLoadFunction != null && _preSettingsLoadFunction == null))
            {
                throw new FormatException("Missing Settings Pre-Load or Post-Load function");
            }

            // Strict specification compatibility overrides whatever StrictConversion said. This
            // only happens when a SettingsPolicies element exists, because it runs only while that
            // element is parsed.
            if (SidAttributes.StrictSpecificationCompatibility)
            {
                _enforceStrictSettingsConversion = true;
            }
        }

        private void ParseNonVolatileProtocol(XmlNode nonVolatileNode)
        {
            foreach (XmlNode attribute in nonVolatileNode.Attributes)
            {
                if (attribute.Name.Equals("Type"))
                {
                    try
                    {
                        // Enum.Parse matches member names case-sensitively and also accepts
                        // numeric strings. An unknown name raises ArgumentException, which is
                        // turned into FormatException below.
                        _nonVolatileProtocol = (NonVolatileProtocolType)Enum.Parse(
                            typeof(NonVolatileProtocolType), 
                            attribute.Value);

                        // A type other than None creates a SaveValues command bound to the
                        // SaveValues function name. It replaces any command set earlier from a
                        // Commands element.
                        if (_nonVolatileProtocol != NonVolatileProtocolType.None)
                        {
                            SaveValuesCommand = new FunctionCommandDescriptor(
                                NonVolatileSaveProtocolFunctionName, _nonVolatileProtocol);
                        }
                    }
                    catch (ArgumentException)
                    {
                        throw new FormatException("Invalid NonVolatileProtocol type");
                    }
                }
                else
                {
                    Trace.WriteLine("Missing NonVolatileProtocol element in SID file.", "SID Parser");
                }
            }
        }

        private void ValidateNonVolatileProtocol()
        {
            //Confusion arose when the Param Editor would ignore the functions and utilize the 
            //embedded servlink data. This addresses that issue.
            if (SaveValuesCommand != null && SaveValuesCommand.Function == null)
            {
                // A SaveValues command without a function reference selects the SERVLINK-based
                // protocol, whatever type the file declared.
                _nonVolatileProtocol = NonVolatileProtocolType.ServlinkSaveValues;
            }

            // Neither of these protocols needs a SaveValues function, so no lookup is done for
            // them.
            if (_nonVolatileProtocol == NonVolatileProtocolType.None
                || _nonVolatileProtocol == NonVolatileProtocolType.ServlinkSaveValues)
            {
                return;
            }

            // Every other protocol type requires a function named SaveValues, and if there is
            // none, parsing fails.
            object functionDescriptor = _functionDescriptors[
                new ParameterName(NonVolatileSaveProtocolFunctionName)];

            if (functionDescriptor == null)
            {
                if (_xmlReader != null)
                {
                    _xmlReader.Close();
                }
                throw new FormatException("Missing SaveValues function in SID file.");
            }

            // These are separate ifs rather than else-if, so when the stored descriptor passes
            // more than one type test, the last match decides. If none matches, the declared type
            // stays. Example: a LegacyFunction2 element named SaveValues sets
            // LegacyNonVolatileGroup2.
            if (functionDescriptor is FunctionDescriptor)
            {
                _nonVolatileProtocol = NonVolatileProtocolType.NonVolatileGroup;
            }

            if (functionDescriptor is LegacyFunction1Descriptor)
            {
                _nonVolatileProtocol = NonVolatileProtocolType.LegacyNonVolatileGroup1;
            }

            if (functionDescriptor is LegacyFunction2Descriptor)
            {
                _nonVolatileProtocol = NonVolatileProtocolType.LegacyNonVolatileGroup2;
            }

            if (functionDescriptor is LegacyFunction3Descriptor)
            {
                _nonVolatileProtocol = NonVolatileProtocolType.LegacyNonVolatileGroup3;
            }
        }

        private void ParseCommands(XmlNode childNode)
        {
            // Whitespace nodes are already suppressed by the reader settings. Any child name other
            // than the three below is rejected.
            foreach (XmlNode node in childNode.ChildNodes)
            {
                if (node.Name.Equals("SaveValues"))
                {
                    // Replaces any earlier SaveValues command, including one created by
                    // ParseNonVolatileProtocol.
                    SaveValuesCommand = new FunctionCommandDescriptor(node);
                }
                else if (node.Name.Equals("LockIO"))
                {
                    LockIOCommand = new FunctionCommandDescriptor(node);
                }
                else if (node.Name.Equals("Command"))
                {
                    // Appends to whichever command security list the field holds at this point.
                    _commandSecurityLevelDescriptors.Add(
                        new CommandSecurityLevelDescriptor(node));
                }
                else
                {
                    throw new FormatException("Unexpected command specified.");
                }
            }
        }

        private void GetMissingParameters(
            SidDocument otherSidDocument, 
            Action<IParameterDescriptor> missingCallback)
        {
            // A name counts as present in the other document if it appears in any of that
            // document's five parameter collections. A parameter that changed kind, for example
            // from plain parameter to array, is therefore not reported here. CheckDataTypeChanged
            // reports it later as a data type change.
            foreach (ParameterDescriptor parameterDescriptor in ParameterDescriptors.Values)
            {
                if (!otherSidDocument.ParameterDescriptors.Contains(parameterDescriptor.Name)
                    && !otherSidDocument.ArrayDescriptors.Contains(parameterDescriptor.Name)
                    && !otherSidDocument.LogicManagerDescriptors.Contains(parameterDescriptor.Name)
                    && !otherSidDocument.StructureParameterDescriptors.ContainsKey(parameterDescriptor.Name)
                    && !otherSidDocument.LookupTableDescriptors.Contains(parameterDescriptor.Name))
                {
                    // Called once for each absent descriptor. Compare passes ParameterRemoved or
                    // ParameterAdded, depending on the direction.
                    missingCallback(parameterDescriptor);
                }
            }

            // Arrays, logic managers, lookup tables and structure items below use the same
            // five-way test.
            foreach (ParameterDescriptor parameterDescriptor in ArrayDescriptors.Values)
            {
                if (!otherSidDocument.ParameterDescriptors.Contains(parameterDescriptor.Name)
                    && !otherSidDocument.ArrayDescriptors.Contains(parameterDescriptor.Name)
                    && !otherSidDocument.LogicManagerDescriptors.Contains(parameterDescriptor.Name)
                    && !otherSidDocument.StructureParameterDescriptors.ContainsKey(parameterDescriptor.Name)
                    && !otherSidDocument.LookupTableDescriptors.Contains(parameterDescriptor.Name))
                {
                    missingCallback(parameterDescriptor);
                }
            }

            foreach (LogicManagerDescriptor parameterDescriptor in LogicManagerDescriptors.Values)
            {
                if (!otherSidDocument.ParameterDescriptors.Contains(parameterDescriptor.Name)
                    && !otherSidDocument.ArrayDescriptors.Contains(parameterDescriptor.Name)
                    && !otherSidDocument.LogicManagerDescriptors.Contains(parameterDescriptor.Name)
                    && !otherSidDocument.StructureParameterDescriptors.ContainsKey(parameterDescriptor.Name)
                    && !otherSidDocument.LookupTableDescriptors.Contains(parameterDescriptor.Name))
                {
                    missingCallback(parameterDescriptor);
                }
            }

            foreach (LookupTableDescriptor parameterDescriptor in LookupTableDescriptors.Values)
            {
                if (!otherSidDocument.ParameterDescriptors.Contains(parameterDescriptor.Name)
                    && !otherSidDocument.ArrayDescriptors.Contains(parameterDescriptor.Name)
                    && !otherSidDocument.LogicManagerDescriptors.Contains(parameterDescriptor.Name)
                    && !otherSidDocument.StructureParameterDescriptors.ContainsKey(parameterDescriptor.Name)
                    && !otherSidDocument.LookupTableDescriptors.Contains(parameterDescriptor.Name))
                {
                    missingCallback(parameterDescriptor);
                }
            }

            foreach (StructureParameterDescriptor parameterDescriptor in StructureParameterDescriptors.Values)
            {
                if (!otherSidDocument.ParameterDescriptors.Contains(parameterDescriptor.Name)
                    && !otherSidDocument.ArrayDescriptors.Contains(parameterDescriptor.Name)
                    && !otherSidDocument.LogicManagerDescriptors.Contains(parameterDescriptor.Name)
                    && !otherSidDocument.StructureParameterDescriptors.ContainsKey(parameterDescriptor.Name)
                    && !otherSidDocument.LookupTableDescriptors.Contains(parameterDescriptor.Name))
                {
                    missingCallback(parameterDescriptor);
                }
            }
        }

        private void GetParameterDifferences(
            SidDocument otherSidDocument, 
            ISidDifferencesCallback sidDifferencesCallback)
        {
            // Each category is handled separately, in a fixed order, so callbacks arrive grouped
            // by category.
            GetBasicParameterDifferences(otherSidDocument, sidDifferencesCallback);

            GetArrayDifferences(otherSidDocument, sidDifferencesCallback);

            GetLogicManagerDifferences(otherSidDocument, sidDifferencesCallback);

            GetLookupTableDifferences(otherSidDocument, sidDifferencesCallback);
            
            GetStructureDifferences(otherSidDocument, sidDifferencesCallback);
        }

        private void GetBasicParameterDifferences(SidDocument otherSidDocument, ISidDifferencesCallback sidDifferencesCallback)
        {
            // A match of the same kind is compared by the descriptor itself. A name that is not
            // among the other document's plain parameters goes to CheckDataTypeChanged.
            foreach (ParameterDescriptor parameterDescriptor in ParameterDescriptors.Values)
            {
                if (otherSidDocument.ParameterDescriptors.Contains(parameterDescriptor.Name))
                {
                    var otherParameterDescriptor = otherSidDocument.ParameterDescriptors[parameterDescriptor.Name] 
                        as ParameterDescriptor;
                    parameterDescriptor.Compare(
                        otherParameterDescriptor, 
                        sidDifferencesCallback);
                }
                else
                {
                    // If the name is in none of the other document's collections,
                    // CheckDataTypeChanged does nothing, because GetMissingParameters has already
                    // reported it.
                    CheckDataTypeChanged(
                        otherSidDocument, 
                        parameterDescriptor, 
                        sidDifferencesCallback);
                }
            }
        }
        private void GetArrayDifferences(SidDocument otherSidDocument, ISidDifferencesCallback sidDifferencesCallback)
        {
            // Same pattern for arrays: same-kind matches are compared, and cross-kind matches
            // become data type changes.
            foreach (ParameterDescriptor parameterDescriptor in ArrayDescriptors.Values)
            {
                if (otherSidDocument.ArrayDescriptors.Contains(parameterDescriptor.Name))
                {
                    var otherParameterDescriptor = otherSidDocument.ArrayDescriptors[parameterDescriptor.Name] 
                        as ParameterDescriptor;
                    parameterDescriptor.Compare(
                        otherParameterDescriptor, 
                        sidDifferencesCallback);
                }
                else
                {
                    CheckDataTypeChanged(
                        otherSidDocument, 
                        parameterDescriptor, 
                        sidDifferencesCallback);
                }
            }
        }
        private void GetLogicManagerDifferences(SidDocument otherSidDocument, ISidDifferencesCallback sidDifferencesCallback)
        {
            foreach (LogicManagerDescriptor parameterDescriptor in LogicManagerDescriptors.Values)
            {
                // Logic managers are matched by name against the other document's logic managers
                // first.
                if (otherSidDocument.LogicManagerDescriptors.Contains(parameterDescriptor.Name))
                {
                    var otherParameterDescriptor = otherSidDocument.LogicManagerDescriptors[parameterDescriptor.Name] 
                        as LogicManagerDescriptor;
                    parameterDescriptor.Compare(
                        otherParameterDescriptor, 
                        sidDifferencesCallback);
                }
                else
                {
                    CheckDataTypeChanged(
                        otherSidDocument, 
                        parameterDescriptor, 
                        sidDifferencesCallback);
                }
            }
        }
        private void GetLookupTableDifferences(SidDocument otherSidDocument, ISidDifferencesCallback sidDifferencesCallback)
        {
            foreach (LookupTableDescriptor parameterDescriptor in LookupTableDescriptors.Values)
            {
                // Lookup tables follow the same pattern.
                if (otherSidDocument.LookupTableDescriptors.Contains(parameterDescriptor.Name))
                {
                    var otherParameterDescriptor 
                        = otherSidDocument.LookupTableDescriptors[parameterDescriptor.Name] as LookupTableDescriptor;
                    parameterDescriptor.Compare(
                        otherParameterDescriptor, 
                        sidDifferencesCallback);
                }
                else
                {
                    CheckDataTypeChanged(
                        otherSidDocument, 
                        parameterDescriptor, 
                        sidDifferencesCallback);
                }
            }
        }

        private void GetStructureDifferences(SidDocument otherSidDocument, ISidDifferencesCallback sidDifferencesCallback)
        {
            foreach (StructureParameterDescriptor parameterDescriptor in StructureParameterDescriptors.Values)
            {
                // Structure items use ContainsKey, because their table is a generic Dictionary.
                if (otherSidDocument.StructureParameterDescriptors.ContainsKey(parameterDescriptor.Name))
                {
                    var otherParameterDescriptor
                        = otherSidDocument.StructureParameterDescriptors[parameterDescriptor.Name];
                    parameterDescriptor.Compare(
                        otherParameterDescriptor,
                        sidDifferencesCallback);
                }
                else
                {
                    CheckDataTypeChanged(
                        otherSidDocument,
                        parameterDescriptor,
                        sidDifferencesCallback);
                }
            }
        }

        private void CheckDataTypeChanged(
            SidDocument otherSidDocument, 
            IParameterDescriptor descriptor, 
            ISidDifferencesCallback sidDifferencesCallback)
        {
            // The change list always holds the single entry DataType, because a match in a
            // different collection means the parameter changed kind.
            var changes =
                new List<ParameterDifferenceType>() { ParameterDifferenceType.DataType };

            // Collections are searched in a fixed order, and only the first match is reported.
            // Example: a plain parameter here that is an array in the other document is reported
            // once, paired with the other document's array descriptor.
            if (otherSidDocument.ParameterDescriptors.Contains(descriptor.Name))
            {
                sidDifferencesCallback.ParameterChanged(
                    descriptor,
                    otherSidDocument.ParameterDescriptors[descriptor.Name] as IParameterDescriptor,
                    changes);
            }
            else if (otherSidDocument.ArrayDescriptors.Contains(descriptor.Name))
            {
                sidDifferencesCallback.ParameterChanged(
                    descriptor,
                    otherSidDocument.ArrayDescriptors[descriptor.Name] as IParameterDescriptor,
                    changes);
            }
            else if (otherSidDocument.LogicManagerDescriptors.Contains(descriptor.Name))
            {
                sidDifferencesCallback.ParameterChanged(
                    descriptor,
                    otherSidDocument.LogicManagerDescriptors[descriptor.Name] as IParameterDescriptor,
                    changes);
            }
            else if (otherSidDocument.StructureParameterDescriptors.ContainsKey(descriptor.Name))
            {
                sidDifferencesCallback.ParameterChanged(
                    descriptor,
                    otherSidDocument.StructureParameterDescriptors[descriptor.Name],
                    changes);
            }
            else if (otherSidDocument.LookupTableDescriptors.Contains(descriptor.Name))
            {
                sidDifferencesCallback.ParameterChanged(
                    descriptor,
                    otherSidDocument.LookupTableDescriptors[descriptor.Name] as IParameterDescriptor,
                    changes);
            }
        }
        #endregion
    }
}
