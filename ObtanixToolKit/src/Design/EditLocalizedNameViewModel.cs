/*
 * Holds the caption and the LocalizedString that the edit window binds to, and hands the window
 * and user interaction to the dialog base with a true flag.
 */
namespace Obtanix.ToolKit.Design
{
   using Obtanix.Localize;
   using Obtanix.ToolKit.WpfUtility;
   using Window = System.Windows.Window;

   public class EditLocalizedNameViewModel : DialogViewModel
   {
      private LocalizedString _localizedName;

      public EditLocalizedNameViewModel(Window view, IUserInteraction userInteraction, string caption, LocalizedString localizedName)
         : base(view, userInteraction, true)
      {
         Caption = caption;
         LocalizedName = localizedName;
      }

      public string Caption { get; private set; }

      public LocalizedString LocalizedName
      {
         get { return _localizedName; }
         set
         {
            // This setter raises no property change notification itself, so later assignments
            // reach the view only if it reads the value again.
            _localizedName = value;
         }
      }
   }
}
