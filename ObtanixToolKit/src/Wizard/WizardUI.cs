/*
 * Implements IWizardUI as a Windows Forms dialog with a header (step title, subtitle and icon), a
 * swappable content panel and Next/Cancel buttons. Steps are shown with SwitchPanel, which
 * replaces the current panel with a new one in the same rectangle. Its Next and Cancel events are
 * attached directly to the button Click events, so callers can subscribe and unsubscribe several
 * handlers. The busy and ready states only change the cursor.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Obtanix.ToolKit.Wizard
{
	public class WizardUI : Form, IWizardUI
	{
		private Control _currentPanel;
		private System.ComponentModel.IContainer components;
		private Obtanix.ToolKit.Tool.Separator _separator;
		private System.Windows.Forms.Button _cancelButton;
		private System.Windows.Forms.Button _nextButton;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.PictureBox _iconPictureBox;
		private System.Windows.Forms.PictureBox _toolKitWatermarkPictureBox;
		private System.Windows.Forms.Label _stepTitleLabel;
		private System.Windows.Forms.Label _stepSubtitleLabel;
		private Panel panel2;
		private Panel _initialPanel;

		/// <summary>
		/// Initializes a new instance of the <see cref="T:WizardUI"/> class.
		/// </summary>
		/// <param name="caption">The caption.</param>
		/// <param name="wizardImage">The wizard image.</param>
		public WizardUI(string caption, Image wizardImage)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			Text = caption;
			// The empty designer panel provides the bounds that the first SwitchPanel call copies.
			_currentPanel = _initialPanel;
			_iconPictureBox.Image = wizardImage;
		}

		/// <summary>
		/// Gets or sets a value indicating whether [next button enabled].
		/// </summary>
		/// <value><c>true</c> if [next button enabled]; otherwise, <c>false</c>.</value>
		public bool NextButtonEnabled
		{
			get { return _nextButton.Enabled; }
			set { _nextButton.Enabled = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether [cancel button enabled].
		/// </summary>
		/// <value><c>true</c> if [cancel button enabled]; otherwise, <c>false</c>.</value>
		public bool CancelButtonEnabled
		{
			get { return _cancelButton.Enabled; }
			set { _cancelButton.Enabled = value; }
		}

		/// <summary>
		/// Gets or sets the next button text.
		/// </summary>
		/// <value>The next button text.</value>
		public string NextButtonText
		{
			get { return _nextButton.Text; }
			set { _nextButton.Text = value; }
		}

		/// <summary>
		/// Performs a click on the next button.
		/// </summary>
		public void NextButtonPerformClick()
		{
			// Raises the button's Click event, and so every NextButtonClicked handler, as a user
			// click would.
			_nextButton.PerformClick();
		}

		/// <summary>
		/// Gets or sets a value indicating whether [cancel button visible].
		/// </summary>
		/// <value><c>true</c> if [cancel button visible]; otherwise, <c>false</c>.</value>
		public bool CancelButtonVisible
		{
			get { return _cancelButton.Visible; }
			set { _cancelButton.Visible = value; }
		}

		/// <summary>
		/// Switches the panel.
		/// </summary>
		/// <param name="panel">The panel.</param>
		/// <param name="title">The title.</param>
		/// <param name="subtitle">The subtitle.</param>
		public void SwitchPanel(Control panel, string title, string subtitle)
		{
			// Each new panel takes the previous panel's rectangle, so every step stays in the area
			// first set by _initialPanel at 10,69 and 570 by 240.
			Rectangle oldPanelBounds = _currentPanel.Bounds;
			// The removed panel is taken out of the form without being disposed, so a caller can
			// show it again later.
			Controls.Remove(_currentPanel);
			_currentPanel = panel;
			_currentPanel.Bounds = oldPanelBounds;
			// Anchoring on all four sides makes the panel grow and shrink with the form.
			_currentPanel.Anchor =
				AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			Controls.Add(_currentPanel);
			_stepTitleLabel.Text = title;
			_stepSubtitleLabel.Text = subtitle;
			// Refresh repaints at once, so the new step appears even before the message loop runs
			// again.
			Refresh();
			_currentPanel.Focus();
		}

		/// <summary>
		/// Gets the current panel.
		/// </summary>
		/// <value>The current panel.</value>
		public Control CurrentPanel
		{
			get { return _currentPanel; }
		}

		/// <summary>
		/// Occurs when [next button clicked].
		/// </summary>
		public event System.EventHandler NextButtonClicked
		{
			// Handlers are stored on the button itself, so removing one needs the same delegate
			// that was added.
			add { _nextButton.Click += value; }
			remove { _nextButton.Click -= value; }
		}

		/// <summary>
		/// Occurs when [cancel button clicked].
		/// </summary>
		public event System.EventHandler CancelButtonClicked
		{
			add { _cancelButton.Click += value; }
			remove { _cancelButton.Click -= value; }
		}

		/// <summary>
		/// Shows the MessageBox
		/// </summary>
		/// <param name="text"></param>
		/// <param name="buttons"></param>
		/// <param name="icon"></param>
		public void ShowMessageBox(string text, MessageBoxButtons buttons, MessageBoxIcon icon)
		{
			// The dialog is owned by this form and takes the application's product name as its
			// caption.
			MessageBox.Show(this, text, System.Windows.Forms.Application.ProductName, buttons, icon);
		}

		public void ShowBusyState()
		{
			Cursor = Cursors.WaitCursor;
		}
		public void ShowReadyState()
		{
			Cursor = Cursors.Default;
		}
		#region Windows Form Designer generated code

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// The designer's component container exists only if a component needed it; without
			// one, only the base form is disposed.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this._cancelButton = new System.Windows.Forms.Button();
            this._nextButton = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this._stepSubtitleLabel = new System.Windows.Forms.Label();
            this._stepTitleLabel = new System.Windows.Forms.Label();
            this._iconPictureBox = new System.Windows.Forms.PictureBox();
            this._toolKitWatermarkPictureBox = new System.Windows.Forms.PictureBox();
            this.panel2 = new System.Windows.Forms.Panel();
            this._separator = new Obtanix.ToolKit.Tool.Separator();
            this._initialPanel = new System.Windows.Forms.Panel();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._iconPictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._toolKitWatermarkPictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // _cancelButton
            // 
            this._cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._cancelButton.Location = new System.Drawing.Point(418, 334);
            this._cancelButton.Name = "_cancelButton";
            this._cancelButton.Size = new System.Drawing.Size(75, 23);
            this._cancelButton.TabIndex = 11;
            this._cancelButton.Text = "&Cancel";
            // 
            // _nextButton
            // 
            this._nextButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._nextButton.Location = new System.Drawing.Point(498, 334);
            this._nextButton.Name = "_nextButton";
            this._nextButton.Size = new System.Drawing.Size(75, 23);
            this._nextButton.TabIndex = 10;
            this._nextButton.Text = "&Next >";
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.SystemColors.GradientInactiveCaption;
            this.panel1.Controls.Add(this._stepSubtitleLabel);
            this.panel1.Controls.Add(this._stepTitleLabel);
            this.panel1.Controls.Add(this._iconPictureBox);
            this.panel1.Controls.Add(this._toolKitWatermarkPictureBox);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(592, 62);
            this.panel1.TabIndex = 15;
            // 
            // _stepSubtitleLabel
            // 
            this._stepSubtitleLabel.AutoSize = true;
            this._stepSubtitleLabel.BackColor = System.Drawing.Color.Transparent;
            this._stepSubtitleLabel.ForeColor = System.Drawing.SystemColors.ControlText;
            this._stepSubtitleLabel.Location = new System.Drawing.Point(35, 34);
            this._stepSubtitleLabel.Name = "_stepSubtitleLabel";
            this._stepSubtitleLabel.Size = new System.Drawing.Size(68, 13);
            this._stepSubtitleLabel.TabIndex = 18;
            this._stepSubtitleLabel.Text = "SubtitleLabel";
            // 
            // _stepTitleLabel
            // 
            this._stepTitleLabel.AutoSize = true;
            this._stepTitleLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._stepTitleLabel.ForeColor = System.Drawing.SystemColors.ControlText;
            this._stepTitleLabel.Location = new System.Drawing.Point(7, 6);
            this._stepTitleLabel.Name = "_stepTitleLabel";
            this._stepTitleLabel.Size = new System.Drawing.Size(78, 16);
            this._stepTitleLabel.TabIndex = 17;
            this._stepTitleLabel.Text = "TitleLabel";
            // 
            // _iconPictureBox
            // 
            this._iconPictureBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._iconPictureBox.BackColor = System.Drawing.Color.White;
            this._iconPictureBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._iconPictureBox.Location = new System.Drawing.Point(535, 5);
            this._iconPictureBox.Name = "_iconPictureBox";
            this._iconPictureBox.Size = new System.Drawing.Size(50, 50);
            this._iconPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this._iconPictureBox.TabIndex = 16;
            this._iconPictureBox.TabStop = false;
            // 
            // _toolKitWatermarkPictureBox
            // 
            this._toolKitWatermarkPictureBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._toolKitWatermarkPictureBox.Image = global::Obtanix.ToolKit.Properties.Resources.ToolKitBW_128x128;
            this._toolKitWatermarkPictureBox.Location = new System.Drawing.Point(418, -16);
            this._toolKitWatermarkPictureBox.Name = "_toolKitWatermarkPictureBox";
            this._toolKitWatermarkPictureBox.Size = new System.Drawing.Size(128, 128);
            this._toolKitWatermarkPictureBox.TabIndex = 16;
            this._toolKitWatermarkPictureBox.TabStop = false;
            // 
            // panel2
            // 
            this.panel2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel2.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel2.Location = new System.Drawing.Point(0, 62);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(592, 1);
            this.panel2.TabIndex = 16;
            // 
            // _separator
            // 
            this._separator.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this._separator.LineColor = System.Drawing.SystemColors.ControlDark;
            this._separator.Location = new System.Drawing.Point(5, 323);
            this._separator.Name = "_separator";
            this._separator.Size = new System.Drawing.Size(582, 2);
            this._separator.TabIndex = 14;
            this._separator.TabStop = false;
            // 
            // _initialPanel
            // 
            this._initialPanel.Location = new System.Drawing.Point(10, 69);
            this._initialPanel.Name = "_initialPanel";
            this._initialPanel.Size = new System.Drawing.Size(570, 240);
            this._initialPanel.TabIndex = 17;
            // 
            // WizardUI
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.ClientSize = new System.Drawing.Size(592, 366);
            this.ControlBox = false;
            this.Controls.Add(this._initialPanel);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this._separator);
            this.Controls.Add(this._cancelButton);
            this.Controls.Add(this._nextButton);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(550, 350);
            this.Name = "WizardUI";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "WizardUI";
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._iconPictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._toolKitWatermarkPictureBox)).EndInit();
            this.ResumeLayout(false);

		}

		#endregion
	}
}
