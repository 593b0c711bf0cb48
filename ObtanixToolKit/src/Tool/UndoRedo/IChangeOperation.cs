/*
 * Reversible change that can be undone and then redone.
 */
using System.Windows.Forms;
namespace Obtanix.ToolKit.Tool.UndoRedo
{
	public interface IChangeOperation
	{
		void Undo();
		void Redo();
	}
}
