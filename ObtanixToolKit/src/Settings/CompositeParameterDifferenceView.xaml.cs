/*
 * Window shell whose only code loads its XAML-defined layout in the constructor.
 */
using System.Windows;
using Obtanix.ToolKit.WpfUtility;

namespace Obtanix.ToolKit.Settings
{
  public partial class CompositeParameterDifferenceView : CustomWindow
  {
    public CompositeParameterDifferenceView()
    {
      InitializeComponent();
    }
  }
}
