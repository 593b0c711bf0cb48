/*
 * Selects or deselects a component described by a node stack; selection also takes a parent node.
 */
using System.Collections.Generic;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit
{
	public interface IComponentSelectionService
	{
		void SelectComponent(Stack<Node> selectionStack, Node parent);
		void DeselectComponent(Stack<Node> selectionStack);
	}
}
