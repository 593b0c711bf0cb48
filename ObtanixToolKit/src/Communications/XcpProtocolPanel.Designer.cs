namespace Obtanix.ToolKit.Communications
{
    partial class XcpProtocolPanel
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ErrorProvider _errorProvider;
        private System.Windows.Forms.Button _addButton;
        private System.Windows.Forms.CheckBox _extendedCommandIdChkBox;
        private System.Windows.Forms.TextBox _commandIdTextBox;
        private Obtanix.ToolKit.Tool.OrientableLabel label1;
        private MultiDeviceNetworkListView _listView;
        private System.Windows.Forms.TextBox _responseIdTextBox;
        private System.Windows.Forms.CheckBox _extendedResponseIdChkBox;
        private Obtanix.ToolKit.Tool.OrientableLabel _responseIdLabel;
        private Obtanix.ToolKit.Tool.OrientableLabel _commandIdLabel;
        private Obtanix.ToolKit.Tool.OrientableLabel orientableLabel1;

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this._errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this._addButton = new System.Windows.Forms.Button();
            this._extendedCommandIdChkBox = new System.Windows.Forms.CheckBox();
            this._commandIdTextBox = new System.Windows.Forms.TextBox();
            this.label1 = new Obtanix.ToolKit.Tool.OrientableLabel();
            this._listView = new MultiDeviceNetworkListView();
            this.orientableLabel1 = new Obtanix.ToolKit.Tool.OrientableLabel();
            this._commandIdLabel = new Obtanix.ToolKit.Tool.OrientableLabel();
            this._responseIdLabel = new Obtanix.ToolKit.Tool.OrientableLabel();
            this._responseIdTextBox = new System.Windows.Forms.TextBox();
            this._extendedResponseIdChkBox = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this._errorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // _errorProvider
            // 
            this._errorProvider.ContainerControl = this;
            // 
            // _addButton
            // 
            this._addButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._addButton.Enabled = false;
            this._addButton.Location = new System.Drawing.Point(222, 190);
            this._addButton.Name = "_addButton";
            this._addButton.Size = new System.Drawing.Size(51, 23);
            this._addButton.TabIndex = 4;
            this._addButton.Text = "&Add";
            this._addButton.UseVisualStyleBackColor = true;
            this._addButton.Click += new System.EventHandler(this._addButton_Click);
            // 
            // _extendedCommandIdChkBox
            // 
            this._extendedCommandIdChkBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._extendedCommandIdChkBox.Location = new System.Drawing.Point(17, 168);
            this._extendedCommandIdChkBox.Name = "_extendedCommandIdChkBox";
            this._extendedCommandIdChkBox.Size = new System.Drawing.Size(20, 16);
            this._extendedCommandIdChkBox.TabIndex = 0;
            this._extendedCommandIdChkBox.UseVisualStyleBackColor = true;
            this._extendedCommandIdChkBox.CheckedChanged += new System.EventHandler(this.ExtendedIDChkBox_CheckedChanged);
            // 
            // _commandIdTextBox
            // 
            this._commandIdTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this._commandIdTextBox.Location = new System.Drawing.Point(127, 166);
            this._commandIdTextBox.MinimumSize = new System.Drawing.Size(50, 4);
            this._commandIdTextBox.Name = "_commandIdTextBox";
            this._commandIdTextBox.Size = new System.Drawing.Size(85, 20);
            this._commandIdTextBox.TabIndex = 1;
            this._commandIdTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this._commandIdTextBox.TextChanged += new System.EventHandler(this.SlaveIdTextBox_TextChanged);
            this._commandIdTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.SlaveIdTextBox_KeyPress);
            this._commandIdTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.SlaveIdTextBox_Validating);
            this._commandIdTextBox.Validated += new System.EventHandler(this.SlaveIdTextBox_Validated);
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.label1.Location = new System.Drawing.Point(61, 147);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(146, 17);
            this.label1.TabIndex = 16;
            this.label1.Text = "Slave Identifier (hex)";
            this.label1.UseMnemonic = false;
            // 
            // _listView
            // 
            this._listView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this._listView.ColumnNames = new string[] {
        "Alias",
        "Command ID",
        "Response ID"};
            this._listView.Location = new System.Drawing.Point(0, 0);
            this._listView.Name = "_listView";
            this._listView.Size = new System.Drawing.Size(276, 140);
            this._listView.TabIndex = 5;
            this._listView.PropertyChanged += new System.Action(this._listView_PropertyChanged);
            this._listView.ItemDeleted += new System.Action<int[]>(this._listView_ItemDeleted);
            this._listView.ItemRenamed += new System.Action<int, string>(this._listView_ItemRenamed);
            this._listView.DeviceSelectionChanged += new System.Action(this._listView_DeviceSelectionChanged);
            // 
            // orientableLabel1
            // 
            this.orientableLabel1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.orientableLabel1.Location = new System.Drawing.Point(0, 147);
            this.orientableLabel1.Name = "orientableLabel1";
            this.orientableLabel1.Size = new System.Drawing.Size(61, 17);
            this.orientableLabel1.TabIndex = 20;
            this.orientableLabel1.Text = "Extended";
            this.orientableLabel1.UseMnemonic = false;
            // 
            // _commandIdLabel
            // 
            this._commandIdLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._commandIdLabel.Location = new System.Drawing.Point(61, 167);
            this._commandIdLabel.Name = "_commandIdLabel";
            this._commandIdLabel.Size = new System.Drawing.Size(66, 19);
            this._commandIdLabel.TabIndex = 21;
            this._commandIdLabel.Text = "Command:";
            this._commandIdLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this._commandIdLabel.UseMnemonic = false;
            // 
            // _responseIdLabel
            // 
            this._responseIdLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._responseIdLabel.Location = new System.Drawing.Point(61, 191);
            this._responseIdLabel.Name = "_responseIdLabel";
            this._responseIdLabel.Size = new System.Drawing.Size(66, 20);
            this._responseIdLabel.TabIndex = 23;
            this._responseIdLabel.Text = "Response:";
            this._responseIdLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this._responseIdLabel.UseMnemonic = false;
            // 
            // _responseIdTextBox
            // 
            this._responseIdTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this._responseIdTextBox.Location = new System.Drawing.Point(127, 191);
            this._responseIdTextBox.MinimumSize = new System.Drawing.Size(50, 4);
            this._responseIdTextBox.Name = "_responseIdTextBox";
            this._responseIdTextBox.Size = new System.Drawing.Size(85, 20);
            this._responseIdTextBox.TabIndex = 3;
            this._responseIdTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this._responseIdTextBox.TextChanged += new System.EventHandler(this.SlaveIdTextBox_TextChanged);
            this._responseIdTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.SlaveIdTextBox_KeyPress);
            this._responseIdTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.SlaveIdTextBox_Validating);
            this._responseIdTextBox.Validated += new System.EventHandler(this.SlaveIdTextBox_Validated);
            // 
            // _extendedResponseIdChkBox
            // 
            this._extendedResponseIdChkBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._extendedResponseIdChkBox.Location = new System.Drawing.Point(17, 193);
            this._extendedResponseIdChkBox.Name = "_extendedResponseIdChkBox";
            this._extendedResponseIdChkBox.Size = new System.Drawing.Size(20, 16);
            this._extendedResponseIdChkBox.TabIndex = 2;
            this._extendedResponseIdChkBox.UseVisualStyleBackColor = true;
            this._extendedResponseIdChkBox.CheckedChanged += new System.EventHandler(this.ExtendedIDChkBox_CheckedChanged);
            // 
            // XcpProtocolPanel
            // 
            this.Controls.Add(this._responseIdTextBox);
            this.Controls.Add(this._commandIdTextBox);
            this.Controls.Add(this._extendedResponseIdChkBox);
            this.Controls.Add(this._responseIdLabel);
            this.Controls.Add(this._commandIdLabel);
            this.Controls.Add(this.orientableLabel1);
            this.Controls.Add(this._listView);
            this.Controls.Add(this._addButton);
            this.Controls.Add(this._extendedCommandIdChkBox);
            this.Controls.Add(this.label1);
            this.Name = "XcpProtocolPanel";
            this.Size = new System.Drawing.Size(276, 214);
            this.Load += new System.EventHandler(this.XcpProtocolPanel_Load);
            ((System.ComponentModel.ISupportInitialize)(this._errorProvider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
