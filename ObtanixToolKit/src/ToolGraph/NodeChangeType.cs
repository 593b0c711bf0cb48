/*
 * Three kinds of node change: addition, removal or property change. The members take the default
 * values 0, 1 and 2 in declaration order, so reordering them changes any stored or compared
 * numeric value.
 */
using System.ComponentModel.Design;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Utility;
using Obtanix.Sid.Block;
using System.Diagnostics.CodeAnalysis;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.Validation;
using Obtanix.Sid.Descriptors;
using System.Drawing.Design;
using Obtanix.Localize;
using Obtanix.ToolKit.Tool.SwitchablePanel;
using Obtanix.ToolKit.Tool.Trending;
using Obtanix.ToolKit.Tool.Trending.DataLogging;
using Obtanix.DataAccess.TemplatedTools;
using Obtanix.Sid;
using Obtanix.ToolKit.Tool.UnitManagement;
using Obtanix.ToolKit.Tool.Shared;

namespace Obtanix.ToolKit.ToolGraph
{
	public enum NodeChangeType
	{
		Added,
		Removed,
		PropertyChanged
	}
}
