using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Obtanix.ToolKit.Menus
{
    /// <summary>
    /// Interaction logic for MruMenuItem.xaml
    /// </summary>
    public partial class MruMenuItem : Separator
    {

        #region Private methods

        /// <summary>
        /// Delegate for getting the text to display to a menu item in an MRU list. The returned string will be the text
        /// which is displayed in the menu item.
        /// </summary>
        /// <param name="index">The zero-based index of the menu item in the currently displayed list of menu items.</param>
        /// <param name="filepath">The path to the associated file.</param>
        /// <returns>Text to display in the menu item. This string may include underscores indicating that the following
        /// character in the string is to be used as a hotkey.</returns>
        public delegate String GetMenuItemTextDelegate( Int32 index, String filepath );

        /// <summary>
        /// Separator appended after the MRU list items.
        /// </summary>
        private Separator _separator;

        /// <summary>
        /// Set of menu items inserted into the tool's menu.
        /// </summary>
        List<System.Windows.Controls.MenuItem> _menuItems = new List<System.Windows.Controls.MenuItem>();

        #endregion Private methods

        #region Class Properties

        /// <summary>
        /// When true, an empty MRU list leaves this element visible as a plain separator instead of
        /// collapsing it.
        /// </summary>
        public Boolean ShowEmptyMruAsSeparator { get; set; }

        /// <summary>
        /// When true, a separator is added after the last recent-file item.
        /// </summary>
        public Boolean AppendMruListSeparator { get; set; }

        /// <summary>
        /// Every inserted item runs this command with its file path as the parameter.
        /// </summary>
        public System.Windows.Input.RoutedCommand Command { get; set; }

        private MruMenuViewModel MruMenuViewModel
        {
            get
            {
                // DataContext must be an MruMenuViewModel or null; any other type makes this cast
                // throw.
                return (MruMenuViewModel)DataContext;
            }
        }

        private System.Windows.Controls.MenuItem ParentMenu { get; set; }

        #endregion Class Properties

        #region Class Constructors

        /// <summary>
        /// Creates a new instance of the MruMenuItem. After constructing, the DataContext must be set; the menu
        /// items are inserted each time the parent menu is opened.
        /// </summary>
        public MruMenuItem()
            : base()
        {
            // Loaded can fire more than once, so HookParentMenu guards against subscribing twice
            // to the same parent.
            Loaded += ( sender, eventArgs ) => HookParentMenu();
        }

        #endregion Class Constructors

        #region Private methods

        private void SetMenuItems()
        {
            // Items from the previous opening are removed first, so reopening the menu never
            // duplicates entries.
            RemoveMenuItems();
            InsertMenuItems();
        }

        private void HookParentMenu()
        {
            System.Windows.Controls.MenuItem parentMenu = Parent as System.Windows.Controls.MenuItem;
            if( parentMenu == null )
                throw new Exception( "Parent must be a MenuItem" );
            // Same parent as before: the handler is already attached.
            if( ParentMenu == parentMenu )
                return;

            if( ParentMenu != null )
            {
                // Detached from the old parent before attaching to the new one, so only one menu
                // drives the list.
                ParentMenu.SubmenuOpened -= _FileMenu_SubmenuOpened;
            }

            ParentMenu = parentMenu;
            ParentMenu.SubmenuOpened += _FileMenu_SubmenuOpened;
        }

        private void _FileMenu_SubmenuOpened( object sender, RoutedEventArgs e )
        {
            // The list is rebuilt on every opening, so it always reflects the current RecentFiles.
            SetMenuItems();
        }

        /// <summary>
        /// Removes all of the menu items that are associated with the MRU list from the parent Menu.
        /// </summary>
        private void RemoveMenuItems()
        {
            if( _separator != null )
            {
                // ParentMenu is set by the time this runs, because it is only reached from the
                // parent's SubmenuOpened handler.
                ParentMenu.Items.Remove( _separator );
            }

            if( _menuItems != null )
            {
                foreach( System.Windows.Controls.MenuItem menuItem in _menuItems )
                {
                    ParentMenu.Items.Remove( menuItem );
                }

                _menuItems.Clear();
            }

            _separator = null;
        }

        /// <summary>
        /// Inserts the menu items that are associated with the MRU list at the appropriate location within the fileMenu.
        /// </summary>
        private void InsertMenuItems()
        {
            if( MruMenuViewModel == null || MruMenuViewModel.RecentFiles == null
                || MruMenuViewModel.RecentFiles.Count == 0 )
            {
                if( !ShowEmptyMruAsSeparator )
                    Visibility = System.Windows.Visibility.Collapsed;
                return;
            }

            Visibility = System.Windows.Visibility.Visible;

            // New items go directly after this placeholder. For example, at index 3 with two
            // files, the items land at 4 and 5 and the separator at 6.
            int index = ParentMenu.Items.IndexOf( this );
            foreach( MruMenuViewModel.RecentFile recentFile in MruMenuViewModel.RecentFiles )
            {
                // The underscore makes the entry number the access key; for example, entry 2 for
                // C:\a.tkt gives the header "_2 C:\a.tkt".
                String header = "_" + recentFile.Number + " " + recentFile.Filepath;

                System.Windows.Controls.MenuItem menuItem = new System.Windows.Controls.MenuItem()
                {
                    Header = header,
                    Command = Command,
                    CommandParameter = recentFile.Filepath
                };

                ParentMenu.Items.Insert( ++index, menuItem );
                // Tracked so that RemoveMenuItems can take out exactly these items on the next
                // opening.
                _menuItems.Add( menuItem );
            }

            if( AppendMruListSeparator )
            {
                _separator = new Separator();
                ParentMenu.Items.Insert( ++index, _separator );
            }
        }
        #endregion Private methods
    }
}
