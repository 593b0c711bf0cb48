// Reading the arrays of one lookup table of a device into a settings file.
using System;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.Sid;

namespace Obtanix.Settings
{
    /// <summary>
    /// Reads every array of the table; once all have reported, adds the table to the settings file
    /// when all are valued and calls finished.
    /// </summary>
    public class ReadLookupTableOperation
    {
        private readonly ISettingsFile _settingsFile;
        private Action<ReadLookupTableOperation> _finished;
        private int _pendingReads;

        public ReadLookupTableOperation(ISettingsFile settingsFile, LookupTableParameter parameter, int priority, Action<ReadLookupTableOperation> finished)
        {
            _settingsFile = settingsFile;
            Parameter = parameter;
            _finished = finished;
            IArrayParameter[] arrays = parameter.AllArrays.ToArray();
            _pendingReads = arrays.Length;
            foreach (IArrayParameter array in arrays)
            {
                array.SubscribeValueUpdatedNoImmediateCallback(ArrayUpdated);
            }
            foreach (IArrayParameter array in arrays)
            {
                array.UpdateValue(priority);
            }
        }

        public LookupTableParameter Parameter { get; private set; }

        public bool Successful { get; private set; }

        public void Abort()
        {
            _finished = null;
            Unsubscribe();
        }

        private void ArrayUpdated(IUpdateValue array)
        {
            if (--_pendingReads > 0)
            {
                return;
            }
            Unsubscribe();
            if (_finished == null)
            {
                return;
            }
            if (Parameter.IsValued)
            {
                try
                {
                    _settingsFile.AddSetting(Parameter.Descriptor, Parameter.OutputArray.TextValue,
                        Parameter.IndexArrays.Select(index => index.TextValue).ToList());
                    Successful = true;
                }
                catch (Exception ex)
                {
                    DeviceSettings.TraceSaveError(Parameter, Parameter.Name.ToString(), ex.Message);
                }
            }
            _finished(this);
        }

        private void Unsubscribe()
        {
            foreach (IArrayParameter array in Parameter.AllArrays)
            {
                array.ValueUpdated -= ArrayUpdated;
            }
        }
    }
}
