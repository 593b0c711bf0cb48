/*
 * Carries the kind of list change and the affected item. The item is stored untyped and read back
 * as a ReferenceLine, which gives null for any other object.
 */
using System;
using System.ComponentModel;

namespace Obtanix.ToolKit.Tool.ReferenceLine
{
    public class ListChangedEventArgs : EventArgs
    {
        public ListChangedEventArgs(ListChangedType type, object newItem)
        {
            _item = newItem;
            _changeType = type;
        }

        public ReferenceLine ReferenceLineItem
        {
            get { return _item as ReferenceLine; }
        }

        public ListChangedType ListChangedType
        {
            get { return _changeType; }
        }

        private readonly ListChangedType _changeType;
        private readonly object _item;
    }
}
