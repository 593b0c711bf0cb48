// The wizard panel where the user chooses whether missing settings get their default values (AddDefaultValuesViewModel).
using System.Windows;
using System.Windows.Controls;
using Obtanix.ToolKit.Settings;

namespace Obtanix.SettingsConversion
{
    public partial class AddDefaultValuesView : UserControl
    {
        public AddDefaultValuesView()
        {
            InitializeComponent();
            DataContextChanged += (sender, e) => ShowSelection();
        }

        private AddDefaultValuesViewModel ViewModel
        {
            get { return DataContext as AddDefaultValuesViewModel; }
        }

        private void ShowSelection()
        {
            if (ViewModel == null)
                return;
            _addRadioButton.IsChecked = ViewModel.AddMissingSettings == UseDefaultValuesSelection.Add;
            _continueRadioButton.IsChecked = ViewModel.AddMissingSettings != UseDefaultValuesSelection.Add;
        }

        private void SelectionChecked(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null)
                ViewModel.AddMissingSettings = _addRadioButton.IsChecked == true ? UseDefaultValuesSelection.Add : UseDefaultValuesSelection.Continue;
        }
    }
}
