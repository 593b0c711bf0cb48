using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.Communications
{
    partial class SerialNetworkPanel
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this._baudRateLabel = new OrientableLabel();
            this._baudRateComboBox = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // _baudRateLabel
            // 
            this._baudRateLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this._baudRateLabel.AutoSize = true;
            this._baudRateLabel.Location = new System.Drawing.Point(0, 9);
            this._baudRateLabel.MinimumSize = new System.Drawing.Size(61, 13);
            this._baudRateLabel.Name = "_baudRateLabel";
            this._baudRateLabel.Size = new System.Drawing.Size(61, 13);
            this._baudRateLabel.TabIndex = 0;
            this._baudRateLabel.Text = "Baud Rate:";
            this._baudRateLabel.UseMnemonic = false;
            // 
            // _baudRateComboBox
            // 
            this._baudRateComboBox.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this._baudRateComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._baudRateComboBox.FormattingEnabled = true;
            this._baudRateComboBox.Location = new System.Drawing.Point(85, 6);
            this._baudRateComboBox.MinimumSize = new System.Drawing.Size(100, 0);
            this._baudRateComboBox.Name = "_baudRateComboBox";
            this._baudRateComboBox.Size = new System.Drawing.Size(130, 21);
            this._baudRateComboBox.TabIndex = 1;
            // 
            // SerialNetworkPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CausesValidation = false;
            this.Controls.Add(this._baudRateComboBox);
            this.Controls.Add(this._baudRateLabel);
            this.Name = "SerialNetworkPanel";
            this.Size = new System.Drawing.Size(252, 32);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private OrientableLabel _baudRateLabel;
        private System.Windows.Forms.ComboBox _baudRateComboBox;

    }
}
