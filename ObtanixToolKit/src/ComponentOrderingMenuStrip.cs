/*
 * Builds a menu strip holding one "&Edit" item whose drop-down has a separator, then Bring To
 * Front and Send To Back. The two commands are exposed so that other code can handle their clicks
 * and set whether they are enabled.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace Obtanix.ToolKit
{
  public class ComponentOrderingMenuStrip : MenuStripEx
  {
    public ComponentOrderingMenuStrip()
    {
      InitializeComponent();
    }

    public ToolStripMenuItem BringToFrontMenuItem
    {
      get { return _bringToFrontToolStripMenuItem; }
    }

    public ToolStripMenuItem SendToBackMenuItem
    {
      get { return _sendToBackToolStripMenuItem; }
    }

    protected override void Dispose(bool disposing)
    {
      base.Dispose(disposing);
    }

    #region Component Designer generated code
    private ToolStripMenuItem _editToolStripMenuItem;
    private ToolStripMenuItem _bringToFrontToolStripMenuItem;
    private ToolStripMenuItem _sendToBackToolStripMenuItem;
    private ToolStripSeparator toolStripSeparator1;

    /// <summary>
    /// MatchOnly makes the Edit item match an Edit item on a strip this one is merged into, so the
    /// separator and both commands join that item's drop-down instead of adding a second Edit menu.
    /// </summary>
    private void InitializeComponent()
    {
        this._editToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this._bringToFrontToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this._sendToBackToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
        this.SuspendLayout();
        // 
        // _editToolStripMenuItem
        // 
        this._editToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripSeparator1,
            this._bringToFrontToolStripMenuItem,
            this._sendToBackToolStripMenuItem});
        this._editToolStripMenuItem.MergeAction = System.Windows.Forms.MergeAction.MatchOnly;
        this._editToolStripMenuItem.Name = "_editToolStripMenuItem";
        this._editToolStripMenuItem.Size = new System.Drawing.Size(37, 20);
        this._editToolStripMenuItem.Text = "&Edit";
        // 
        // _bringToFrontToolStripMenuItem
        // 
        this._bringToFrontToolStripMenuItem.Image = global::Obtanix.ToolKit.Properties.Resources.BringToFront;
        this._bringToFrontToolStripMenuItem.Name = "_bringToFrontToolStripMenuItem";
        this._bringToFrontToolStripMenuItem.Size = new System.Drawing.Size(153, 22);
        this._bringToFrontToolStripMenuItem.Text = "Bring To Front";
        // 
        // _sendToBackToolStripMenuItem
        // 
        this._sendToBackToolStripMenuItem.Image = global::Obtanix.ToolKit.Properties.Resources.SendToBack;
        this._sendToBackToolStripMenuItem.Name = "_sendToBackToolStripMenuItem";
        this._sendToBackToolStripMenuItem.Size = new System.Drawing.Size(153, 22);
        this._sendToBackToolStripMenuItem.Text = "Send To Back";
        // 
        // toolStripSeparator1
        // 
        this.toolStripSeparator1.Name = "toolStripSeparator1";
        this.toolStripSeparator1.Size = new System.Drawing.Size(6, 6);
        // 
        // ComponentOrderingMenuStrip
        // 
        this.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._editToolStripMenuItem});
        this.ResumeLayout(false);

    }
    #endregion
  }
}
