/*
 * Dialog window that loads its XAML layout; the OK handler sets DialogResult to true, which closes
 * the window when it is shown modally.
 */
using System.Windows;

namespace Obtanix.ToolKit.Settings
{
  /// <summary>
  /// Interaction logic for SettingsSelectionView.xaml
  /// </summary>
  public partial class SettingsSelectionView : WpfUtility.CustomWindow
  {
    public SettingsSelectionView()
    {
      InitializeComponent();
    }

    void OkClick(object sender, RoutedEventArgs e)
    {
      DialogResult = true;
    }
  }
}
