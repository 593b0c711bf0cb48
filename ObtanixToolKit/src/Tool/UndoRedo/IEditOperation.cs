/*
 * Undoable edit with a typed new value; the property name comes from a non-generic base, so code
 * can read it without knowing T.
 */
namespace Obtanix.ToolKit.Tool.UndoRedo
{
	public interface IEditOperation<T> :
		IChangeOperation,
		INonGenericEditOperation
	{
		T NewValue { get; set; }
	}
	public interface INonGenericEditOperation
	{
		string PropertyName { get; }
	}
}
