/*
 * Runs a settings conversion on a background thread. It builds a target settings file from a
 * source settings file against a target SID document, and gives derived classes protected helpers
 * that read source settings, resolve target descriptors, fetch or create target settings and
 * validate values. Convert creates the target SettingsFile, stores the message sink and callbacks,
 * and starts a thread on the abstract RunConversion. During the run, EditSettings marshals an
 * editor onto the synchronizer's thread and blocks the conversion thread until the editor reports
 * completion. Derived code reports the outcome with FinishSettingsConversion or
 * SignalConversionFailed, which post the stored callbacks through the synchronizer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.SettingsConversion;
using Obtanix.Utility;

namespace Obtanix.Settings
{
    /// <summary>
    /// Derived classes supply CanConvert and RunConversion; everything that touches TargetSettings
    /// depends on Convert having run first.
    /// </summary>
    public abstract class SettingsConversion
    {
        // This lock object is used to suspend the conversion thread until the setting value editor has been closed
        private readonly object _editSettingsWaitObject = new object();
        /// <summary>
        /// Read and written only while holding _editSettingsWaitObject; false while an edit is
        /// pending and true once EditSettingsFinished has run.
        /// </summary>
        private bool _editSettingsDone = false;
        private ISettingsEditor _settingsEditor = null;
        private readonly ISidDocument _targetSidDocument;
        private readonly SettingsFile _sourceSettings;
        /// <summary>
        /// Stays null until Convert runs, so TargetSettings and every helper that uses it fail
        /// before then.
        /// </summary>
        private SettingsFile _targetSettings;
        private readonly string _settingsConversionDirectory;
        /// <summary>
        /// Used two ways: a blocking Invoke to show the editor, and a non-blocking BeginInvoke to
        /// deliver the finished or failed callbacks.
        /// </summary>
        private readonly ISynchronizeInvoke _synchronizer;
        private Thread _conversionThread;
        private IUserMessages _userMessages;
        /// <summary>
        /// Both callbacks are set by Convert and cleared by ClearListeners; the posting methods
        /// copy them to locals before the null check.
        /// </summary>
        private Action<SettingsFile> _conversionFinished;
        private Action<string> _conversionFailed;


        protected SettingsConversion(ISidDocument targetSidDocument, SettingsFile originalSettings, ISettingsEditor settingsEditor, string settingsConversionDirectory, ISynchronizeInvoke synchronizer)
        {
            _targetSidDocument = targetSidDocument;
            _sourceSettings = originalSettings;
            _settingsEditor = settingsEditor;
            _settingsConversionDirectory = settingsConversionDirectory;
            _synchronizer = synchronizer;
        }

        /// <summary>
        /// Stops the conversion thread only if Convert has started one; a second call does nothing
        /// because the field is cleared.
        /// </summary>
        public virtual void Dispose()
        {
            if (_conversionThread != null)
            {
                _conversionThread.Abort();
                _conversionThread = null;
            }
        }


        #region ISettingsConversion Members

        public abstract bool CanConvert { get; }

        #endregion


        protected ISidDocument TargetSidDocument
        {
            get { return _targetSidDocument; }
        }

        protected SettingsFile SourceSettings
        {
            get { return _sourceSettings; }
        }

        protected SettingsFile TargetSettings
        {
            get { return _targetSettings; }
        }

        protected IUserMessages UserMessages
        {
            get { return _userMessages; }
        }

        public void Convert(string fileName, IUserMessages userMessages, Action<SettingsFile> conversionFinished, Action<string> conversionFailed)
        {
            // The target starts from the source settings bound to the target SID document under
            // the new file name, with a difference record between the source file path and that
            // name.
            _targetSettings = new SettingsFile(SourceSettings, TargetSidDocument, fileName, new SettingsFileDifference(SourceSettings.FilePath, fileName));
            _userMessages = userMessages;
            _conversionFinished = conversionFinished;
            _conversionFailed = conversionFailed;

            // Convert returns at once; results arrive later through the callbacks posted by
            // FinishSettingsConversion or SignalConversionFailed.
            _conversionThread = new Thread(RunConversion);
            _conversionThread.Name = GetType() + " _conversionThread";
            // A background thread does not keep the process alive if the application exits
            // mid-conversion.
            _conversionThread.IsBackground = true;
            _conversionThread.Start();
        }

        // This must be called by ConversionStateMachine before the SettingsConversion object falls out of scope
        public void ClearListeners()
        {
            _conversionFailed = null;
            _conversionFinished = null;
        }

        protected abstract void RunConversion();



        public void RemoveSettingFromTarget(string settingName)
        {
            // The name is resolved through the target descriptor first, so an unknown name throws
            // from GetTargetDescriptor before anything is removed.
            TargetSettings.RemoveSetting(GetTargetDescriptor(new ParameterName(settingName)).Name);
        }


        // CDM API

        /// <summary>
        /// Displays a custom editor based on the source settings for each of the specified settings. The caller must yield the UI thread or the editors will appear frozen.
        /// </summary>
        /// <param name="settingsNames"></param>
        public void EditSettings(IEnumerable<string> settingsNames)
        {
            // Resolved on the calling thread before the editor is shown, so an unknown name or a
            // setting missing from the target throws without opening an editor.
            IList<IParameterDescriptor> descriptors = GetTargetDescriptors(settingsNames);
            lock (_editSettingsWaitObject)
            {
                // Reset so that the completion flag from a previous edit cannot let this call
                // return early.
                _editSettingsDone = false;
            }

            // Invoke waits only until the editor's EditSettings call returns; completion is
            // reported separately when the editor calls EditSettingsFinished.
            _synchronizer.Invoke((Action) (() =>
                                           _settingsEditor.EditSettings(TargetSettings, descriptors, EditSettingsFinished)),
                                 null);

            // Pulse is not remembered, so completion is also recorded in a flag. If the editor
            // calls EditSettingsFinished before this thread reaches Wait, the flag is already set.
            lock (_editSettingsWaitObject)
            {
                // Wait pending setting change editing has finished
                while (!_editSettingsDone)
                {
                    // Wait releases the lock while blocked, which lets EditSettingsFinished take
                    // it, set the flag and pulse.
                    Monitor.Wait(_editSettingsWaitObject);
                }
            }
        }

        /// <summary>
        /// Throws instead of returning null, so callers can use the result directly;
        /// OriginalSettingsContains relies on this throw.
        /// </summary>
        protected IParameter GetOriginalSetting(string settingName)
        {
            IParameter setting = SourceSettings.GetIParameter(new ParameterName(settingName));

            if (setting == null)
            {
                throw new Exception("ISettingsAccess.GetOriginalSetting: Setting not found: " + settingName);
            }

            return setting;
        }

        /// <summary>
        /// When the setting is absent and creation is allowed, a plain ParameterDescriptor is added
        /// with a null second argument and a LogicManagerDescriptor through its own overload; any
        /// other descriptor type throws.
        /// </summary>
        protected IParameter GetTargetSetting(IParameterDescriptor descriptor, bool createIfDoesNotExist)
        {
            IParameter setting = TargetSettings.GetIParameter(descriptor.Name);

            if (setting == null)
            {
                if (createIfDoesNotExist == false)
                {
                    throw new Exception("ISettingsAccess.GetTargetSetting: Setting not found: " + descriptor.Name.DisplayName);
                }
                else
                {
                    if (descriptor is ParameterDescriptor)
                    {
                        setting = TargetSettings.AddSetting((ParameterDescriptor) descriptor, null);
                    }
                    else if (descriptor is LogicManagerDescriptor)
                    {
                        setting = TargetSettings.AddSetting((LogicManagerDescriptor) descriptor);
                    }
                    else
                    {
                        throw new Exception("ISettingsAccess.GetTargetSetting: Descriptor type not supported: " + descriptor.Name);
                    }
                }
            }

            return setting;
        }

        /// <summary>
        /// Never returns null: a failed search becomes an exception naming the setting.
        /// </summary>
        protected IParameterDescriptor GetTargetDescriptor(ParameterName settingName)
        {
            IParameterDescriptor descriptor = SearchTargetDescriptor(settingName);

            if (descriptor == null)
            {
                throw new Exception("ISettingsAccess.GetTargetDescriptor: Setting descriptor not found: " + settingName);
            }

            return descriptor;
        }

        /// <summary>
        /// Sources are checked in a fixed order (parameters, lookup tables, arrays, logic managers,
        /// structure parameters) and the first match wins; an entry that is not an
        /// IParameterDescriptor yields null and therefore a not-found error.
        /// </summary>
        private IParameterDescriptor SearchTargetDescriptor(ParameterName settingName)
        {
            if (TargetSidDocument.ParameterDescriptors.Contains(settingName))
            {
                return TargetSidDocument.ParameterDescriptors[settingName] as IParameterDescriptor;
            }
            
            if (TargetSidDocument.LookupTableDescriptors.Contains(settingName))
            {
                return TargetSidDocument.LookupTableDescriptors[settingName] as IParameterDescriptor;
            }

            if (TargetSidDocument.ArrayDescriptors.Contains(settingName))
            {
                // Output and index arrays are refused here because they belong to a lookup table
                // and are to be reached through it.
                if (ArrayIsOutputArrayOrIndexArray(settingName))
                {
                    throw new Exception(string.Format("Setting descriptor {0} is either an output array or an index array. It must be retrieved using corresponding lookup table.", settingName));
                }

                return TargetSidDocument.ArrayDescriptors[settingName] as IParameterDescriptor;
            }

            if (TargetSidDocument.LogicManagerDescriptors.Contains(settingName))
            {
                return TargetSidDocument.LogicManagerDescriptors[settingName] as IParameterDescriptor;
            }

            if (TargetSidDocument.StructureParameterDescriptors.ContainsKey(settingName))
            {
                return TargetSidDocument.StructureParameterDescriptors[settingName];
            }

            // setting descriptor not found
            return null;
        }

        /// <summary>
        /// Throws when the setting is not a basic parameter or when it rejects the value; returns
        /// normally only for a valid value.
        /// </summary>
        protected void ValidateValue(IParameter setting, TextValue value)
        {
            IBasicParameter basicSetting = setting as IBasicParameter;
            if (!(setting is IBasicParameter))
            {
                throw new Exception("ISettingsAccess.ValidateValue: Setting is not a supported type: " + setting.Name.DisplayName);
            }

            if (!basicSetting.IsValidValue(value))
            {
                throw new Exception(string.Format("ISettingsAccess.ValidateValue: Value {0} is not valid for setting {1}.", value, setting.Name.DisplayName));
            }
        }

        /// <summary>
        /// True when the name is itself a lookup table descriptor or names any index array of any
        /// lookup table; the scan visits every table and stops at the first match.
        /// </summary>
        private bool ArrayIsOutputArrayOrIndexArray(ParameterName settingName)
        {
            // descriptor is an output array
            if (TargetSidDocument.LookupTableDescriptors.Contains(settingName))
            {
                return true;
            }

            // descriptor is an index array of some lookup table
            foreach (LookupTableDescriptor lookupTableDescriptor in TargetSidDocument.LookupTableDescriptors.Values)
            {
                foreach (ParameterDescriptor indexArrayDescriptor in lookupTableDescriptor.IndexArrayDescriptors)
                {
                    if (settingName.Equals(indexArrayDescriptor.Name))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Every name must have a target descriptor and an existing target setting; the first
        /// failure throws, and an empty input returns an empty list.
        /// </summary>
        private IList<IParameterDescriptor> GetTargetDescriptors(IEnumerable<string> settingsNames)
        {
            List<IParameterDescriptor> descriptors = new List<IParameterDescriptor>();
            
            foreach (string settingName in settingsNames)
            {
                IParameterDescriptor targetDescriptor = GetTargetDescriptor(new ParameterName(settingName));

                if(TargetSettings.GetIParameter(targetDescriptor.Name) == null)
                {
                    throw new Exception("ISettingsAccess.GetDescriptors: Setting not found: " + settingName);
                }
                
                descriptors.Add(targetDescriptor);
            }

            return descriptors;
        }

        /// <summary>
        /// Passed to the editor as its completion callback; the flag is set under the lock so it is
        /// recorded even if this runs before EditSettings reaches Wait.
        /// </summary>
        private void EditSettingsFinished()
        {
            lock (_editSettingsWaitObject)
            {
                // signal the thread waiting on editing done to continue
                _editSettingsDone = true;
                Monitor.Pulse(_editSettingsWaitObject);
            }
        }

        /// <summary>
        /// The partial flag is updated on the conversion thread before the callback is posted, so
        /// the receiver sees the final flag.
        /// </summary>
        protected void FinishSettingsConversion()
        {
            UpdateTargetSettingsPartialFlag();
            
            Action<SettingsFile> conversionFinished = _conversionFinished;
            if (conversionFinished != null)
            {
                // BeginInvoke does not wait for the callback, so the conversion thread can end
                // without blocking on the synchronizer's thread.
                _synchronizer.BeginInvoke((Action) (() => conversionFinished.Invoke(TargetSettings)), null);
            }
        }

        /// <summary>
        /// The receiver gets e.ToString(), the exception type, message and stack trace as one
        /// string.
        /// </summary>
        protected void SignalConversionFailed(Exception e)
        {
            Action<string> conversionFailed = _conversionFailed;
            if (conversionFailed != null)
            {
                _synchronizer.BeginInvoke((Action) (() => conversionFailed.Invoke(e.ToString())), null);
            }
        }

        /// <summary>
        /// Missing parameters are display names declared by the target SID document but absent from
        /// the target file; for example, declared A, B, C with target holding A and C gives {B}.
        /// </summary>
        private void UpdateTargetSettingsPartialFlag()
        {
            IEnumerable<string> missingParameters = TargetSidDocument.Settings.Select(setting => setting.Name.DisplayName).
                Except(TargetSettings.Cast<IParameter>().Select(param => param.Name.DisplayName));
                        

            // Partial is set only when the document does not support groups and at least one name
            // is missing; with groups supported it is always cleared.
            bool setPartialFlag = !TargetSidDocument.SupportsGroups && EnumerableExtensions.Count(missingParameters) > 0;
            // The source file's load message and its warning setting are carried over to the
            // target with the flag.
            TargetSettings.UpdatePartialFlag(setPartialFlag, SourceSettings.LoadMessage, SourceSettings.ShowLoadMessageAsWarning);
        }


        /// <summary>
        /// An IUserMessages whose members all discard their input.
        /// </summary>
        private class NullUserMessages : IUserMessages
        {
            public void AddError(string error)
            { }

            public void AddWarning(string warning)
            { }

            public void AddInformation(string information)
            { }

            public void ClearMessages()
            { }

            public void RemoveMessage(string message)
            {}
        }
    }
}
