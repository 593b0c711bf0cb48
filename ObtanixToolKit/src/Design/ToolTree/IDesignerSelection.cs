using System.Collections.Generic;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Design.ToolTree
{
	/// <summary>
	/// Keeps the designer selection in step with a stack of graph nodes.
	/// </summary>
	internal interface IDesignerSelection
	{
		void NavigateTo(Stack<Node> navigationStack);

		void ClearSelection(Stack<Node> navigationStack);

		// returns true if this object is a new object in the SelectionStack
		bool SynchronizeSelection(Stack<Node> selectionStack);

		bool Deselect(Stack<Node> selectionStack);
	}
}
