/*
 * Dialog view model that reuses the selection panel's group logic and makes its protected
 * selection validity public through CanSelectSettings.
 */
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.Settings
{
  class SettingsSelectionViewModel : SettingsSelectionPanelViewModel
  {
    public SettingsSelectionViewModel(Obtanix.Sid.ISidDocument sidDocument) : base(sidDocument)
    {
    }

    public void SelectSettings()
    {
    }

    public bool CanSelectSettings()
    {
      return IsValidSelection;
    }
  }
}
