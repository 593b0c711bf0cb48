namespace Obtanix.ToolKit.Communications
{
  partial class MultiDeviceNetworkListView
  {
    /// <summary> 
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose( bool disposing )
    {
      if( disposing && components != null )
      {
        components.Dispose();
      }
      base.Dispose( disposing );
    }

    #region Component Designer generated code

    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      this._listView = new System.Windows.Forms.ListView();
      this._contextMenuStrip = new System.Windows.Forms.ContextMenuStrip( this.components );
      this._deleteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this._renameToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.label1 = new Obtanix.ToolKit.Tool.OrientableLabel();
      this._contextMenuStrip.SuspendLayout();
      this.SuspendLayout();
      // 
      // _listView
      // 
      this._listView.CheckBoxes = true;
      this._listView.ContextMenuStrip = this._contextMenuStrip;
      this._listView.Dock = System.Windows.Forms.DockStyle.Fill;
      this._listView.FullRowSelect = true;
      this._listView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
      this._listView.HideSelection = false;
      this._listView.LabelEdit = true;
      this._listView.LabelWrap = false;
      this._listView.Location = new System.Drawing.Point( 0, 20 );
      this._listView.Name = "_listView";
      this._listView.Size = new System.Drawing.Size( 279, 142 );
      this._listView.TabIndex = 23;
      this._listView.UseCompatibleStateImageBehavior = false;
      this._listView.View = System.Windows.Forms.View.Details;
      this._listView.AfterLabelEdit += new System.Windows.Forms.LabelEditEventHandler( this._listView_AfterLabelEdit );
      this._listView.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler( this._listView_ItemChecked );
      this._listView.KeyDown += new System.Windows.Forms.KeyEventHandler( this._listView_KeyDown );
      // 
      // _contextMenuStrip
      // 
      this._contextMenuStrip.Items.AddRange( new System.Windows.Forms.ToolStripItem[] {
            this._deleteToolStripMenuItem,
            this._renameToolStripMenuItem} );
      this._contextMenuStrip.Name = "_contextMenuStrip";
      this._contextMenuStrip.Size = new System.Drawing.Size( 118, 48 );
      // 
      // _deleteToolStripMenuItem
      // 
      this._deleteToolStripMenuItem.Name = "_deleteToolStripMenuItem";
      this._deleteToolStripMenuItem.Size = new System.Drawing.Size( 117, 22 );
      this._deleteToolStripMenuItem.Text = "&Delete";
      this._deleteToolStripMenuItem.Click += new System.EventHandler( this._deleteToolStripMenuItem_Click );
      // 
      // _renameToolStripMenuItem
      // 
      this._renameToolStripMenuItem.Name = "_renameToolStripMenuItem";
      this._renameToolStripMenuItem.Size = new System.Drawing.Size( 117, 22 );
      this._renameToolStripMenuItem.Text = "&Rename";
      this._renameToolStripMenuItem.Click += new System.EventHandler( this._renameToolStripMenuItem_Click );
      // 
      // label1
      // 
      this.label1.Dock = System.Windows.Forms.DockStyle.Top;
      this.label1.Location = new System.Drawing.Point( 0, 0 );
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size( 279, 20 );
      this.label1.TabIndex = 24;
      this.label1.Text = "Check the devices to connect to:";
      this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      this.label1.UseMnemonic = false;
      // 
      // MultiDeviceNetworkListView
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add( this._listView );
      this.Controls.Add( this.label1 );
      this.Name = "MultiDeviceNetworkListView";
      this.Size = new System.Drawing.Size( 279, 162 );
      this._contextMenuStrip.ResumeLayout( false );
      this.ResumeLayout( false );

    }

    #endregion

    private Tool.OrientableLabel label1;
    private System.Windows.Forms.ListView _listView;
    private System.Windows.Forms.ContextMenuStrip _contextMenuStrip;
    private System.Windows.Forms.ToolStripMenuItem _deleteToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem _renameToolStripMenuItem;
  }
}
