/*
 * Database initializer that drops and recreates the export database whenever the entity model
 * changes, which discards saved settings. The override only delegates to the base behavior.
 */
using System.Data.Entity;

namespace ObdaFen.Common.UserContexts
{

	public class MotoSimExportUserContextInitializer : DropCreateDatabaseIfModelChanges<MotoSimExportUserContext>
	{

		#region Constructors

		public MotoSimExportUserContextInitializer()
			: base()
		{
		}

		#endregion //Constructors
		#region Methods

		public override void InitializeDatabase(MotoSimExportUserContext context)
		{
			base.InitializeDatabase(context);
		}

		#endregion //Methods
	}

}
