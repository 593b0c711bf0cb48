/*
 * Entity Framework context that stores export settings in a SQL Server Express user-instance
 * database file under the local application data folder, and picks the saved settings that fit a
 * set of exported items.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Data.SqlTypes;
using System.Data.SqlClient;

namespace ObdaFen.Common.UserContexts
{
	public class MotoSimExportUserContext : DbContext
	{

		#region Constants
		static string DATABASE_NAME = "MotoSimExport.mdf";
		static string DATABASE_PATH = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MotoSim", "Context");
		#endregion //Constants
		#region Properties
		public DbSet<MotoSimExportSettings> Settings { get; set; }
		#endregion //Properties
		#region Constructors

		public MotoSimExportUserContext()
			: base(GetConnectionString())
		{
			Database.SetInitializer(new MotoSimExportUserContextInitializer());
		}
		#endregion //Constructors
		#region Methods
		/// <summary>
		/// Uses Windows authentication and attaches MotoSimExport.mdf from the MotoSim\Context
		/// folder, creating that folder first if it is missing.
		/// </summary>
		static string GetConnectionString()
		{
			var builder = new SqlConnectionStringBuilder();
			builder.DataSource = @"(local)\SQLExpress";
			builder.UserInstance = true;
			builder.IntegratedSecurity = true;

			if (!Directory.Exists(DATABASE_PATH))
				Directory.CreateDirectory(DATABASE_PATH);

			builder.AttachDBFilename = Path.Combine(DATABASE_PATH, DATABASE_NAME);
			return builder.ToString();
		}

		/// <summary>
		/// Loads every setting into memory and returns the first one whose exported items all
		/// appear in models, compared by Interface and Name. For example, items (A,x) match models
		/// (A,x),(B,y). A setting with an empty item list matches any models, and settings with
		/// null item lists are skipped. Without a match, the first IsDefault setting is returned,
		/// and the result is false only if none exists.
		/// </summary>
		public bool FindUserContextSettings(IEnumerable<MotoSimExportSettings.ExportedItem> models, 
			out MotoSimExportSettings setting)
		{
			var settings = Settings.ToList();
			foreach (var settingEntry in settings.Where(x => x.ExportedItems != null))
			{
				bool itemsAreFound = true;
				foreach (var element in settingEntry.ExportedItems)
				{
					if (!models.Any(x => x.Interface.Equals(element.Interface) && x.Name.Equals(element.Name)))
					{
						itemsAreFound = false;
						break;
					}
				}

				if (itemsAreFound)
				{
					setting = settingEntry;
					return true;
				}
			}

			setting = settings.FirstOrDefault(x => x != null && x.IsDefault);
			return setting != null;
		}

		#endregion //Methods
	}

}
