using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows;
using System.Windows.Forms;
using Obtanix.ToolKit.Tool.Sharing;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool
{
  /// <summary>
  /// Base class for designer smart tag lists that need a 'Share control' button in the smart tag panel
  /// </summary>
  public class ShareableDesignerActionList : DesignerActionList
  {
    /// <summary>
    /// Reference to the control
    /// </summary>
    private readonly Control _control;

    /// <summary>
    /// Initializes a new instance of the <see cref="ShareableDesignerActionList"/> class.
    /// </summary>
    /// <param name="component">The component</param>
    public ShareableDesignerActionList(IComponent component)
      : base(component)
    {
      // This stays null when the component is not a WinForms Control, and ShareControl then fails
      // when it reads Tag.
      this._control = component as Control;
    }

    /// <summary>
    /// Provides a mechanism, such as a link in the smart tag of a control, to open a selection dialog for the control to share.
    /// </summary>
    public void ShareControl()
    {
      // Both services are expected from the designer host; if either is missing, the casts give
      // null and the next lines throw.
      var provider = (IToolDocumentProvider)GetService(typeof(IToolDocumentProvider));
      var uiService = (UIService)GetService(typeof(UIService));
      var view = new SharingSelectionView();
      var viewModel = new SharingSelectionViewModel(view, provider.ToolDocument, this._control.Tag as Node, uiService.UserInteraction);
      // Opens the sharing dialog for the control's node within the current tool document.
      viewModel.ShowDialog();
    }
  }
}
