using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.Communications
{
    partial class MultiDeviceNetworkPanel
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this._addButton = new System.Windows.Forms.Button();
            this._newDeviceTextBox = new System.Windows.Forms.TextBox();
            this._portTextBox = new System.Windows.Forms.TextBox();
            this._protocolComboBox = new System.Windows.Forms.ComboBox();
            this._errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this._protocolLabel = new Obtanix.ToolKit.Tool.OrientableLabel();
            this.orientableLabel1 = new Obtanix.ToolKit.Tool.OrientableLabel();
            this._listView = new Obtanix.ToolKit.Communications.MultiDeviceNetworkListView();
            this.label3 = new Obtanix.ToolKit.Tool.OrientableLabel();
            ((System.ComponentModel.ISupportInitialize)(this._errorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // _addButton
            // 
            this._addButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._addButton.Enabled = false;
            this._addButton.Location = new System.Drawing.Point(218, 291);
            this._addButton.Name = "_addButton";
            this._addButton.Size = new System.Drawing.Size(51, 23);
            this._addButton.TabIndex = 3;
            this._addButton.Text = "&Add";
            this._addButton.UseVisualStyleBackColor = true;
            this._addButton.Click += new System.EventHandler(this._addButton_Click);
            // 
            // _newDeviceTextBox
            // 
            this._newDeviceTextBox.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this._newDeviceTextBox.Location = new System.Drawing.Point(0, 293);
            this._newDeviceTextBox.Name = "_newDeviceTextBox";
            this._newDeviceTextBox.Size = new System.Drawing.Size(137, 20);
            this._newDeviceTextBox.TabIndex = 1;
            this._newDeviceTextBox.TextChanged += new System.EventHandler(this.TextBox_TextChanged);
            this._newDeviceTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.TextBox_KeyPress);
            this._newDeviceTextBox.Validated += new System.EventHandler(this.TextBox_Validated);
            // 
            // _portTextBox
            // 
            this._portTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._portTextBox.Location = new System.Drawing.Point(151, 293);
            this._portTextBox.Name = "_portTextBox";
            this._portTextBox.Size = new System.Drawing.Size(56, 20);
            this._portTextBox.TabIndex = 2;
            this._portTextBox.TextChanged += new System.EventHandler(this.TextBox_TextChanged);
            this._portTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this._portTextBox_KeyPress);
            this._portTextBox.Validating += new System.ComponentModel.CancelEventHandler(this._portTextBox_Validating);
            this._portTextBox.Validated += new System.EventHandler(this.TextBox_Validated);
            // 
            // _protocolComboBox
            // 
            this._protocolComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this._protocolComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._protocolComboBox.FormattingEnabled = true;
            this._protocolComboBox.Location = new System.Drawing.Point(110, 12);
            this._protocolComboBox.MinimumSize = new System.Drawing.Size(70, 0);
            this._protocolComboBox.Name = "_protocolComboBox";
            this._protocolComboBox.Size = new System.Drawing.Size(150, 21);
            this._protocolComboBox.TabIndex = 0;
            this._protocolComboBox.SelectedIndexChanged += new System.EventHandler(this._protocolComboBox_SelectedIndexChanged);
            // 
            // _errorProvider
            // 
            this._errorProvider.ContainerControl = this;
            // 
            // _protocolLabel
            // 
            this._protocolLabel.AutoSize = true;
            this._protocolLabel.Location = new System.Drawing.Point(0, 16);
            this._protocolLabel.Name = "_protocolLabel";
            this._protocolLabel.Size = new System.Drawing.Size(49, 13);
            this._protocolLabel.TabIndex = 28;
            this._protocolLabel.Text = "Protocol:";
            this._protocolLabel.UseMnemonic = false;
            // 
            // orientableLabel1
            // 
            this.orientableLabel1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.orientableLabel1.Location = new System.Drawing.Point(150, 277);
            this.orientableLabel1.Name = "orientableLabel1";
            this.orientableLabel1.Size = new System.Drawing.Size(56, 15);
            this.orientableLabel1.TabIndex = 27;
            this.orientableLabel1.Text = "Port";
            this.orientableLabel1.UseMnemonic = false;
            // 
            // _listView
            // 
            this._listView.Anchor = ((System.Windows.Forms.AnchorStyles) ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this._listView.ColumnNames = new string[] {
        "Alias",
        "Host Name",
        "Port"};
            this._listView.Location = new System.Drawing.Point(0, 44);
            this._listView.Name = "_listView";
            this._listView.Size = new System.Drawing.Size(269, 226);
            this._listView.TabIndex = 4;
            this._listView.PropertyChanged += new System.Action(this._listView_PropertyChanged);
            this._listView.ItemDeleted += new System.Action<int[]>(this._listView_ItemDeleted);
            this._listView.ItemRenamed += new System.Action<int, string>(this._listView_ItemRenamed);
            this._listView.DeviceSelectionChanged += new System.Action(this._listView_DeviceSelectionChanged);
            // 
            // label3
            // 
            this.label3.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.label3.Location = new System.Drawing.Point(0, 277);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(137, 15);
            this.label3.TabIndex = 21;
            this.label3.Text = "Host Name/Address";
            this.label3.UseMnemonic = false;
            // 
            // MultiDeviceNetworkPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CausesValidation = false;
            this.Controls.Add(this._protocolComboBox);
            this.Controls.Add(this._protocolLabel);
            this.Controls.Add(this.orientableLabel1);
            this.Controls.Add(this._portTextBox);
            this.Controls.Add(this._listView);
            this.Controls.Add(this.label3);
            this.Controls.Add(this._addButton);
            this.Controls.Add(this._newDeviceTextBox);
            this.Name = "MultiDeviceNetworkPanel";
            this.Size = new System.Drawing.Size(269, 315);
            ((System.ComponentModel.ISupportInitialize)(this._errorProvider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private OrientableLabel label3;
        private System.Windows.Forms.Button _addButton;
        private System.Windows.Forms.TextBox _newDeviceTextBox;
        private MultiDeviceNetworkListView _listView;
        private System.Windows.Forms.TextBox _portTextBox;
        private OrientableLabel orientableLabel1;

        private System.Windows.Forms.ComboBox _protocolComboBox;
        private OrientableLabel _protocolLabel;
        private System.Windows.Forms.ErrorProvider _errorProvider;
    }
}
