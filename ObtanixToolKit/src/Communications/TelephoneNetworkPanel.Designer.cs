namespace Obtanix.ToolKit.Communications
{
	partial class TelephoneNetworkPanel
	{
		private System.ComponentModel.IContainer components = null;

		private Obtanix.ToolKit.Tool.OrientableLabel _phoneNumberLabel;

		private System.Windows.Forms.ComboBox _phoneNumberComboBox;

		private Obtanix.ToolKit.Tool.OrientableLabel label1;

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this._phoneNumberLabel = new Obtanix.ToolKit.Tool.OrientableLabel();
			this._phoneNumberComboBox = new System.Windows.Forms.ComboBox();
			this.label1 = new Obtanix.ToolKit.Tool.OrientableLabel();
			this.SuspendLayout();
			// 
			// _phoneNumberLabel
			// 
			this._phoneNumberLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this._phoneNumberLabel.AutoSize = true;
			this._phoneNumberLabel.Location = new System.Drawing.Point(0, 74);
			this._phoneNumberLabel.MinimumSize = new System.Drawing.Size(61, 13);
			this._phoneNumberLabel.Name = "_phoneNumberLabel";
			this._phoneNumberLabel.Size = new System.Drawing.Size(81, 13);
			this._phoneNumberLabel.TabIndex = 0;
			this._phoneNumberLabel.Text = "Phone Number:";
			this._phoneNumberLabel.UseMnemonic = false;
			// 
			// _phoneNumberComboBox
			// 
			this._phoneNumberComboBox.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this._phoneNumberComboBox.FormattingEnabled = true;
			this._phoneNumberComboBox.Location = new System.Drawing.Point(93, 71);
			this._phoneNumberComboBox.MinimumSize = new System.Drawing.Size(100, 0);
			this._phoneNumberComboBox.Name = "_phoneNumberComboBox";
			this._phoneNumberComboBox.Size = new System.Drawing.Size(156, 21);
			this._phoneNumberComboBox.TabIndex = 1;
			this._phoneNumberComboBox.Leave += new System.EventHandler(this._phoneNumberComboBox_Leave);
			this._phoneNumberComboBox.SelectedIndexChanged += new System.EventHandler(this._phoneNumberComboBox_SelectedIndexChanged);
			this._phoneNumberComboBox.TextUpdate += new System.EventHandler(this._phoneNumberComboBox_TextUpdate);
			// 
			// label1
			// 
			this.label1.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.label1.Location = new System.Drawing.Point(0, 13);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(279, 25);
			this.label1.TabIndex = 2;
			this.label1.Text = "Enter the telephone number to dial or select it from the list.";
			this.label1.UseMnemonic = false;
			// 
			// TelephoneNetworkPanel
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CausesValidation = false;
			this.Controls.Add(this.label1);
			this.Controls.Add(this._phoneNumberComboBox);
			this.Controls.Add(this._phoneNumberLabel);
			this.Name = "TelephoneNetworkPanel";
			this.Size = new System.Drawing.Size(278, 165);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
