/*
 * A split-pane WinForms control that shows a single-select list of network names with icons under
 * a caption in one pane, and hosts whichever properties panel the caller swaps in in the other
 * pane. Callers fill the list with SetNetworkNames and pick an entry with SelectDefaultNetwork.
 * Each selection change raises SelectedNetworkChanged, and the caller answers by passing the
 * matching panel to SwitchNetworkPanel. Whenever the user moves the splitter, its distance is
 * stored in the ApplicationProperties singleton separately for each orientation. On load the
 * stored distance is restored, or the splitter falls back to the middle.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.Communications
{
/// <summary>
/// Control for selecting a network when establishing a connection
/// </summary>
internal class NetworkSelectionPanel : UserControl
{
    public NetworkSelectionPanel()
    {
        InitializeComponent();
    }

    #region Public:
    /// <summary>
    /// The setter keeps the separator docked at the right edge of the list pane visible only in
    /// vertical orientation and hides it in horizontal orientation.
    /// </summary>
    [DefaultValue(Orientation.Vertical)]
    public Orientation Orientation
    {
        get { return _splitContainer.Orientation; }
        set
        {
            _splitContainer.Orientation = value;
            if (_splitContainer.Orientation == Orientation.Horizontal)
            {
                _verticalSeparator.Hide();
                return;
            }
            _verticalSeparator.Show();
        }
    }

    public event Action SelectedNetworkChanged;
    #endregion

    #region Internal:

    /// <summary>
    /// Displays the available networks in the GUI for the user to select.
    /// </summary>
    internal void SetNetworkNames(
        List<string> networkNames,
        ImageList networkIcons)
    {
        // Clearing the selection and the items can raise SelectedIndexChanged, so subscribers may
        // see SelectedItem turn null while the list is refilled.
        _networkListView.SelectedItems.Clear();
        _networkListView.Items.Clear();
        _networkListView.SmallImageList = networkIcons;

        foreach (string name in networkNames)
        {
            // Each name is also used as the item's image key, so networkIcons must hold an image
            // stored under the same string for the icon to appear.
            _networkListView.Items.Add(name, name);
        }
    }

    /// <summary>
    /// Gets the currently displayed network properties panel.
    /// </summary>
    internal Control NetworkPanel
    {
        get { return _currentPanel; }
    }

    internal bool NetworkPanelEnabled
    {
        // When no panel is shown, the value is dropped and is not applied to a panel switched in
        // later.
        set { if (_currentPanel != null) _currentPanel.Enabled = value; }
    }

    internal bool NetworkSelectionEnabled
    {
        set { _networkListView.Enabled = value; }
    }
    /// <summary>
    /// The currently selected network name
    /// </summary>
    internal string SelectedItem
    {
        get
        {
            // MultiSelect is off, so there is at most one selected item; null means nothing is
            // selected.
            return _networkListView.SelectedItems.Count < 1
                ? null
                : _networkListView.SelectedItems[0].Text;
        }
    }

    /// <summary>
    /// Switches the currently displayed network properties panel.
    /// </summary>
    internal void SwitchNetworkPanel(Control panel)
    {
        // The previous panel is only detached, not disposed, so the caller keeps ownership and can
        // show it again later.
        _splitContainer.Panel2.Controls.Remove(_currentPanel);
        _currentPanel = panel;

        if (_currentPanel != null)
        {
            _currentPanel.Dock = DockStyle.Fill;
            _currentPanel.Margin = new Padding(0);
            _splitContainer.Panel2.Controls.Add(_currentPanel);
            // Brings the new panel to the front of Panel2's z-order.
            _currentPanel.BringToFront();
        }
    }

    internal void SelectDefaultNetwork(string defaultNetwork)
    {
        if (String.IsNullOrEmpty(defaultNetwork))
        {
            // This requires at least one item: with a null or empty name the first entry is
            // selected.
            _networkListView.Items[0].Selected = true;
            return;
        }

        // Names must match exactly and case-sensitively; when nothing matches, the current
        // selection is left unchanged.
        foreach (ListViewItem item in _networkListView.Items)
        {
            if (item.Text.Equals(defaultNetwork))
            {
                item.Selected = true;
                return;
            }
        }
    }
    #endregion


    #region Protected:

    /// <summary>
    /// Restores the saved distance for the current orientation, or else splits in half, e.g. a
    /// width of 1075 gives 537. base.OnLoad raises Load, so Load handlers run after the splitter is
    /// placed.
    /// </summary>
    protected override void OnLoad(EventArgs e)
    {
        if (_splitContainer.Orientation == Orientation.Vertical && Properties.NetworkSelectionPanelSplitterDistanceVertical.HasValue)
        {
            _splitContainer.SplitterDistance = (int)Properties.NetworkSelectionPanelSplitterDistanceVertical;
        }
        else if (_splitContainer.Orientation == Orientation.Horizontal &&
                 Properties.NetworkSelectionPanelSplitterDistanceHorizontal.HasValue)
        {
            _splitContainer.SplitterDistance = (int)Properties.NetworkSelectionPanelSplitterDistanceHorizontal;
        }
        else
        {
            _splitContainer.SplitterDistance = _splitContainer.Orientation == Orientation.Vertical
                ? _splitContainer.Width/2
                : _splitContainer.Height/2;
        }

        base.OnLoad(e);
    }
    #endregion

    #region Private:
    private void _networkListView_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (SelectedNetworkChanged != null)
        {
            SelectedNetworkChanged();
        }
    }

    private void _splitContainer_SplitterMoved(object sender, SplitterEventArgs e)
    {
        if (_splitContainer.Orientation == Orientation.Vertical)
            Properties.NetworkSelectionPanelSplitterDistanceVertical = _splitContainer.SplitterDistance;
        else
            Properties.NetworkSelectionPanelSplitterDistanceHorizontal = _splitContainer.SplitterDistance;
    }

    private void _networkListView_Resize(object sender, EventArgs e)
    {
        // The width comes from the whole user control's Width rather than from the list view's own
        // width.
        _networkListView.Columns[0].Width = Width - 4;
    }

    private static ApplicationProperties Properties
    {
        get { return ApplicationProperties.Singleton; }
    }

    #region Fields
    /// <summary>
    /// The properties panel currently hosted in Panel2, or null when none is shown.
    /// </summary>
    private Control _currentPanel;
    #endregion

    #endregion

    #region Designer-generated code:
    private IContainer components;

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        this._splitContainer = new System.Windows.Forms.SplitContainer();
        this._networkListView = new System.Windows.Forms.ListView();
        this._networkColumnHeader = new System.Windows.Forms.ColumnHeader();
        this.label2 = new System.Windows.Forms.Label();
        this._verticalSeparator = new Separator();
        ((System.ComponentModel.ISupportInitialize)(this._splitContainer)).BeginInit();
        this._splitContainer.Panel1.SuspendLayout();
        this._splitContainer.SuspendLayout();
        this.SuspendLayout();
        // 
        // _splitContainer
        // 
        this._splitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
        this._splitContainer.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
        this._splitContainer.Location = new System.Drawing.Point(0, 0);
        this._splitContainer.Name = "_splitContainer";
        // 
        // _splitContainer.Panel1
        // 
        this._splitContainer.Panel1.Controls.Add(this._networkListView);
        this._splitContainer.Panel1.Controls.Add(this.label2);
        this._splitContainer.Panel1.Controls.Add(this._verticalSeparator);
        this._splitContainer.Size = new System.Drawing.Size(1075, 380);
        this._splitContainer.SplitterDistance = 556;
        this._splitContainer.TabIndex = 1;
        this._splitContainer.TabStop = false;
        this._splitContainer.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this._splitContainer_SplitterMoved);
        // 
        // _networkListView
        // 
        this._networkListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this._networkColumnHeader});
        this._networkListView.Dock = System.Windows.Forms.DockStyle.Fill;
        this._networkListView.FullRowSelect = true;
        this._networkListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
        this._networkListView.HideSelection = false;
        this._networkListView.Location = new System.Drawing.Point(0, 20);
        this._networkListView.MultiSelect = false;
        this._networkListView.Name = "_networkListView";
        this._networkListView.ShowItemToolTips = true;
        this._networkListView.Size = new System.Drawing.Size(546, 360);
        this._networkListView.TabIndex = 0;
        this._networkListView.UseCompatibleStateImageBehavior = false;
        this._networkListView.View = System.Windows.Forms.View.Details;
        this._networkListView.SelectedIndexChanged += new System.EventHandler(this._networkListView_SelectedIndexChanged);
        this._networkListView.Resize += new System.EventHandler(this._networkListView_Resize);
        // 
        // _networkColumnHeader
        // 
        this._networkColumnHeader.Text = "Network";
        this._networkColumnHeader.Width = 436;
        // 
        // label2
        // 
        this.label2.Dock = System.Windows.Forms.DockStyle.Top;
        this.label2.Location = new System.Drawing.Point(0, 0);
        this.label2.Name = "label2";
        this.label2.Size = new System.Drawing.Size(546, 20);
        this.label2.TabIndex = 2;
        this.label2.Text = "Select a network:";
        this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        // 
        // _verticalSeparator
        // 
        this._verticalSeparator.Dock = System.Windows.Forms.DockStyle.Right;
        this._verticalSeparator.LineColor = System.Drawing.SystemColors.ControlDark;
        this._verticalSeparator.Location = new System.Drawing.Point(546, 0);
        this._verticalSeparator.Name = "_verticalSeparator";
        this._verticalSeparator.Orientation = Separator.Directions.Vertical;
        this._verticalSeparator.Size = new System.Drawing.Size(10, 380);
        this._verticalSeparator.TabIndex = 1;
        this._verticalSeparator.TabStop = false;
        // 
        // NetworkSelectionPanel
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.Controls.Add(this._splitContainer);
        this.Name = "NetworkSelectionPanel";
        this.Size = new System.Drawing.Size(1075, 380);
        this._splitContainer.Panel1.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)(this._splitContainer)).EndInit();
        this._splitContainer.ResumeLayout(false);
        this.ResumeLayout(false);
    }

    private System.Windows.Forms.SplitContainer _splitContainer;
    private System.Windows.Forms.ListView _networkListView;
    private System.Windows.Forms.ColumnHeader _networkColumnHeader;
    private System.Windows.Forms.Label label2;
    private Separator _verticalSeparator;
    #endregion
}
}
