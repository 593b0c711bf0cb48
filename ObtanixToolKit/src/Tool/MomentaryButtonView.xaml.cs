/*
 * Turns a press and release of the space key or the left mouse button on the function button into
 * StartPressAction and StopPressAction calls on the view model. The preview events tunnel before
 * the button's own bubbling handlers.
 */
using System.Windows.Input;
using Obtanix.ToolKit.WpfUtility;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Interaction logic for MomentaryButtonView.xaml
    /// </summary>
    public partial class MomentaryButtonView 
    {
        public MomentaryButtonView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Read from DataContext on every access, so each handler acts on whatever view model is
        /// bound at that moment.
        /// </summary>
        private MomentaryButtonViewModel ViewModel
        {
            get { return DataContext as MomentaryButtonViewModel; }
        }

        private void _functionButton_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only Space starts a press from the keyboard; other keys pass through untouched.
            if (e.Key == Key.Space)
            {
                ViewModel.StartPressAction();
            }
        }

        private void _functionButton_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                ViewModel.StopPressAction();
            }
        }

        private void _functionButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ViewModel.StartPressAction();
        }

        /// <summary>
        /// Release of the mouse button ends the press, pairing with the down handler above.
        /// </summary>
        private void _functionButton_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ViewModel.StopPressAction();
        }
    }
}
