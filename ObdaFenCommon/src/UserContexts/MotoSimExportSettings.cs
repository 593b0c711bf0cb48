/*
 * Entity Framework entity for one saved export configuration: target formats, MAT options, file
 * name, and the exported items, each identified by interface and name, that
 * MotoSimExportUserContext matches against.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data.Entity;
using System.Data.SqlTypes;
using System.Data.SqlClient;

namespace ObdaFen.Common.UserContexts
{
	public class MotoSimExportSettings
	{

		[Key]
		public int Id { get; set; }
		public string FileName { get; set; }
		public string XDataSelect { get; set; }
		public bool ExportsToMat { get; set; }
		public bool ExportsToCsv { get; set; }
		public bool ExportsToTxt { get; set; }
		public string Description { get; set; }
		public string MatDataFormat { get; set; }
		public bool MatExportNamesCellArray { get; set; }
		public bool IsDefault { get; set; }
		/// <summary>
		/// Declared virtual so Entity Framework can load the related items lazily.
		/// </summary>
		public virtual List<ExportedItem> ExportedItems { get; set; }

		public class ExportedItem
		{
			[Key]
			public int Id { get; set; }
			public string Interface { get; set; }
			public string Name { get; set; }
		}

	}

}
