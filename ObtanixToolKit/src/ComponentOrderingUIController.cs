/*
 * Turns the ordering commands of a ComponentOrderingMenuStrip into actions on the designer
 * selection. The constructor hooks both menu clicks and SelectionChanged, then sets enablement at
 * once, and each selection change recomputes it. Each click reorders the primary selection within
 * its parent when that parent implements IControlCollectionService. Until Dispose unhooks all
 * three handlers, the menu items and the selection service keep references to this controller and
 * keep calling it.
 */
using System;
using System.ComponentModel.Design;
using System.Windows.Forms;

namespace Obtanix.ToolKit
{
  public class ComponentOrderingUIController : IDisposable
  {
    private ComponentOrderingMenuStrip _menuStrip;
    private ISelectionService _selectionService;

    public ComponentOrderingUIController(ComponentOrderingMenuStrip menuStrip, ISelectionService selectionService)
    {
      _menuStrip = menuStrip;
      _selectionService = selectionService;

      _menuStrip.BringToFrontMenuItem.Click += BringToFrontMenuItem_Click;
      _menuStrip.SendToBackMenuItem.Click += SendToBackMenuItem_Click;
      _selectionService.SelectionChanged += SelectionService_SelectionChanged;

      SetMenuItemsEnablement();
    }

    public void Dispose()
    {
      _menuStrip.BringToFrontMenuItem.Click -= BringToFrontMenuItem_Click;
      _menuStrip.SendToBackMenuItem.Click -= SendToBackMenuItem_Click;
      _selectionService.SelectionChanged -= SelectionService_SelectionChanged;
    }

    private void BringToFrontMenuItem_Click(object sender, EventArgs e)
    {
      IControlCollectionService controlCollectionService = ControlCollectionService;
      if (controlCollectionService != null)
      {
        // The service is looked up from the primary selection at click time, so a click with no
        // Control selected, or with a parent lacking the interface, does nothing.
        controlCollectionService.BringToFront(_selectionService.PrimarySelection as Control);
      }
    }

    private void SendToBackMenuItem_Click(object sender, EventArgs e)
    {
      IControlCollectionService controlCollectionService = ControlCollectionService;
      if (controlCollectionService != null)
      {
        controlCollectionService.SendToBack(_selectionService.PrimarySelection as Control);
      }
    }

    private void SelectionService_SelectionChanged(object sender, EventArgs e)
    {
      SetMenuItemsEnablement();
    }

    private void SetMenuItemsEnablement()
    {
      // Both items are enabled only when exactly one component is selected and it is a Control
      // whose parent implements IControlCollectionService. Selecting two controls, or none,
      // disables both.
      _menuStrip.BringToFrontMenuItem.Enabled = _selectionService.SelectionCount == 1 && ControlCollectionService != null;
      _menuStrip.SendToBackMenuItem.Enabled = _menuStrip.BringToFrontMenuItem.Enabled;
    }

    /// <summary>
    /// Yields null when the primary selection is not a Control, has no parent, or has a parent that
    /// does not implement the interface.
    /// </summary>
    private IControlCollectionService ControlCollectionService
    {
      get
      {
        var control = _selectionService.PrimarySelection as Control;
        if (control != null)
        {
          return control.Parent as IControlCollectionService;
        }

        return null;
      }
    }
  }
}
