/*
 * Application-wide state with change notification: designing, connection-configuring and
 * communications-configuring flags that can be set, along with connection, save and undo
 * availability, the help file name and the data logging state.
 */
using System.ComponentModel;
using Obtanix.ToolKit.Tool.Trending.DataLogging;


namespace Obtanix.ToolKit
{
	public interface IApplicationStateService : INotifyPropertyChanged
	{
		bool Designing { get; set; }

		bool ConfiguringConnection { get; set; }

        bool CanConfigureConnection { get; }

        bool IsConnected { get; }

        bool CanSaveValues { get; }

        string ApplicationHelpFileName { get; }

        bool CanConfigureCommunications { get; } 
        
        bool ConfiguringCommunications { get;  set; }

        DataLog.LoggingState DataLoggingState  { get; }

        bool IsUndoAvailable { get; }
    }
}
