/*
 * Reads a device's symbol table over a session connection, one asynchronous request after another,
 * and serves the collected parameter descriptors through a document interface whose other
 * collections are empty or fixed. The static factory checks the session and runs the constructor,
 * which sends a size request. The size reply stores the entry count and starts reading at index 0.
 * Each table reply records its descriptors and asks again from the next index until the count is
 * reached. The finished callback then receives the document and its warnings; a failed request
 * goes to the error callback, and a progress callback returning true stops the sequence.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Collections;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Servlink.Request;
using FunctionDescriptor = Obtanix.Sid.Descriptors.FunctionDescriptor;
using IFunctionDescriptor = Obtanix.Sid.Descriptors.IFunctionDescriptor;

namespace Obtanix.Servlink
{
    public class ServlinkSidDocument : ISidDocument
    {
        #region Public methods

        /// <summary>
        /// Receives a message when a size or table request fails; each document calls it at most
        /// once.
        /// </summary>
        public delegate void ReadSymbolTableError(string errorMsg);
        /// <summary>
        /// Receives the finished document and one warning per duplicate entry that was skipped;
        /// each document calls it at most once.
        /// </summary>
        public delegate void ReadSymbolTableFinished(ISidDocument sidDocument, List<string> warnings);

        /// <summary>
        /// Aborts whichever request is still outstanding and drops the session and the progress and
        /// finished callbacks. The application identifier is readonly, so Identifier and the
        /// description properties keep working afterwards.
        /// </summary>
        public void Dispose()
        {
            if (_getSymbolTableSizeRequest != null)
            {
                _getSymbolTableSizeRequest.Abort();
                _getSymbolTableSizeRequest = null;
            }
            if (_getSymbolTableRequest != null)
            {
                _getSymbolTableRequest.Abort();
                _getSymbolTableRequest = null;
            }
            _finishedDelegate = null;
            _progressDelegate = null;
            _session = null;
        }

        /// <summary>
        /// Returns nothing, because the reading completes later; the caller gets the document only
        /// through finishedDelegate. An unconnected session throws before any request is sent.
        /// </summary>
        public static void CreateSidFromSymbolTable(ISession session,
                                                    ProgressDelegate processDelegate,
                                                    ReadSymbolTableFinished finishedDelegate,
                                                    ReadSymbolTableError errorDelegate)
        {
            if (!session.IsConnected)
                throw new ArgumentException("Session not connected.");
            new ServlinkSidDocument(session, processDelegate, finishedDelegate, errorDelegate);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Stores the callbacks and sends the size request; everything after this happens in reply
        /// handlers.
        /// </summary>
        private ServlinkSidDocument(ISession session,
                                    ProgressDelegate progressDelegate,
                                    ReadSymbolTableFinished finishedDelegate,
                                    ReadSymbolTableError errorDelegate)
        {
            _session = session;
            _progressDelegate = progressDelegate;
            _finishedDelegate = finishedDelegate;
            _errorDelegate = errorDelegate;
            // Captured once here so that the identifier does not depend on _session, which Dispose
            // clears.
            _appId = _session.ApplicationId;

            _getSymbolTableSizeRequest = new GetSymbolTableSize(OnGetSymbolTableSizeReply);
            _session.Connection.Send(_getSymbolTableSizeRequest);
        }

        /// <summary>
        /// Handles the size reply. On success it records the entry count and starts the table reads
        /// at index 0.
        /// </summary>
        private void OnGetSymbolTableSizeReply(Request.Request request)
        {
            if (_getSymbolTableSizeRequest.DidSucceed)
            {
                _symbolTableSize = _getSymbolTableSizeRequest.Size;
            }
            else
            {
                Trace.WriteLine("GetSymbolTableSize failed. Result code: " + request.ResultCode, "Servlink");
                SignalReadTableError("GetSymbolTableSize request failed.");
                return;
            }
            _getSymbolTableSizeRequest = null;

            if (_symbolTableSize == 0)
                SignalReadTableFinished();
            // A true result from the progress callback means the caller cancelled: no table
            // request is sent, and neither the finished nor the error callback is called.
            if (!SignalProgress(0))
                SendGetSymbolTableRequest(0);
        }

        private void SendGetSymbolTableRequest(uint beginIndex)
        {
            // uint.MaxValue as the count lets the device choose how many entries it returns in one
            // reply; the loop below asks again for the rest.
            _getSymbolTableRequest = new GetSymbolTable(beginIndex, uint.MaxValue, OnGetSymbolTableReply);
            _session.Connection.Send(_getSymbolTableRequest);
        }

        /// <summary>
        /// Merges one reply into the collected descriptors, then either requests the next slice or
        /// reports completion.
        /// </summary>
        private void OnGetSymbolTableReply(Request.Request request)
        {
            if (_getSymbolTableRequest.DidSucceed)
            {
                // Counts every entry in this reply, duplicates included, so the next begin index
                // advances past all of them.
                uint numberParameters = 0;
                foreach (ParameterDescriptor paramDesc in _getSymbolTableRequest.ParameterDescriptors)
                {
                    ++numberParameters;
                    // Descriptors are keyed by name, so the first entry with a name is kept and
                    // later ones go to the duplicate list for warnings.
                    if (_parameterDescriptors.Contains(paramDesc.Name))
                        _duplicateParameterDescriptors.Add(paramDesc);
                    else
                        _parameterDescriptors.Add(paramDesc.Name, paramDesc);
                    // Reports the running total of entries received; if the callback returns true,
                    // the read stops in the middle of the reply and no completion is signalled.
                    if (SignalProgress(_parameterDescriptors.Count + _duplicateParameterDescriptors.Count))
                        return;
                }
                if (numberParameters == 0) // Begin index is past the end of symbol table; avoid dead loop on bad symbol tables
                {
                    Trace.WriteLine("Empty symbol table entry read from device. " + _getSymbolTableRequest.BeginIndex, "Servlink");
                    // Counting the empty reply as one entry skips a single index: an empty reply
                    // for begin index 40 leads to a request at 41.
                    ++numberParameters;
                }
                // Duplicates count toward the total because they occupy table slots. Example: with
                // a size of 100 and 60 entries returned from index 0, the next request begins at
                // 60; after 40 more entries the total reaches 100 and reading finishes.
                if (_parameterDescriptors.Count + _duplicateParameterDescriptors.Count < _symbolTableSize)
                {
                    uint beginIndex = _getSymbolTableRequest.BeginIndex + numberParameters;
                    SendGetSymbolTableRequest(beginIndex);
                    return;
                }
            }
            else
            {
                Trace.WriteLine("GetSymbolTable failed. Result code: " + request.ResultCode, "Servlink");
                SignalReadTableError("GetSymbolTable request failed.");
                return;
            }
            _getSymbolTableRequest = null;

            SignalReadTableFinished();
        }

        /// <summary>
        /// Passes the expected size and the current count. A null callback never cancels, so
        /// without one the read always runs to the end or to an error.
        /// </summary>
        private bool SignalProgress(int count)
        {
            return (_progressDelegate != null && _progressDelegate(_symbolTableSize, count));
        }

        /// <summary>
        /// Clearing the callback after the call keeps a second completion path from reporting
        /// twice.
        /// </summary>
        private void SignalReadTableFinished()
        {
            if (_finishedDelegate != null)
            {
                List<string> warnings = new List<string>();
                foreach (ParameterDescriptor paramDesc in _duplicateParameterDescriptors)
                {
                    warnings.Add("Duplicate symbol table entry ignored: " + paramDesc.Name);
                }
                _finishedDelegate(this, warnings);
                _finishedDelegate = null;
            }
        }

        /// <summary>
        /// Clearing the callback makes any later failure report silent.
        /// </summary>
        private void SignalReadTableError(string errorMsg)
        {
            if (_errorDelegate != null)
            {
                _errorDelegate(errorMsg);
                _errorDelegate = null;
            }
        }

        #endregion

        /// <summary>
        /// This and the other dictionary properties below return one shared empty table, because a
        /// device symbol table supplies only parameter descriptors.
        /// </summary>
        public IDictionary BitVectorEventDescriptors
        {
            get { return _emptyHashTable; }
        }

        public IDictionary EnumerationDescriptors
        {
            get { return _emptyHashTable; }
        }

        public IDictionary EventStatusDescriptors
        {
            get { return _emptyHashTable; }
        }

        public NonVolatileProtocolType NonVolatileProtocol
        {
            get { return NonVolatileProtocolType.None; }
        }

        public XcpApplicationProtocolConfiguration XcpApplicationProtocolConfiguration
        {
            get { return null; }
        }

        public IDictionary LookupTableDescriptors
        {
            get { return _emptyHashTable; }
        }

        public ApplicationIdentifier Identifier
        {
            get { return _appId; }
        }

        public IDictionary FunctionDescriptors
        {
            get { return _emptyHashTable; }
        }

        /// <summary>
        /// Both this and Specification fall back to the application identifier's text, since the
        /// device supplies no separate description.
        /// </summary>
        public string ApplicationDescription
        {
            get { return _appId.ToString(); }
        }

        public string Specification
        {
            get { return _appId.ToString(); }
        }

        public IDictionary ParameterDescriptors
        {
            get { return _parameterDescriptors; }
        }

        /// <summary>
        /// Combines the setting entries of every descriptor collection, plus all logic manager
        /// entries, and Union drops repeated items. Here only ParameterDescriptors can contribute,
        /// because the other collections are empty.
        /// </summary>
        public IEnumerable<IParameterDescriptor> Settings
        {
            get
            {
                return StructureParameterDescriptors.Values.Where(delegate(StructureParameterDescriptor strucDesc) { return strucDesc.IsSetting; })
                    .Cast<IParameterDescriptor>()
                    .Union(ParameterDescriptors.Values.Cast<ParameterDescriptor>().Where(delegate(ParameterDescriptor paramDesc) { return paramDesc.IsSetting; })
                    .Cast<IParameterDescriptor>())
                    .Union(ArrayDescriptors.Values.Cast<ParameterDescriptor>().Where(delegate(ParameterDescriptor arrayDesc) { return arrayDesc.IsSetting; })
                    .Cast<IParameterDescriptor>())
                    .Union(LookupTableDescriptors.Values.Cast<LookupTableDescriptor>().Where(delegate(LookupTableDescriptor lookupDesc) { return lookupDesc.IsSetting; })
                    .Cast<IParameterDescriptor>())
                    .Union(LogicManagerDescriptors.Values.Cast<IParameterDescriptor>());
            }
        }

        public FunctionDescriptor NonVolatileGroupPrepareFunction
        {
            get { return null; }
        }

        public uint? IdentifierAddress
        {
            get { return null; }
        }

        public IDictionary ArrayDescriptors
        {
            get { return _emptyHashTable; }
        }

        public SecurityDescriptor SecurityDescriptor
        {
            get { return null; }
        }

        public bool SupportsServlinkSecurity
        {
            get { return false; }
        }

        public bool SupportsXcpSecurity
        {
            get { return false; }
        }

        public IDictionary LogicManagerDescriptors
        {
            get { return _emptyHashTable; }
        }

        /// <summary>
        /// A new empty dictionary is built on each access, so adding to it has no effect on the
        /// document.
        /// </summary>
        public Dictionary<ParameterName, StructureParameterDescriptor> StructureParameterDescriptors
        {
            get { return new Dictionary<ParameterName, StructureParameterDescriptor>(); }
        }

        /// <summary>
        /// Throws, because the symbol table gives no non-volatile group ids; callers must not read
        /// this.
        /// </summary>
        public uint[] NonVolatileGroupIds
        {
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Throws, because byte order is unknown from the symbol table; callers must not read this.
        /// </summary>
        public bool IsMostSignificantByteFirst
        {
            get { throw new NotSupportedException(); }
        }

        public IDictionary GroupDescriptors
        {
            get { return _emptyHashTable; }
        }

        public bool SupportsGroups
        {
            get { return false; }
        }

        public IFunctionDescriptor NonVolatileGroupSaveFunction
        {
            get { return null; }
        }

        public bool StrictSpecificationCompatibility
        {
            get { return false; }
        }

        public bool AllowSettingsGroupCombinations
        {
            get { return true; }
        }

        public bool EnforceStrictSettingsConversion
        {
            get { return true; }
        }

        public bool AllowPartialSettingsCreation
        {
            get { return false; }
        }

        public bool AllowSettingsCreationFromDefaultValues
        {
            get { return false; }
        }

        public FunctionCommandDescriptor LockIOCommand
        {
            get { return null; }
        }

        public FunctionCommandDescriptor SaveValuesCommand
        {
            get { return null; }
        }

        private ISession _session;
        private ProgressDelegate _progressDelegate;
        private ReadSymbolTableFinished _finishedDelegate;
        private ReadSymbolTableError _errorDelegate;

        private GetSymbolTableSize _getSymbolTableSizeRequest;
        private GetSymbolTable _getSymbolTableRequest;
        private uint _symbolTableSize;
        private readonly ApplicationIdentifier _appId;
        /// <summary>
        /// Keyed by descriptor name; filled only by OnGetSymbolTableReply.
        /// </summary>
        private IDictionary _parameterDescriptors = new Hashtable();
        /// <summary>
        /// Holds later entries whose names were already present; used only to build the finished
        /// warnings.
        /// </summary>
        private List<ParameterDescriptor> _duplicateParameterDescriptors = new List<ParameterDescriptor>();
        private Hashtable _emptyHashTable = new Hashtable();
    }
}
