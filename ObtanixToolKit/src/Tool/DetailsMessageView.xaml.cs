/*
 * Shows a modal dialog with a title, an icon, a message and a details section that the user can
 * expand or collapse. The constructor is private, so callers go through the static ShowDialog,
 * which sets the owner and blocks until the dialog closes. The toggle handler shows or hides the
 * details grid and grows or shrinks the window by the grid's height.
 */
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace Obtanix.ToolKit.Tool
{
    public partial class DetailsMessageView
    {       
        private const string ShowDetailsString = "_Show Details";
        private const string HideDetailsString = "_Hide Details";

        /// <summary>
        /// Private so that every instance is created through ShowDialog, which sets Owner before
        /// showing.
        /// </summary>
        private DetailsMessageView(string title, string message, string details, System.Drawing.Icon icon)
        {
            // Must run first: it creates the named controls that the following lines assign.
            InitializeComponent();

            _detailsButton.Content = ShowDetailsString;

            Title              = title;               
            _messageText.Text  = message;
            _detailsText.Text  = details;                                  
            // Converts the GDI icon handle to a WPF bitmap; Int32Rect.Empty takes the whole icon
            // and the empty size options keep its own size.
            _image.Source      = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, 
                                                Int32Rect.Empty, 
                                                BitmapSizeOptions.FromEmptyOptions());
        }

        public static void ShowDialog(string title, string message, string details, System.Drawing.Icon icon, Window owner)
        {
            var detailsMessageBox = new DetailsMessageView(title,
                                                           message,
                                                           details,
                                                           icon){Owner = owner};
            // Blocks until the user closes the window; the dialog result is not passed back to the
            // caller.
            detailsMessageBox.ShowDialog();
        }

        private void _detailsButton_Click(object sender, RoutedEventArgs e)
        {
            // Each branch changes the window height by the grid's Height in the opposite
            // direction, so toggling twice restores the original size, e.g. 150 + 100 = 250 and
            // then 250 - 100 = 150. This depends on the grid having an explicit Height.
            if (_detailsGrid.Visibility == Visibility.Collapsed)
            {  
                _detailsGrid.Visibility = Visibility.Visible;
                _detailsButton.Content  = HideDetailsString;
                Height                 += _detailsGrid.Height;  
                return;
            }

            _detailsGrid.Visibility = Visibility.Collapsed;
            _detailsButton.Content  = ShowDetailsString;
            Height                  -= _detailsGrid.Height;                              
        }        
    }
}
