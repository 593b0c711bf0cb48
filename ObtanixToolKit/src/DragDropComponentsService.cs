/*
 * Holds one collection, DragComponents, storing and returning the caller's reference with no copy
 * or checks; null is accepted.
 */
using System.Collections;
using System.ComponentModel.Design.Serialization;

namespace Obtanix.ToolKit
{
    class DragDropComponentsService
    {
        private ICollection _dragComponents;

        #region Properties
        public ICollection DragComponents
        {
            get
            {
                return _dragComponents;
            }
            set
            {
                _dragComponents = value;
            }
        }
        #endregion
    }
}
