/*
 * Copies setting values from a settings file onto a device's target parameters, one parameter kind
 * at a time: basic parameters, then arrays, lookup tables, logic managers and finally structures.
 * It works as a resumable state machine, and each call to WriteNextSetting runs the current step.
 * A Begin step looks up a source value for every target by name, reports targets with no usable
 * source as Skipped, starts asynchronous writes and moves to its End step. The End step keeps
 * returning true until the shared pending-write count reaches zero. Write completions flow through
 * SettingWrittenListener objects back to the caller's delegate, and the final step returns false
 * and rewinds to the first step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SystemExtensions;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Settings
{
    /// <summary>
    /// This class is used to write setting values to a target ParameterDocument.
    /// The setting values are taken recursively from a specified source ParameterDocument.
    /// </summary>
    /// <example>
    /// SettingsLoader settingsLoader = new SettingsLoader(parameterDocument, parameters, arrayParameters, lookupTableParameters, logicManagerParameters, structureParameters);
    /// settingsLoader.SetSettingsFile(settingsFile);
    /// bool allWritesComplete = false;
    /// while (!allWritesComplete)
    /// allWritesComplete = settingsLoader.WriteNextSetting(settingWrittenDelegate);
    /// </example>
    internal class SettingsLoader
    {
        #region private members

        /// <summary>
        /// Each step returns true while the load still has work or writes in flight, and returns
        /// false only once every kind has finished.
        /// </summary>
        private delegate bool StepActionDelegate();

        /// <summary>
        /// Parameters to be written, one collection per kind; each step writes only those targets
        /// whose name also has a valid source in the settings file.
        /// </summary>
        private readonly IEnumerable<IBasicParameter> _targetBasicParameters;
        private readonly IEnumerable<IArrayParameter> _targetArrayParameters;
        private readonly IEnumerable<LookupTableParameter> _targetLookupTableParameters;
        private readonly IEnumerable<ILogicManagerParameter> _targetLogicManagerParameters;
        private readonly IEnumerable<StructureParameter> _targetStructureParameters;

        /// <summary>
        /// Source of values; it must be set through SetSettingsFile before the first
        /// WriteNextSetting, since every Begin step reads it.
        /// </summary>
        private ISettingsFile _settingsFile;
        /// <summary>
        /// Number of writes started by the current step and not yet reported. Begin steps reset it,
        /// completion handlers decrement it, and End steps advance only when it is zero.
        /// </summary>
        private int _pendingWritesCount;
        /// <summary>
        /// Caller's delegate from the latest WriteNextSetting call; it receives the Skipped,
        /// Success and Error reports.
        /// </summary>
        private WriteSettingDelegate _settingWritten;
        /// <summary>
        /// Current state of the machine. It is swapped to Step_NotifySkippedSettings while skipped
        /// settings are reported, then to the step's End state before any write starts.
        /// </summary>
        private StepActionDelegate _currentStepAction;

        /// <summary>
        /// Listeners for writes still in flight, kept so Abort can reach them; a completed listener
        /// removes itself.
        /// </summary>
        private List<SettingWrittenListener> _writeListeners = new List<SettingWrittenListener>();
        /// <summary>
        /// One entry per lookup table being loaded, each counting the arrays it still waits on.
        /// </summary>
        private List<LookupTableWrite> _pendingLookupTableWrites = new List<LookupTableWrite>();
        private readonly IParameterDocument _parameterDocument;

        /// <summary>
        /// Pairs a target array with the element values taken from the matching source array, so
        /// that each array used by lookup tables is written only once.
        /// </summary>
        private struct ArrayAndValue
        {
            public IArrayParameter Array;
            public TextValue[] Value;

            public ArrayAndValue(IArrayParameter array, TextValue[] value)
            {
                Array = array;
                Value = value;
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Starts the machine at the basic-parameter step, with the WriteValue2/WriteValues2 path
        /// selected by default.
        /// </summary>
        public SettingsLoader(IParameterDocument parameterDocument, ICollection parameters, ICollection arrayParameters, ICollection lookupTableParameters, ICollection logicManagerParameters, ICollection structureParameters)
        {
            _parameterDocument = parameterDocument;

            // Cast wraps the collections without copying their contents, so they are enumerated
            // afresh on each step. An element of the wrong type only throws InvalidCastException
            // when its step runs, not here.
            _targetBasicParameters = parameters.Cast<IBasicParameter>();
            _targetArrayParameters = arrayParameters.Cast<IArrayParameter>();
            _targetLookupTableParameters = lookupTableParameters.Cast<LookupTableParameter>();
            _targetLogicManagerParameters = logicManagerParameters.Cast<ILogicManagerParameter>();
            _targetStructureParameters = structureParameters.Cast<StructureParameter>();

            _currentStepAction = Step1_BeginLoadBasicParameters;

            ExpectSaveValuesAfterLoad = true;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the SettingsLoader will expect to have SaveValues() called
        /// on the parameters being written to.
        /// </summary>
        public bool ExpectSaveValuesAfterLoad
        {
            // When true, basic and array writes go through WriteValue2 and WriteValues2; otherwise
            // they use WriteValue and WriteValues. Logic-manager and structure writes do not
            // consult this flag.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether a write has failed.
        /// </summary>
        public bool WriteHasFailed
        {
            // Set to true by SignalSettingWritten on any Error result, including writes that threw
            // when started. Skipped settings do not set it, and nothing here resets it.
            get;
            private set;
        }

        /// <summary>
        /// Sets the devices current settings file, used as the source settings.
        /// </summary>
        /// <param name="settingsFile"></param>
        public void SetSettingsFile(ISettingsFile settingsFile)
        {
            _settingsFile = settingsFile;
        }

        /// <summary>
        /// Cancels all of the current writes.
        /// </summary>
        public void Abort()
        {
            // Each listener asks its parameter to abort and drops its callback, so a later
            // completion no longer reaches SettingWritten or the caller; the pending count is left
            // as it was.
            foreach (SettingWrittenListener writeListener in _writeListeners)
            {
                writeListener.Abort();
            }
            _writeListeners.Clear();
        }

        /// <summary>
        /// Writes the next setting.
        /// Note: This method will perform multiple actions each time it is called.
        /// </summary>
        /// <param name="writeSettingDelegate"></param>
        /// <returns></returns>
        public bool WriteNextSetting(WriteSettingDelegate writeSettingDelegate)
        {
            // The delegate is replaced on each call, so completions that arrive later report to
            // the most recently supplied one.
            _settingWritten = writeSettingDelegate;

            // Runs only the current state; a Begin step may chain straight into its End step, and
            // on into later kinds when no writes remain pending.
            return _currentStepAction();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Looks up each target by name in the settings file, reports skips, then starts one write
        /// per matched target. For example, three targets with two found and valued give a pending
        /// count of 2, one Skipped report and two writes.
        /// </summary>
        public bool Step1_BeginLoadBasicParameters()
        {
            // Holding state while skipped settings are reported, so a WriteNextSetting call made
            // from the caller's delegate just returns true instead of re-entering this step.
            _currentStepAction = Step_NotifySkippedSettings;

            IEnumerable<IBasicParameter> sourceBasicSettings = GetSourceSettingsAndNotifySkipped(_targetBasicParameters,
                                                                                                   targetSetting => _settingsFile.Parameter(targetSetting.Name),
                                                                                                   IsValidBasicParameter);

            // Set before any write starts, because a write that completes synchronously can call
            // back into WriteNextSetting, which must then run the End step.
            _currentStepAction = Step2_EndLoadBasicParameters;

            foreach (IBasicParameter targetParameter in _targetBasicParameters.Intersect(sourceBasicSettings, new CompareParameterName<IBasicParameter>()))
            {
                // Intersect yields the targets, so the matching source is fetched again by name to
                // obtain its value.
                IBasicParameter sourceParameter = sourceBasicSettings.First(sourceSetting => sourceSetting.Name.Equals(targetParameter.Name));

                // Registered before the write starts, so Abort can cancel it and the completion
                // handler can remove it.
                SettingWrittenListener listener = CreateListener(targetParameter,
                                                                 targetParameter.Descriptor.CommunicationProperties.ToString(),
                                                                 SettingWritten);

                try
                {
                    if (ExpectSaveValuesAfterLoad)
                    {
#pragma warning disable 618
                        targetParameter.WriteValue2(sourceParameter.TextValue, listener.ParameterWriteFinished);
#pragma warning restore 618
                    }
                    else
                    {
#pragma warning disable 618
                        targetParameter.WriteValue(sourceParameter.TextValue, listener.ParameterWriteFinished);
#pragma warning restore 618
                    }
                }
                catch (Exception ex)
                {
                    // A write that throws still counts as done: it is traced, marked Error and
                    // passed to SettingWritten, so the pending count drops and the caller is told.
                    DeviceSettings.TraceWriteError(targetParameter, targetParameter.Descriptor.CommunicationProperties.ToString(), ex.Message);
                    listener.Result = WriteSettingResult.Error;
                    SettingWritten(listener);
                }
            }

            // If a completion inside the loop re-entered WriteNextSetting and the machine has
            // already moved past this kind, that call did the work. This step then just reports
            // that more remains, rather than running a stale step.
            if (_currentStepAction != Step2_EndLoadBasicParameters)
            {
                return true;
            }

            // Otherwise checks completion at once; with no pending writes, for example when no
            // source was found, this advances straight to arrays.
            return _currentStepAction();
        }

        private static bool IsValidBasicParameter(IBasicParameter parameter)
        {
            // Derived parameters and parameters without a value are treated as missing and
            // reported as Skipped.
            return parameter != null && !parameter.IsDerived && parameter.IsValued;
        }

        private SettingWrittenListener CreateListener(IParameter parameter, string identifier, Action<SettingWrittenListener> settingWrittenAction)
        {
            var listener = new SettingWrittenListener(parameter, identifier, settingWrittenAction);
            _writeListeners.Add(listener);

            return listener;
        }

        /// <summary>
        /// Stays in this state, returning true, until every basic write has reported back, then
        /// begins arrays within the same call.
        /// </summary>
        private bool Step2_EndLoadBasicParameters()
        {
            if (_pendingWritesCount > 0)
            {
                return true;
            }

            _currentStepAction = Step3_BeginArrays;
            return Step3_BeginArrays();
        }

        /// <summary>
        /// Completion handler for basic, array, logic-manager and structure writes, giving the
        /// caller one report per finished write.
        /// </summary>
        private void SettingWritten(SettingWrittenListener listener)
        {
            _writeListeners.Remove(listener);
            --_pendingWritesCount;

            SignalSettingWritten(listener.Result, listener.ParameterName);
        }

        /// <summary>
        /// Array writes made for lookup tables are not reported one by one. Each pending table is
        /// offered the finished array and reports under the table's own name once all of its arrays
        /// are done.
        /// </summary>
        private void LookupTableArrayWriteFinished(SettingWrittenListener listener)
        {
            _writeListeners.Remove(listener);
            --_pendingWritesCount;

            foreach (LookupTableWrite lookupTableWrite in _pendingLookupTableWrites)
            {
                lookupTableWrite.ArrayWriteFinished(listener, SignalSettingWritten);
            }
        }

        /// <summary>
        /// All results pass through here, so WriteHasFailed reflects every Error the caller is
        /// shown.
        /// </summary>
        private void SignalSettingWritten(WriteSettingResult result, ParameterName name)
        {
            if (result == WriteSettingResult.Error)
            {
                WriteHasFailed = true;
            }

            _settingWritten(result, name);
        }

        /// <summary>
        /// Follows the same pattern as the basic step for arrays; the source is fetched with
        /// GetArrayParameter and only needs to be non-null.
        /// </summary>
        private bool Step3_BeginArrays()
        {
            _currentStepAction = Step_NotifySkippedSettings;

            IEnumerable<IArrayParameter> sourceArraySettings = GetSourceSettingsAndNotifySkipped(_targetArrayParameters,
                                                                                                  targetSetting => _settingsFile.GetArrayParameter(targetSetting.Name),
                                                                                                  IsValidParameter);

            _currentStepAction = Step4_EndLoadArrays;

            foreach (IArrayParameter targetArray in _targetArrayParameters.Intersect(sourceArraySettings, new CompareParameterName<IArrayParameter>()))
            {
                IArrayParameter sourceArray = sourceArraySettings.First(sourceSetting => sourceSetting.Name.Equals(targetArray.Name));
                // The whole element list of the source array is written into the target.
                WriteArray(targetArray, sourceArray.TextValue.Elements, SettingWritten);
            }

            if (_currentStepAction != Step4_EndLoadArrays)
            {
                return true;
            }

            return _currentStepAction();
        }

        /// <summary>
        /// Only null counts as missing for arrays, lookup tables, logic managers and structures.
        /// </summary>
        private static bool IsValidParameter<T>(T parameter) where T : IParameter
        {
            return parameter != null;
        }

        /// <summary>
        /// Writes all elements of value starting at element 0, choosing the write call from
        /// ExpectSaveValuesAfterLoad. The supplied action receives the listener when the write
        /// completes or when the call throws.
        /// </summary>
        private void WriteArray(IArrayParameter targetArray, TextValue[] value, Action<SettingWrittenListener> settingWrittenAction)
        {
            SettingWrittenListener listener = CreateListener(targetArray,
                                                             targetArray.Descriptor.CommunicationProperties.ToString(),
                                                             settingWrittenAction);

            try
            {
                if (ExpectSaveValuesAfterLoad)
                {
#pragma warning disable 618
                    targetArray.WriteValues2(0, value, listener.ParameterWriteFinished);
#pragma warning restore 618
                }
                else
                {
#pragma warning disable 618
                    targetArray.WriteValues(0, value, listener.ParameterWriteFinished);
#pragma warning restore 618
                }
            }
            catch (Exception ex)
            {
                DeviceSettings.TraceWriteError(targetArray, targetArray.Descriptor.CommunicationProperties.ToString(), ex.Message);
                listener.Result = WriteSettingResult.Error;
                settingWrittenAction(listener);
            }
        }

        /// <summary>
        /// Waits for every array write, then begins lookup tables within the same call.
        /// </summary>
        private bool Step4_EndLoadArrays()
        {
            if (_pendingWritesCount > 0)
            {
                return true;
            }

            _currentStepAction = Step5_BeginLookupTables;
            return Step5_BeginLookupTables();
        }

        /// <summary>
        /// Lookup tables are written as their component arrays. Arrays used by several tables are
        /// collected by descriptor, so each one is written once.
        /// </summary>
        private bool Step5_BeginLookupTables()
        {
            _currentStepAction = Step_NotifySkippedSettings;

            IEnumerable<LookupTableParameter> sourceLookupTableSettings = GetSourceSettingsAndNotifySkipped(_targetLookupTableParameters,
                                                                                                            parameter => _settingsFile.GetTableParameter(parameter.Name),
                                                                                                            IsValidParameter);
            _currentStepAction = Step6_EndLoadLookupTables;

            IEnumerable<LookupTableParameter> sortedLookupTables = _targetLookupTableParameters.Intersect(sourceLookupTableSettings, new CompareParameterName<LookupTableParameter>());
            
            var lookupTableArrays = new Dictionary<ParameterDescriptor, ArrayAndValue>();
            foreach (LookupTableParameter targetLookupTable in sortedLookupTables)
            {
                LookupTableParameter sourceSettingLookupTable = sourceLookupTableSettings.First(sourceSetting => sourceSetting.Name.Equals(targetLookupTable.Name));

                AddArraysAndValues(lookupTableArrays, targetLookupTable, sourceSettingLookupTable);
            }

            // Replaces the table count set by GetSourceSettingsAndNotifySkipped, because
            // completions arrive per array and so the count must be of distinct arrays. For
            // example, two tables sharing one output array, each with one writable index array,
            // give 3.
            _pendingWritesCount = lookupTableArrays.Count;

            foreach (KeyValuePair<ParameterDescriptor, ArrayAndValue> pair in lookupTableArrays)
            {
                WriteArray(pair.Value.Array, pair.Value.Value, LookupTableArrayWriteFinished);
            }
            
            if (_currentStepAction != Step6_EndLoadLookupTables)
            {
                return true;
            }

            return _currentStepAction();
        }

        /// <summary>
        /// Registers the table for completion tracking, then adds its output array and each
        /// writable index array. An array is skipped if an earlier table already added one with the
        /// same descriptor, so the first table's source values are the ones written.
        /// </summary>
        private void AddArraysAndValues(Dictionary<ParameterDescriptor, ArrayAndValue> arraysAndValues, LookupTableParameter targetLookupTable, LookupTableParameter sourceSettingLookupTable)
        {
            _pendingLookupTableWrites.Add(new LookupTableWrite(targetLookupTable));

            if (!arraysAndValues.ContainsKey(targetLookupTable.OutputArray.Descriptor))
            {
                arraysAndValues.Add(targetLookupTable.OutputArray.Descriptor, new ArrayAndValue(targetLookupTable.OutputArray, sourceSettingLookupTable.OutputArray.TextValue.Elements));
            }

            for (int index = 0; index < targetLookupTable.IndexArrays.Length; ++index)
            {
                IArrayParameter indexArray = targetLookupTable.IndexArrays[index];
                // Index arrays are paired by position, so the source table needs at least as many
                // index arrays as the target.
                IArrayParameter sourcelookupTable = sourceSettingLookupTable.IndexArrays[index];

                // Read-only index arrays are neither written nor counted by LookupTableWrite.
                if (indexArray.IsWriteable && !arraysAndValues.ContainsKey(indexArray.Descriptor))
                {
                    arraysAndValues.Add(indexArray.Descriptor, new ArrayAndValue(indexArray, sourcelookupTable.TextValue.Elements));
                }
            }
        }

        /// <summary>
        /// Waits until every distinct lookup-table array has finished, then moves on to logic
        /// managers.
        /// </summary>
        private bool Step6_EndLoadLookupTables()
        {
            if (_pendingWritesCount > 0)
            {
                return true;
            }

            _currentStepAction = Step7_BeginLogicManagers;
            return Step7_BeginLogicManagers();
        }

        /// <summary>
        /// Logic managers are written with the source's Value through WriteValue, whatever
        /// ExpectSaveValuesAfterLoad says.
        /// </summary>
        private bool Step7_BeginLogicManagers()
        {
            _currentStepAction = Step_NotifySkippedSettings;

            IEnumerable<ILogicManagerParameter> sourceLogicManagerSettings = GetSourceSettingsAndNotifySkipped(_targetLogicManagerParameters,
                                                                                                              targetSetting => _settingsFile.GetLogicManagerParameter(targetSetting.Name),
                                                                                                              IsValidParameter);
            _currentStepAction = Step8_EndLoadLogicManagers;

            foreach (ILogicManagerParameter logicManager in _targetLogicManagerParameters.Intersect(sourceLogicManagerSettings, new CompareParameterName<ILogicManagerParameter>()))
            {
                ILogicManagerParameter sourceParameter = sourceLogicManagerSettings.First(sourceSetting => sourceSetting.Name.Equals(logicManager.Name));

                SettingWrittenListener listener = CreateListener(logicManager,
                                                                 logicManager.Descriptor.CommunicationProperties.ToString(),
                                                                 SettingWritten);

                try
                {
#pragma warning disable 618
                    logicManager.WriteValue(sourceParameter.Value, listener.ParameterWriteFinished);
#pragma warning restore 618
                }
                catch (Exception ex)
                {
                    DeviceSettings.TraceWriteError(logicManager, logicManager.Descriptor.CommunicationProperties.ToString(), ex.Message);
                    listener.Result = WriteSettingResult.Error;
                    SettingWritten(listener);
                }
            }

            if (_currentStepAction != Step8_EndLoadLogicManagers)
            {
                return true;
            }

            return _currentStepAction();
        }

        private bool Step8_EndLoadLogicManagers()
        {
            if (_pendingWritesCount > 0)
            {
                return true;
            }

            _currentStepAction = Step9_BeginStructures;
            return Step9_BeginStructures();
        }

        /// <summary>
        /// For structures, the source structure writes its own value into the parameter document.
        /// The target supplies the listener's parameter, its name and its trace identifier.
        /// </summary>
        private bool Step9_BeginStructures()
        {
            _currentStepAction = Step_NotifySkippedSettings;

            IEnumerable<StructureParameter> sourceStructureSettings = GetSourceSettingsAndNotifySkipped(_targetStructureParameters,
                                                                                                        parameter => _settingsFile.GetStructureParameter(parameter.Name),
                                                                                                        IsValidParameter);
            _currentStepAction = Step10_EndLoadStructures;

            foreach (StructureParameter structure in _targetStructureParameters.Intersect(sourceStructureSettings, new CompareParameterName<StructureParameter>()))
            {
                StructureParameter sourceValue = sourceStructureSettings.First(existingSetting => existingSetting.Name.Equals(structure.Name));
                SettingWrittenListener listener = CreateListener(structure,
                                                                 structure.Descriptor.Communication.ToString(),
                                                                 SettingWritten);

                try
                {
                    sourceValue.WriteValue(_parameterDocument, listener.ParameterWriteFinished);
                }
                catch (Exception ex)
                {
                    DeviceSettings.TraceWriteError(structure, structure.Descriptor.Communication.ToString(), ex.Message);
                    listener.Result = WriteSettingResult.Error;
                    SettingWritten(listener);
                }
            }

            if (_currentStepAction != Step10_EndLoadStructures)
            {
                return true;
            }

            return _currentStepAction();
        }

        /// <summary>
        /// Final state: once the structure writes are done, it rewinds to the first step and
        /// returns false. This is the only false result, and the rewind lets the same loader run
        /// again.
        /// </summary>
        private bool Step10_EndLoadStructures()
        {
            if (_pendingWritesCount > 0)
            {
                return true;
            }

            _currentStepAction = Step1_BeginLoadBasicParameters;
            return false;
        }

        /// <summary>
        /// Holding state that does nothing; each Begin step installs it while skipped settings are
        /// reported.
        /// </summary>
        private bool Step_NotifySkippedSettings()
        {
            return true;
        }

        /// <summary>
        /// Maps every target to its source through the lookup, keeps the sources that pass isValid
        /// and sets the pending count to how many were kept. Each target with no kept source of the
        /// same name is reported as Skipped. The list is built in full so the count and later
        /// lookups see the same items.
        /// </summary>
        private IEnumerable<T> GetSourceSettingsAndNotifySkipped<T>(IEnumerable<T> targetSettings, Func<T, T> getSourceSetting, Func<T, bool> isValid) where T : IParameter
        {
            List<T> result = targetSettings.Select(targetSetting => getSourceSetting(targetSetting))
                                           .Where(sourceSetting => isValid(sourceSetting))
                                           .ToList();
            _pendingWritesCount = result.Count;

            // Except also drops duplicate target names, so a repeated name is reported only once.
            IEnumerable<T> skippedSettings = targetSettings.Except(result, new CompareParameterName<T>());
            SignalSettingsSkipped(skippedSettings.Select(skippedSetting => skippedSetting.Name));

            return result;
        }

        private void SignalSettingsSkipped(IEnumerable<ParameterName> skippedSettingNames)
        {
            foreach (ParameterName skippedSettingName in skippedSettingNames)
            {
                _settingWritten(WriteSettingResult.Skipped, skippedSettingName);
            }
        }

        /// <summary>
        /// Matches parameters by name alone, so targets and sources can be intersected. Hashing
        /// uses only DisplayName, so names that compare equal must share a DisplayName for
        /// Intersect and Except to pair them.
        /// </summary>
        private class CompareParameterName<T> : IEqualityComparer<T> where T : IParameter
        {
            public bool Equals(T x, T y)
            {
                return x.Name.Equals(y.Name);
            }

            public int GetHashCode(T obj)
            {
                return obj.Name.DisplayName.GetHashCode();
            }
        }

        /// <summary>
        /// Links one parameter write to the loader: it records the write's result, traces failures
        /// under the identifier and hands itself to the completion action.
        /// </summary>
        private class SettingWrittenListener
        {
            private readonly IParameter _parameter;
            private readonly string _identifier;
            private Action<SettingWrittenListener> _valueWritten;

            public SettingWrittenListener(IParameter parameter, string identifier, Action<SettingWrittenListener> valueWritten)
            {
                _parameter = parameter;
                _identifier = identifier;
                _valueWritten = valueWritten;
            }

            public WriteSettingResult Result
            {
                get;
                set;
            }

            public ParameterName ParameterName
            {
                get
                {
                    return _parameter.Name;
                }
            }

            public void Abort()
            {
                _parameter.AbortWriteRequest();
                // With the action cleared, a completion that still arrives updates Result but
                // reports to no one.
                _valueWritten = null;
            }

            public void ParameterWriteFinished(bool didSucceed)
            {
                if (!didSucceed)
                {
                    DeviceSettings.TraceWriteError(_parameter, _identifier, "Write failed.");
                }

                Result = (didSucceed ? WriteSettingResult.Success : WriteSettingResult.Error);
                SignalValueWritten();
            }

            /// <summary>
            /// Works like ParameterWriteFinished for callbacks that also pass a name; the passed
            /// name is ignored in favour of the wrapped parameter's name.
            /// </summary>
            public void ParameterValueWritten(bool didSucceed, ParameterName parameterName)
            {
                if (!didSucceed)
                {
                    DeviceSettings.TraceWriteError(_parameter, _identifier, "Write failed.");
                }

                Result = (didSucceed ? WriteSettingResult.Success : WriteSettingResult.Error);
                SignalValueWritten();
            }

            private void SignalValueWritten()
            {
                if (_valueWritten != null)
                {
                    _valueWritten(this);
                }
            }
        }

        /// <summary>
        /// Tracks one lookup table across its array writes and reports a single table result when
        /// its last array finishes.
        /// </summary>
        private class LookupTableWrite
        {
            private readonly LookupTableParameter _lookupTable;
            private int _pendingArrayCount;
            private WriteSettingResult _result;

            public LookupTableWrite(LookupTableParameter lookupTable)
            {
                _lookupTable = lookupTable;
                // Expects one completion per writable index array plus one for the output array.
                // For example, three index arrays with two writable give 3.
                _pendingArrayCount = lookupTable.IndexArrays.Where(array => array.IsWriteable).Count() + 1;
                _result = WriteSettingResult.Success;
            }

            public void ArrayWriteFinished(SettingWrittenListener listener, Action<WriteSettingResult, ParameterName> writeCompletedAction)
            {
                // Every pending table sees every array completion, so arrays of other tables are
                // ignored here; an array shared with another table counts for both tables.
                if (!ContainsArray(listener.ParameterName))
                {
                    return;
                }

                --_pendingArrayCount;
                if (listener.Result != WriteSettingResult.Success)
                {
                    // Any non-Success result is kept, so one failed array makes the whole table
                    // report that result.
                    _result = listener.Result;
                }

                if (_pendingArrayCount == 0)
                {
                    writeCompletedAction(_result, _lookupTable.Name);
                }
            }

            private bool ContainsArray(ParameterName arrayName)
            {
                return _lookupTable.OutputArray.Name.Equals(arrayName)
                    || _lookupTable.IndexArrays.Any(array => array.Name.Equals(arrayName));
            }
        }

        #endregion
    }
}
