/*
 * Undoable add, remove or replace of a page's visibility map in a pages visibility configuration.
 * Instances come only from the three factory methods. Constructing one registers it in the page's
 * change history without applying anything. Redo and Undo then apply or revert the change through
 * AddOrReplacePageVisibilityMap and RemovePageVisibilityMap.
 */
using System.Collections.Generic;
using Obtanix.ToolKit.Tool.Shared;

namespace Obtanix.ToolKit.Tool.UndoRedo
{
    internal class PageVisibilityChangeOperation : IChangeOperation
    {
        private enum OperationType { Add, Remove, Replace };
        internal static PageVisibilityChangeOperation CreateAddOperation(PagesVisibilityConfiguration configuration,
            Page page, PageVisibilityMap newMap)
        {
            return new PageVisibilityChangeOperation(configuration, page, null, newMap, OperationType.Add);
        }
        internal static PageVisibilityChangeOperation CreateRemoveOperation(PagesVisibilityConfiguration configuration,
            Page page, PageVisibilityMap removedMap)
        {
            return new PageVisibilityChangeOperation(configuration, page, removedMap, null, OperationType.Remove);
        }
        /// <summary>
        /// The factory takes the new map before the old one, while the constructor takes the old
        /// before the new.
        /// </summary>
        internal static PageVisibilityChangeOperation CreateReplaceOperation(PagesVisibilityConfiguration configuration,
            Page page, PageVisibilityMap newMap, PageVisibilityMap oldMap)
        {
            return new PageVisibilityChangeOperation(configuration, page, oldMap, newMap, OperationType.Replace);
        }

        private readonly PagesVisibilityConfiguration _configuration;
        private readonly Page _page;
        private readonly PageVisibilityMap _newMap;
        private readonly PageVisibilityMap _oldMap;
        private readonly OperationType _operationType;

        private PageVisibilityChangeOperation(PagesVisibilityConfiguration configuration, Page page,
            PageVisibilityMap oldMap, PageVisibilityMap newMap, OperationType operationType)
        {
            _configuration = configuration;
            _page = page;
            _newMap = newMap;
            _oldMap = oldMap;
            _operationType = operationType;
            // Registration comes after every field is set, so the history receives a fully
            // initialised object; a history that is replaying an undo or redo ignores the
            // addition.
            _page.ChangeHistory.AddChangeOperation(this);
        }
        
        public void Redo()
        {
            // Add and Replace both redo by putting the new map in place; Remove, the only case
            // with a null new map, never reads it.
            if (_operationType == OperationType.Remove)
            {
                _configuration.RemovePageVisibilityMap(_page);
            }
            else
            {
                _configuration.AddOrReplacePageVisibilityMap(_page, _newMap);    
            }
        }

        public void Undo()
        {
            // Add is undone by removing the map; Remove and Replace restore the old map, which is
            // null only for Add.
            if (_operationType == OperationType.Add)
            {
                _configuration.RemovePageVisibilityMap(_page);
            }
            else 
            {
                _configuration.AddOrReplacePageVisibilityMap(_page, _oldMap);    
            } 
        }

        public override string ToString()
        {
            return "Change Page Visibility Configuration";
        }
    }
}
