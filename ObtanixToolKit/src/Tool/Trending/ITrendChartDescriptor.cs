/*
 * Descriptor side of a trend chart. It holds an observable plot collection that its setter can
 * replace as a whole, and it receives its data log provider through a method rather than a
 * property.
 */
using System.Collections.ObjectModel;
using Obtanix.ToolKit.Tool.Trending.DataLogging;
using Obtanix.ToolKit.Tool.UnitManagement;
using Obtanix.ToolKit.Tool.Validation;
using System.Windows.Forms;
using Obtanix.ToolKit.Tool.Trending.Communication;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.ToolKit.Tool.UndoRedo;
namespace Obtanix.ToolKit.Tool.Trending
{
	public interface ITrendChartDescriptor
	{
		ObservableCollection<Plot> Plots { get; set; }
		void SetDataLogProvider(DataLogProvider dataLogProvider);
	}
}
