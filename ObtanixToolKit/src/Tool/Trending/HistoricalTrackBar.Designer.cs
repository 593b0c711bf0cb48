namespace Obtanix.ToolKit.Tool.Trending
{
    partial class HistoricalTrackBar
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button _backButton;
        private System.Windows.Forms.Button _forwardButton;
        private ExTrackBar _trackBar;
        private System.Windows.Forms.Timer _buttonTimer;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this._backButton = new System.Windows.Forms.Button();
            this._forwardButton = new System.Windows.Forms.Button();
            this._trackBar = new ExTrackBar();
            this._buttonTimer = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this._trackBar)).BeginInit();
            this.SuspendLayout();
            // 
            // _backButton
            // 
            this._backButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this._backButton.FlatAppearance.MouseDownBackColor = System.Drawing.SystemColors.GradientActiveCaption;
            this._backButton.FlatAppearance.MouseOverBackColor = System.Drawing.SystemColors.GradientInactiveCaption;
            this._backButton.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this._backButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._backButton.Image = Obtanix.ToolKit.Properties.Resources.NavigateLeft;
            this._backButton.Location = new System.Drawing.Point(0, 2);
            this._backButton.Name = "_backButton";
            this._backButton.Size = new System.Drawing.Size(16, 22);
            this._backButton.TabIndex = 1;
            this._backButton.TextAlign = System.Drawing.ContentAlignment.TopLeft;
            this._backButton.UseVisualStyleBackColor = false;
            this._backButton.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Button_MouseDown);
            this._backButton.MouseMove += new System.Windows.Forms.MouseEventHandler(this.Button_MouseMove);
            this._backButton.MouseUp += new System.Windows.Forms.MouseEventHandler(this.Button_MouseUp);
            // 
            // _forwardButton
            // 
            this._forwardButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._forwardButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this._forwardButton.FlatAppearance.MouseDownBackColor = System.Drawing.SystemColors.GradientActiveCaption;
            this._forwardButton.FlatAppearance.MouseOverBackColor = System.Drawing.SystemColors.GradientInactiveCaption;
            this._forwardButton.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this._forwardButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._forwardButton.Image = Obtanix.ToolKit.Properties.Resources.NavigateRight;
            this._forwardButton.Location = new System.Drawing.Point(452, 2);
            this._forwardButton.Name = "_forwardButton";
            this._forwardButton.Size = new System.Drawing.Size(16, 22);
            this._forwardButton.TabIndex = 3;
            this._forwardButton.TextAlign = System.Drawing.ContentAlignment.TopLeft;
            this._forwardButton.UseVisualStyleBackColor = true;
            this._forwardButton.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Button_MouseDown);
            this._forwardButton.MouseMove += new System.Windows.Forms.MouseEventHandler(this.Button_MouseMove);
            this._forwardButton.MouseUp += new System.Windows.Forms.MouseEventHandler(this.Button_MouseUp);
            // 
            // _trackBar
            // 
            this._trackBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this._trackBar.AutoSize = false;
            this._trackBar.LargeChange = 100;
            this._trackBar.Location = new System.Drawing.Point(12, 0);
            this._trackBar.Maximum = int.MaxValue;
            this._trackBar.Name = "_trackBar";
            this._trackBar.Size = new System.Drawing.Size(444, 25);
            this._trackBar.SmallChange = 10;
            this._trackBar.TabIndex = 2;
            this._trackBar.TickFrequency = 0;
            this._trackBar.TickStyle = System.Windows.Forms.TickStyle.None;
            this._trackBar.ValueChanged += new System.EventHandler(this._trackBar_ValueChanged);
            // 
            // _buttonTimer
            // 
            this._buttonTimer.Interval = 200;
            this._buttonTimer.Tick += new System.EventHandler(this._buttonTimer_Tick);
            // 
            // HistoricalTrackBar
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this._backButton);
            this.Controls.Add(this._forwardButton);
            this.Controls.Add(this._trackBar);
            this.Name = "HistoricalTrackBar";
            this.Size = new System.Drawing.Size(468, 44);
            ((System.ComponentModel.ISupportInitialize)(this._trackBar)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
