/*
 * Ordered, disposable collection of pages with events for additions, deletions, moves and renames.
 * Pages are inserted relative to an existing page, looked up or checked by GUID, enumerated, and
 * repositioned by index.
 */
using System;
using Obtanix.ToolKit.ToolGraph;
namespace Obtanix.ToolKit.Tool
{
	public interface IPageCollection : IDisposable
	{
		event Action<IPageCollection, Page> PageAdded;
		event Action<IPageCollection, Page> PageDeleted;
		event Action<IPageCollection, Page> PageMoved;
		event Action<IPageCollection, Page> PageNameChanged;
		int PageCount
		{
			get;
		}
		NodeEnumerator<Page> GetEnumerator();
		void InsertNewPageBefore(Page page);
		void InsertNewPageAfter(Page page);
		void DeletePage(Page page);
		Page GetPage(Guid pageGuid);
		void MovePage(Page page, int destinationIndex);
		int GetIndexOf(Page page);
		bool IsPageAvailable(Guid pageGuid);
	}
}
