using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Obtanix.ToolKit.Tool.Trending
{
   public partial class TimeSpanSelector : UserControl
   {
      /// <summary> 
      /// Required designer variable.
      /// </summary>
      private IContainer components = default(IContainer);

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

      #region Component Designer generated code

      /// <summary>
      /// Required method for Designer support - do not modify
      /// the contents of this method with the code editor.
      /// </summary>
      private void InitializeComponent()
      {
         this._timeSpanTextBox = new System.Windows.Forms.TextBox();
         this._timeSpanComboBox = new System.Windows.Forms.ComboBox();
         this.SuspendLayout();
         // 
         // _timeSpanTextBox
         // 
         this._timeSpanTextBox.Dock = System.Windows.Forms.DockStyle.Left;
         this._timeSpanTextBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
         this._timeSpanTextBox.Location = new System.Drawing.Point(0, 0);
         this._timeSpanTextBox.Margin = new System.Windows.Forms.Padding(0);
         this._timeSpanTextBox.Name = "_timeSpanTextBox";
         this._timeSpanTextBox.Size = new System.Drawing.Size(64, 21);
         this._timeSpanTextBox.TabIndex = 34;
         this._timeSpanTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
         this._timeSpanTextBox.WordWrap = false;
         this._timeSpanTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this._timeSpanTextBox_KeyPress);
         this._timeSpanTextBox.Validating += new System.ComponentModel.CancelEventHandler(this._timeSpanTextBox_Validating);
         // 
         // _timeSpanComboBox
         // 
         this._timeSpanComboBox.Dock = System.Windows.Forms.DockStyle.Fill;
         this._timeSpanComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
         this._timeSpanComboBox.FormattingEnabled = true;
         this._timeSpanComboBox.ItemHeight = 13;
         this._timeSpanComboBox.Location = new System.Drawing.Point(64, 0);
         this._timeSpanComboBox.Margin = new System.Windows.Forms.Padding(0);
         this._timeSpanComboBox.Name = "_timeSpanComboBox";
         this._timeSpanComboBox.Size = new System.Drawing.Size(116, 21);
         this._timeSpanComboBox.TabIndex = 35;
         // 
         // TimeSpanSelector
         // 
         this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
         this.Controls.Add(this._timeSpanComboBox);
         this.Controls.Add(this._timeSpanTextBox);
         this.MaximumSize = new System.Drawing.Size(9000, 21);
         this.MinimumSize = new System.Drawing.Size(180, 21);
         this.Name = "TimeSpanSelector";
         this.Size = new System.Drawing.Size(180, 21);
         this.ResumeLayout(false);
         this.PerformLayout();

      }

      #endregion

      private System.Windows.Forms.TextBox _timeSpanTextBox;
      private System.Windows.Forms.ComboBox _timeSpanComboBox;
   }
}
