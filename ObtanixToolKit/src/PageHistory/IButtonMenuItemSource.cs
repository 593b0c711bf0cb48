/*
 * Supplies the header text and the command for one button menu item.
 */
using System.Windows.Input;

namespace Obtanix.ToolKit.PageHistory
{
   public interface IButtonMenuItemSource
   {
      string Header { get; }
      ICommand Command { get; }
   }
}
