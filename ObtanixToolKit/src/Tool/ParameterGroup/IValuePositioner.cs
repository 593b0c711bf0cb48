/*
 * Lets rows share a value column: each row reports a preferred left edge, accepts an assigned one,
 * and can request realignment.
 */
using System;
namespace Obtanix.ToolKit.Tool.ParameterGroup
{
	public interface IValuePositioner
	{
		int ValueComponentLeftEdge { set; }
		int PreferredValueComponentLeftEdge { get; }
		event Action ValueAlignmentRequested;
	}
}
