/*
 * Store of data logs that adds, removes and lists them, and decides whether a data log may take a
 * given file name.
 */
using System.Collections.Generic;
using Obtanix.ToolKit.Tool.Trending.DataLogging;
using Obtanix.ToolKit.ToolGraph;
namespace Obtanix.ToolKit.Tool
{
	public interface IDataLogStore
	{
		void Remove(DataLog dataLog);
		void Add(DataLog dataLog);
		bool AllowDataLogFileNameChange(DataLog newFileNameDataLog, string fileName);
		List<DataLog> DataLogs
		{
			get;
		}
	}
}
