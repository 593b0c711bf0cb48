/*
 * A button whose drop-down shows one menu entry per item of a bound source collection, followed by
 * a separator and a fixed History entry. Assigning ButtonMenuItemsSource subscribes to that
 * collection. Each later change to the collection clears MenuItems and rebuilds it from the whole
 * collection. Clicking any entry, including History, closes the drop-down.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using Obtanix.ToolKit.PageHistory;
using Obtanix.ToolKit.WpfUtility.Commands;

namespace Obtanix.ToolKit.ToolBars
{
    ///<summary>
    ///Interaction logic for PageHistoryButton.xaml
    ///</summary>
    public partial class PageHistoryButton : Button
    {
        /// <summary>
        /// The image URI is relative to this file's location.
        /// </summary>
        public PageHistoryButton()
        {
            InitializeComponent();
            // The dependency property defaults to null, so each instance gets its own collection
            // here; MenuItemsSourceChanged clears and fills it and would fail on null.
            MenuItems = new ObservableCollection<Object>();
            _allHistoryMenuItem.Header = "History";
            // The History entry's header and command are fixed here, not taken from the sources.
            _allHistoryMenuItem.Command = ToolKitCommands.ShowAllHistory;
            var image = new Image();
            image.Source = new BitmapImage(new Uri("../Images/History.png", UriKind.RelativeOrAbsolute));
            _allHistoryMenuItem.Icon = image;
        }

        /// <summary>
        /// Defaults to null, and every change goes through OnButtonMenuItemsSourcePropertyChanged.
        /// </summary>
        public static readonly DependencyProperty ButtonMenuItemsSourceProperty =
            DependencyProperty.Register("ButtonMenuItemsSource",
                typeof(ObservableCollection<IButtonMenuItemSource>),
                typeof(PageHistoryButton),
                new UIPropertyMetadata(null,
                    new PropertyChangedCallback(OnButtonMenuItemsSourcePropertyChanged)));

        public ObservableCollection<IButtonMenuItemSource> ButtonMenuItemsSource
        {
            get { return (ObservableCollection<IButtonMenuItemSource>)GetValue(ButtonMenuItemsSourceProperty); }
            set { SetValue(ButtonMenuItemsSourceProperty, value); }
        }

        /// <summary>
        /// Only subscribes. The menu is built on the collection's first CollectionChanged, not when
        /// the property is assigned.
        /// </summary>
        private static void OnButtonMenuItemsSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var pageHistoryButton = (PageHistoryButton)d;
            var newSource = e.NewValue as ObservableCollection<IButtonMenuItemSource>;
            // A null new value attaches nothing, and the menu keeps its current entries.
            if (newSource != null)
            {
                newSource.CollectionChanged += pageHistoryButton.MenuItemsSourceChanged;
            }
        }

        public static readonly DependencyProperty MenuItemsProperty =
            DependencyProperty.Register("MenuItems",
                typeof(ObservableCollection<Object>),
                typeof(PageHistoryButton),
                new UIPropertyMetadata(null));

        public ObservableCollection<Object> MenuItems
        {
            get { return (ObservableCollection<Object>)GetValue(MenuItemsProperty); }
            set { SetValue(MenuItemsProperty, value); }
        }

        /// <summary>
        /// The sender must be the source collection, because it is cast to that type below.
        /// </summary>
        public void MenuItemsSourceChanged(Object sender, NotifyCollectionChangedEventArgs e)
        {
            // Detaches from all old items, including the shared History item, so its Click is
            // never attached twice across rebuilds.
            foreach (var menuItem in MenuItems)
            {
                if (menuItem is MenuItem)
                {
                    ((MenuItem)(menuItem)).Click -= new RoutedEventHandler(MenuItem_Click);
                }
            }

            MenuItems.Clear();
            var index = 0;
            // The whole list is rebuilt whatever the change action in e, so entries follow the
            // source order. For example, three sources give three items, a separator and History,
            // five entries in all; an empty source gives none.
            foreach (var buttonMenuItemSource in (ObservableCollection<IButtonMenuItemSource>)sender)
            {
                var item = new MenuItem();
                item.Header = buttonMenuItemSource.Header;
                item.Command = buttonMenuItemSource.Command;
                // The item also keeps its source's Command, so a click both runs that command and
                // closes the drop-down.
                item.Click += MenuItem_Click;
                MenuItems.Add(item);
                index++;
            }
            // The separator and the History entry appear only when there is at least one source
            // item.
            if (MenuItems.Count > 0)
            {
                MenuItems.Add(new Separator());
                // This is safe to attach on each rebuild only because the loop above removes it
                // first.
                _allHistoryMenuItem.Click += MenuItem_Click;
                MenuItems.Add(_allHistoryMenuItem);
            }
        }

        /// <summary>
        /// Any menu choice closes the drop-down.
        /// </summary>
        private void MenuItem_Click(Object sender, RoutedEventArgs e)
        {
            _comboBox.IsDropDownOpen = false;
        }

        public ImageSource ImageSource
        {
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        /// <summary>
        /// No metadata is given, so the default is null.
        /// </summary>
        public static readonly DependencyProperty ImageSourceProperty =
            DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(PageHistoryButton));

        /// <summary>
        /// One History item is reused across every rebuild.
        /// </summary>
        private MenuItem _allHistoryMenuItem = new MenuItem();
    }
}
