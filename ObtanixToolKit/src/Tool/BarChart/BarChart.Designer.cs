namespace Obtanix.ToolKit.Tool.BarChart
{
    partial class BarChart
    {
        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lbTitle = new System.Windows.Forms.Label();
            this._chartView = new Obtanix.ToolKit.Tool.BarChart.ChartView();
            this.SuspendLayout();
            // 
            // lbTitle
            // 
            this.lbTitle.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lbTitle.AutoSize = true;
            this.lbTitle.Location = new System.Drawing.Point(177, 19);
            this.lbTitle.Name = "lbTitle";
            this.lbTitle.Size = new System.Drawing.Size(35, 13);
            this.lbTitle.TabIndex = 22;
            this.lbTitle.Text = "label1";
            // 
            // _chartView
            // 
            this._chartView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._chartView.BackColor = System.Drawing.Color.Black;
            this._chartView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._chartView.DisplayBarValue = false;
            this._chartView.HighValue = 0F;
            this._chartView.Location = new System.Drawing.Point(42, 45);
            this._chartView.LowValue = 0F;
            this._chartView.MajorGrid = 0F;
            this._chartView.Name = "_chartView";
            this._chartView.Orientation = Obtanix.ToolKit.Tool.BarChart.ChartOrientation.Vertical;
            this._chartView.Size = new System.Drawing.Size(340, 246);
            this._chartView.TabIndex = 21;
            // 
            // BarChart
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.lbTitle);
            this.Controls.Add(this._chartView);
            this.Name = "BarChart";
            this.Size = new System.Drawing.Size(396, 315);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.BarGraph_Paint);
            this.MouseHover += new System.EventHandler(this.BarChart_MouseHover);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.BarChart_MouseMove);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lbTitle;
        private ChartView _chartView;
    }
}
