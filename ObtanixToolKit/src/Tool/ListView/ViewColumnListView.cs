using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Obtanix.ToolKit.Tool.ListView
{
    /// <summary>
    /// A details list view whose columns are ViewColumns; only visible columns are shown.
    /// </summary>
    public class ViewColumnListView : System.Windows.Forms.ListView
    {
        private readonly ViewColumnCollection _columns;

        public ViewColumnListView()
        {
            _columns = new ViewColumnCollection(base.Columns);
        }

        public new ViewColumnCollection Columns
        {
            get { return _columns; }
        }

        protected override void OnColumnWidthChanged(ColumnWidthChangedEventArgs e)
        {
            base.OnColumnWidthChanged(e);
            (base.Columns[e.ColumnIndex] as ViewColumn)?.SignalWidthChanged();
        }

        public void AddItem(ListViewItem item)
        {
            Items.Add(item);
        }
    }

    public class ViewColumnCollection : IEnumerable<ViewColumn>
    {
        private readonly System.Windows.Forms.ListView.ColumnHeaderCollection _columns;

        public ViewColumnCollection(System.Windows.Forms.ListView.ColumnHeaderCollection columns)
        {
            _columns = columns;
        }

        public int Count
        {
            get { return _columns.Count; }
        }

        public ViewColumn this[int index]
        {
            get { return (ViewColumn)_columns[index]; }
        }

        /// <summary>
        /// Replaces the shown columns with the visible ones of the given columns, in order.
        /// </summary>
        public void Set(ViewColumn[] columns)
        {
            _columns.Clear();
            foreach (ViewColumn column in columns)
            {
                if (column.Visible)
                    _columns.Add(column);
            }
        }

        public int IndexOf(ViewColumn column)
        {
            return _columns.IndexOf(column);
        }

        public bool Contains(ViewColumn column)
        {
            return _columns.Contains(column);
        }

        public void Insert(int index, ViewColumn column)
        {
            _columns.Insert(index, column);
        }

        public void Remove(ViewColumn column)
        {
            _columns.Remove(column);
        }

        public IEnumerator<ViewColumn> GetEnumerator()
        {
            foreach (ColumnHeader column in _columns)
                yield return (ViewColumn)column;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
