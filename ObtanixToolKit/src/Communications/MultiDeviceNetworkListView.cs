/*
 * Shows devices as rows in a checkable, editable details list and passes user actions on to the
 * owner through events. The owner fills the list with AddItems or InsertItem, checks devices with
 * SetSelectedItems, and reads rows back as column text with GetItems or GetSelectedItems. Each row
 * keeps its device identifier in Tag, and SetSelectedItems matches devices against that Tag.
 * AddItems and SetSelectedItems detach the ItemChecked handler while they change rows, so the
 * owner gets no event for each row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Obtanix.ToolKit.Communications
{
  public partial class MultiDeviceNetworkListView : UserControl
  {
    /// <summary>
    /// Describes one row: Key becomes the item name, Columns[0] the item text and any later entries
    /// its subitems, and DeviceIdentifier is stored in the row's Tag.
    /// </summary>
    public struct MultiDeviceListViewItem
    {
      public string Key;
      public string[] Columns;
      public object DeviceIdentifier;

      public MultiDeviceListViewItem( string name, string[] columns, object deviceId )
      {
        Key = name;
        Columns = columns;
        DeviceIdentifier = deviceId;
      }
    }

    public MultiDeviceNetworkListView()
    {
      InitializeComponent();
    }

    private void _listView_ItemChecked( object sender, ItemCheckedEventArgs e )
    {
      SignalPropertyChanged();
      SignalDeviceSelectionChanged();
    }

    private void _listView_KeyDown( object sender, KeyEventArgs e )
    {
      if( e.KeyCode == Keys.Delete )
      {
        DeleteSelectedItems();
      }
      if( e.KeyCode == Keys.F2 )
      {
        RenameSelectedItem();
      }
    }

    private void _listView_AfterLabelEdit( object sender, LabelEditEventArgs e )
    {
      // A null Label means the edit was cancelled, so the owner is not told of any rename.
      if( e.Label == null ) { return; }

      if( ItemRenamed != null )
      {
        // The owner gets the row index and the new text.
        ItemRenamed.Invoke( e.Item, e.Label );
      }

      SignalPropertyChanged();
    }

    private void _deleteToolStripMenuItem_Click( object sender, EventArgs e )
    {
      DeleteSelectedItems();
    }

    private void _renameToolStripMenuItem_Click( object sender, EventArgs e )
    {
      RenameSelectedItem();
    }

    private void DeleteSelectedItems()
    {
      // Check if there is something selected.
      if( _listView.SelectedItems.Count == 0 ) { return; }

      // The indices are copied before any row is removed, so ItemDeleted reports the positions the
      // rows had before deletion. For example, with rows 1 and 3 selected it reports 1 and 3, even
      // though row 3 moves up once row 1 is gone.
      var indices = new int[_listView.SelectedIndices.Count];
      _listView.SelectedIndices.CopyTo( indices, 0 );

      // Remove all check marks and remove the selected items from the list view.
      foreach( ListViewItem item in _listView.SelectedItems )
      {
        // Unchecking a checked row raises ItemChecked while the handler is attached, so selection
        // listeners hear that the device is no longer chosen.
        item.Checked = false;
        _listView.Items.Remove( item );
      }

      // Notify that an item has been deleted.
      if( ItemDeleted != null )
      {
        ItemDeleted.Invoke( indices );
      }

      SignalPropertyChanged();
    }

    private void RenameSelectedItem()
    {
      // Check if there is something selected.
      if( _listView.SelectedItems.Count == 0 ) { return; }

      // Last item in selection is the one the user has clicked on.
      _listView.SelectedItems[_listView.SelectedItems.Count - 1].BeginEdit();
    }

    private void SignalDeviceSelectionChanged()
    {
      if( DeviceSelectionChanged != null )
      {
        DeviceSelectionChanged();
      }
    }

    private void SignalPropertyChanged()
    {
      if( PropertyChanged != null )
      {
        PropertyChanged();
      }
    }

    #region Accessors

    public string[] ColumnNames
    {
      get
      {
        var columns = new List<string>();
        foreach( ColumnHeader column in _listView.Columns )
        {
          columns.Add( column.Text );
        }
        return columns.ToArray();
      }
      set
      {
        _listView.Columns.Clear();

        // The old headers are cleared first, so an empty array leaves the list with no columns.
        // With a 279-pixel list and three names, each column gets 279 / 3 = 93 pixels, and any
        // remainder of the integer division is dropped.
        if( value.Length == 0 ) { return; }

        // Give each column an equal width.
        int width = _listView.Width / value.Length;

        foreach( var name in value )
        {
          _listView.Columns.Add( name, width );
        }
      }
    }

    #endregion // Accessors


    ///<summary>
    /// Set the contents of the list box
    /// </summary>
    internal void AddItems( List<MultiDeviceListViewItem> rows )
    {
      // The handler is detached so that replacing every row raises neither PropertyChanged nor
      // DeviceSelectionChanged; it is attached again at the end.
      _listView.ItemChecked -= _listView_ItemChecked;

      // Clear the list view.
      _listView.Items.Clear();

      foreach( MultiDeviceListViewItem item in rows )
      {
        // Each row needs at least one entry in Columns, because Columns[0] is read directly.
        var lvItem = _listView.Items.Add( item.Key, item.Columns[0], null );
        for( int i = 1; i < item.Columns.Length; i++ )
        {
          lvItem.SubItems.Add( item.Columns[i] );
        }

        lvItem.Tag = item.DeviceIdentifier;
      }

      _listView.ItemChecked += _listView_ItemChecked;
    }

    internal void InsertItem( int index, MultiDeviceListViewItem item, bool isSelected )
    {
      var listViewItem = _listView.Items.Insert( index, item.Key, item.Columns[0], null );
      for( int i = 1; i < item.Columns.Length; i++ )
      {
        listViewItem.SubItems.Add( item.Columns[i] );
      }

      listViewItem.Tag = item.DeviceIdentifier;
      // The ItemChecked handler stays attached here, so inserting a checked row can raise
      // PropertyChanged and DeviceSelectionChanged.
      listViewItem.Checked = isSelected;
    }

    internal void SetSelectedItems<T>( IEnumerable<T> selectedDevices )
    {
      _listView.ItemChecked -= _listView_ItemChecked;

      // Take a copy of the items in the list view.
      var itemsCopy = new ListViewItem[_listView.Items.Count];
      _listView.Items.CopyTo( itemsCopy, 0 );

      // Check all items that have a corresponding device.
      foreach( var device in selectedDevices )
      {
        // Rows are matched by calling Equals on their Tag. Devices with no matching row are
        // skipped, and rows that are already checked stay checked, because this method never
        // unchecks anything.
        var item = itemsCopy.FirstOrDefault( lvItem => lvItem.Tag.Equals( device ) );
        if( item != null )
        {
          item.Checked = true;
        }
      }

      // One DeviceSelectionChanged is raised for the whole batch; PropertyChanged is not raised.
      SignalDeviceSelectionChanged();
      _listView.ItemChecked += _listView_ItemChecked;
    }

    internal List<string[]> GetItems()
    {
      var items = new List<string[]>();
      foreach( ListViewItem item in _listView.Items )
      {
        // The first subitem holds the item text, so each array lines up with the Columns the row
        // was built from.
        items.Add( GetColumnData( item.SubItems ) );
      }

      return items;
    }

    internal List<string[]> GetSelectedItems()
    {
      var items = new List<string[]>();
      foreach( ListViewItem item in _listView.Items )
      {
        if( item.Checked )
        {
          items.Add( GetColumnData( item.SubItems ) );
        }
      }

      return items;
    }

    /// <summary>
    /// Turns a row's subitems into an array of their texts, in display order.
    /// </summary>
    private string[] GetColumnData( ListViewItem.ListViewSubItemCollection listViewSubItemCollection )
    {
      var columnData = new List<string>();
      foreach( ListViewItem.ListViewSubItem subItem in listViewSubItemCollection )
      {
        columnData.Add( subItem.Text );
      }

      return columnData.ToArray();
    }

    #region Events

    public event Action PropertyChanged;

    public event Action<int[]> ItemDeleted;

    public event Action<int, string> ItemRenamed;

    public event Action DeviceSelectionChanged;

    #endregion // Events
  }
}
