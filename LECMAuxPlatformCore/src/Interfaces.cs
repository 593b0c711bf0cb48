// Interfaces of the LECM Aux platform library: data items bound to XCP variables, user settings, snapshots and recorders.
using System;
using System.Windows.Input;
using LECMAuxPlatform.Core.Enumerations;
using LECMAuxPlatform.Core.Models;
using ObdaFen.Common.Settings;
using ObdaFen.Protocols.Xcp.Interfaces;

namespace LECMAuxPlatform.Core.Interfaces
{
    public interface IDataItem
    {
        string Name { get; }
        IXCPVariable Variable { get; }
        bool IsDataValid { get; }
        IConvertible Value { get; }
        DataItemValueUpdateType UpdateType { get; }
        void UpdateValue(IConvertible value);
        void ResetValue();
    }

    public interface ISupportsUserSettings
    {
        UserSettings GetSettings(string name);
        void RestoreFromSettings(UserSettings settings);
    }

    public interface ISupportsSnapshot
    {
        ICommand SnapCommand { get; }
        ICommand ClearSnapCommand { get; }
    }

    public interface IDataRecorder
    {
        DataRecorderState State { get; }
        int Count { get; }
        int Capacity { get; set; }
        void Reset();
        void ExportToMatFile(string fileName, LECMAuxModel model);
        void ExportToDelimitedFile(string fileName, LECMAuxModel model, string delimiter);
    }
}
