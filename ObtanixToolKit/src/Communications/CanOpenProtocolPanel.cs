/*
 * A WinForms editor for a CANopen protocol's timeout in seconds, hosted as a protocol panel by the
 * network panel. Keystrokes are filtered against a partial-number pattern. The text is parsed into
 * the protocol properties on Enter or when focus leaves the box. A parse or range failure shows an
 * ErrorProvider message, greys out the units label and, on leaving, cancels validation. Each
 * parsed value raises PropertyChanged, and RefreshProperties reloads the text after the properties
 * were changed elsewhere.
 */
using System;
using System.Globalization;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Text.RegularExpressions;

using Obtanix.Can;

using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.Communications
{
	public class CanOpenProtocolPanel : UserControl, IProtocolPanel
	{
		#region Fields

		private CanOpenProtocolProperties _protocolProperties;

		#endregion

		#region Events

		public event Action PropertyChanged;

		#endregion
		#region Constructor/Destructor

		public CanOpenProtocolPanel()
		{
			InitializeComponent();
		}

		public CanOpenProtocolPanel(CanOpenProtocolProperties canOpenProperties)
			: this()
		{
			_protocolProperties = canOpenProperties;

			// ToString uses the current culture, matching the culture used when parsing.
			_timeoutTextBox.Text = canOpenProperties.Timeout.TotalSeconds.ToString();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}

			// Drops all subscribers, so the owner's handler is released along with the panel.
			PropertyChanged = null;

			base.Dispose(disposing);
		}

		#endregion

		#region Method -- Public

		public void RefreshProperties()
		{
			_timeoutTextBox.Text = _protocolProperties.Timeout.TotalSeconds.ToString();
		}

		#endregion

		#region Method -- Private

		/// <summary>
		/// Returns false on any failure. Parse errors show the exception message; out-of-range
		/// values show a fixed one.
		/// </summary>
		private bool UpdateProtocolProperties()
		{
			try
			{
				_protocolProperties.Timeout = TimeSpan.FromSeconds(double.Parse(_timeoutTextBox.Text, NumberStyles.Float, CultureInfo.CurrentCulture));

				// Raised before the range check, so an out-of-range value that parsed has already
				// been stored and announced.
				SignalPropertyChanged();

				if (!ArePropertiesValid())
				{
					return false;
				}
			}
			catch (Exception ex)
			{
				NotifyInvalidInput(_timeoutLabel.Text, ex.Message);
				return false;
			}

			return true;
		}

		private bool ArePropertiesValid()
		{
			if (!_protocolProperties.AreValid)
			{
				NotifyInvalidInput(_timeoutLabel.Text, "Value out of range.");
				return false;
			}

			return true;
		}

		private void NotifyInvalidInput(string propertyName, string message)
		{
			_errorProvider.SetError(_timeoutTextBox, message);

			// Greying the units label marks the error state; ClearErrorProvider re-enables it.
			label3.Enabled = false;

			_timeoutTextBox.SelectAll();
		}

		private void ClearErrorProvider()
		{
			_errorProvider.SetError(_timeoutTextBox, String.Empty);

			label3.Enabled = true;
		}

		#endregion

		#region  Event Handlers

		/// <summary>
		/// Cancelling keeps focus in the text box until the value parses and is in range.
		/// </summary>
		private void _timeoutTextBox_Validating(object sender, CancelEventArgs e)
		{
			e.Cancel = !UpdateProtocolProperties();
		}

		private void _timeoutTextBox_Validated(object sender, EventArgs e)
		{
			ClearErrorProvider();
		}

		/// <summary>
		/// Ctrl combinations pass through, Enter commits and Escape undoes. Any other key is kept
		/// only if the text it would produce still matches the pattern.
		/// </summary>
		private void _timeoutTextBox_KeyPress(object sender, KeyPressEventArgs e)
		{
			// Allow control keys to pass through
			if ((Control.ModifierKeys & Keys.Control) != 0)
			{
				return;
			}

			if (e.KeyChar == '\r')
			{
				// Enter key
				e.Handled = true;

				if (UpdateProtocolProperties())
				{
					ClearErrorProvider();
				}
				return;
			}
			else if (e.KeyChar == 27)
			{
				// Escape key
				e.Handled = true;
				// No return here. The pattern check below still runs on the Escape character, but
				// Handled is already true.
				_timeoutTextBox.Undo();
			}

			// Builds the text as it would read after the key replaces the selection. Example:
			// "1.5" with ".5" selected and the key '2' gives "12".
			string newValue = _timeoutTextBox.Text.Remove(_timeoutTextBox.SelectionStart, _timeoutTextBox.SelectionLength);
			newValue = newValue.Insert(_timeoutTextBox.SelectionStart, e.KeyChar.ToString());
			// Optional digits ending in the decimal separator, then optional digits with an
			// optional exponent. With "." as the separator, "", "1.", ".5", "2.5" and "1e-3"
			// match, while "-1" and "1.2.3" do not. Backspace (8) is always let through.
			string regexPattern = "^(\\d*" + Regex.Escape(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator) + ")?"
								  + "(\\d+([eE][" + Regex.Escape(CultureInfo.CurrentCulture.NumberFormat.NegativeSign) + Regex.Escape(CultureInfo.CurrentCulture.NumberFormat.PositiveSign) + "]?\\d*)?)?$";
			if (!Regex.IsMatch(newValue, regexPattern, RegexOptions.IgnoreCase) && e.KeyChar != 8)
			{
				e.Handled = true;
				return;
			}
		}

		/// <summary>
		/// On first display, an out-of-range stored timeout is flagged and selected; otherwise any
		/// old error is cleared.
		/// </summary>
		private void CanOpenProtocolPanel_Load(object sender, EventArgs e)
		{
			if (!ArePropertiesValid())
			{
				_timeoutTextBox.Focus();
				_timeoutTextBox.SelectAll();
			}
			else
			{
				ClearErrorProvider();
			}
		}

		private void SignalPropertyChanged()
		{
			if( PropertyChanged != null )
			{
				PropertyChanged();
			}
		}

		#endregion

		#region Windows Generated Code

		private System.ComponentModel.IContainer components;

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this._timeoutTextBox = new System.Windows.Forms.TextBox();
			this._errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
			this.label3 = new Obtanix.ToolKit.Tool.OrientableLabel();
			this._timeoutLabel = new Obtanix.ToolKit.Tool.OrientableLabel();
			((System.ComponentModel.ISupportInitialize)(this._errorProvider)).BeginInit();
			this.SuspendLayout();
			// 
			// _timeoutTextBox
			// 
			this._timeoutTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this._timeoutTextBox.Location = new System.Drawing.Point(112, 0);
			this._timeoutTextBox.MinimumSize = new System.Drawing.Size(50, 4);
			this._timeoutTextBox.Name = "_timeoutTextBox";
			this._timeoutTextBox.Size = new System.Drawing.Size(100, 20);
			this._timeoutTextBox.TabIndex = 0;
			this._timeoutTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this._timeoutTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this._timeoutTextBox_KeyPress);
			this._timeoutTextBox.Validating += new System.ComponentModel.CancelEventHandler(this._timeoutTextBox_Validating);
			this._timeoutTextBox.Validated += new System.EventHandler(this._timeoutTextBox_Validated);
			// 
			// _errorProvider
			// 
			this._errorProvider.ContainerControl = this;
			// 
			// label3
			// 
			this.label3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(214, 3);
			this.label3.MinimumSize = new System.Drawing.Size(40, 13);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(40, 13);
			this.label3.TabIndex = 6;
			this.label3.Text = "sec";
			this.label3.UseMnemonic = false;
			// 
			// _timeoutLabel
			// 
			this._timeoutLabel.Location = new System.Drawing.Point(0, 3);
			this._timeoutLabel.MinimumSize = new System.Drawing.Size(61, 13);
			this._timeoutLabel.Name = "_timeoutLabel";
			this._timeoutLabel.Size = new System.Drawing.Size(90, 17);
			this._timeoutLabel.TabIndex = 4;
			this._timeoutLabel.Text = "Timeout:";
			this._timeoutLabel.UseMnemonic = false;
			// 
			// CanOpenProtocolPanel
			// 
			this.Controls.Add(this.label3);
			this.Controls.Add(this._timeoutTextBox);
			this.Controls.Add(this._timeoutLabel);
			this.Name = "CanOpenProtocolPanel";
			this.Size = new System.Drawing.Size(240, 20);
			this.Load += new System.EventHandler(this.CanOpenProtocolPanel_Load);
			((System.ComponentModel.ISupportInitialize)(this._errorProvider)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		private System.Windows.Forms.TextBox _timeoutTextBox;
		private Obtanix.ToolKit.Tool.OrientableLabel _timeoutLabel;
		private OrientableLabel label3;
		private ErrorProvider _errorProvider;

		#endregion
	}
}
