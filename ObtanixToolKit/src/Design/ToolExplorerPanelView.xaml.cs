/*
 * Code-behind for the tool explorer panel user control. The constructor only loads the XAML
 * layout, and the class has no other logic.
 */
namespace Obtanix.ToolKit.Design
{
   using System.Windows;
   using System.Windows.Controls;
   using Obtanix.ToolKit.Design.ToolTree;
   using Obtanix.ToolKit.WpfUtility;

   /// <summary>
   /// Interaction logic for ToolExplorerPanelView.xaml
   /// </summary>
   public partial class ToolExplorerPanelView : UserControl
   {
      public ToolExplorerPanelView()
      {
         InitializeComponent();
      }
   }
}
