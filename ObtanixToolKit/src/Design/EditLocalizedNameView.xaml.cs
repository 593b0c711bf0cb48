/*
 * Code-behind for the localized-name edit window, whose constructor only loads its XAML layout.
 */
namespace Obtanix.ToolKit.Design
{
   using Obtanix.ToolKit.WpfUtility;

   public partial class EditLocalizedNameView : CustomWindow
   {
      public EditLocalizedNameView()
      {
         InitializeComponent();
      }
   }
}
