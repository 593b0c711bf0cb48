// The wizard panel that shows a MessageViewModel's image, text and optional button.
using System.Windows;
using System.Windows.Controls;

namespace Obtanix.ToolKit.Wizard
{
    public partial class MessageView : UserControl
    {
        public MessageView()
        {
            InitializeComponent();
        }

        private void MessageButtonClick(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as MessageViewModel;
            if (viewModel != null && viewModel.CanClickMessageButton())
                viewModel.ClickMessageButton();
        }
    }
}
