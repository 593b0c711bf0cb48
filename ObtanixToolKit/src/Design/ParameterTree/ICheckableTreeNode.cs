/*
 * Internal contract for a tree node that carries a settable checked state.
 */
namespace Obtanix.ToolKit.Design.ParameterTree
{
   interface ICheckableTreeNode
   {
      bool IsChecked { get; set; }
   }
}
