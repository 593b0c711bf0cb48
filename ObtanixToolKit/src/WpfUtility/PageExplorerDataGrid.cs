/*
 * Explorer grid that pins its first row. Dropping onto row 0 is refused, and a selection that
 * includes row 0 cannot be dragged.
 */
namespace Obtanix.ToolKit.WpfUtility
{
    public class PageExplorerDataGrid : ExplorerDataGrid
    {
        private const int _homePageIndex = 0;

        internal override bool IsDropTargetValid()
        {
            return(base.IsDropTargetValid() && _dragOverRow.GetIndex() > _homePageIndex);
        }

        internal override bool IsDragSourceValid()
        {
            return (base.IsDragSourceValid() && !SelectedItems.Contains(Items[_homePageIndex]));
        }
    }
}
