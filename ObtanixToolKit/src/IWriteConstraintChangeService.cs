/*
 * Receives a displayable write-constraint string when the write constraint changes.
 */
namespace Obtanix.ToolKit
{
	public interface IWriteConstraintChangeService
	{
		void WriteConstraintChanged(string displayableWriteConstraint);
	}
}
