/*
 * Edits the phone number of a telephone network's properties through an editable combo box that
 * lists recently used numbers, most recent first. SetNetworkProperties fills the box from the
 * stored properties with SelectedIndexChanged detached, so loading never writes back or notifies.
 * Typing or picking a number copies the box's text and full item list into the properties and
 * raises NetworkPropertyChanged. Leaving the box moves the current text to the front of the list,
 * which is capped at MaxLastUsedCount.
 */
using System;
using System.Windows.Forms;
using Obtanix.DataAccess;
using static Obtanix.Servlink.Serial.TelephoneNetwork;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.Communications
{
	public partial class TelephoneNetworkPanel : UserControl, INetworkPropertiesPanel
	{
		private const int MaxLastUsedCount = 10;

		private NetworkProperties _networkProperties;

		/// <summary>
		/// Kept only so that UpdateNetworkProperties can pass the same flag back to
		/// SetNetworkProperties.
		/// </summary>
		private bool _loadingApplication;

		public event Action NetworkPropertyChanged;

		public TelephoneNetworkPanel()
		{
			InitializeComponent();
		}

		public void SetNetworkProperties(INetworkProperties networkProperties, bool loadingApplication)
		{
			// The cast needs the concrete NetworkProperties type; any other implementation throws
			// InvalidCastException.
			_networkProperties = (NetworkProperties)networkProperties;
			_loadingApplication = loadingApplication;

			_phoneNumberComboBox.SelectedIndexChanged -= _phoneNumberComboBox_SelectedIndexChanged;
			_phoneNumberComboBox.Items.Clear();
			if (_networkProperties.LastUsedPhoneNumbers != null)
			{
				_phoneNumberComboBox.Items.AddRange(_networkProperties.LastUsedPhoneNumbers);
			}
			// A null number is replaced by an empty string and written back into the properties.
			if (_networkProperties.PhoneNumber == null)
			{
				_networkProperties.PhoneNumber = string.Empty;
			}
			// A number already in the list is selected. Otherwise it is shown as free text with no
			// selection.
			var existingIndex = _phoneNumberComboBox.Items.IndexOf(_networkProperties.PhoneNumber);
			if (existingIndex != -1)
			{
				_phoneNumberComboBox.SelectedIndex = existingIndex;
			}
			else
			{
				_phoneNumberComboBox.Text = _networkProperties.PhoneNumber;
			}
			_phoneNumberComboBox.SelectedIndexChanged += _phoneNumberComboBox_SelectedIndexChanged;
		}

		public void UpdateNetworkProperties()
		{
			SetNetworkProperties(_networkProperties, _loadingApplication);
		}

		private void ModifyNetworkProperties()
		{
			// The copy into a string array assumes every item in the box is a string.
			var phoneNumbers = new string[_phoneNumberComboBox.Items.Count];
			_phoneNumberComboBox.Items.CopyTo(phoneNumbers, 0);

			_networkProperties.PhoneNumber = _phoneNumberComboBox.Text;
			_networkProperties.LastUsedPhoneNumbers = phoneNumbers;
		}

		private void _phoneNumberComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (_phoneNumberComboBox.SelectedItem == null)
			{
				MessageBox.Show("Invalid phone number selection.", _phoneNumberLabel.Text, MessageBoxButtons.OK,
				                MessageBoxIcon.Exclamation);
				_phoneNumberComboBox.Focus();
				return;
			}

			SignalNetworkPropertyChanged();
		}

		private void SignalNetworkPropertyChanged()
		{
			ModifyNetworkProperties();
			if (NetworkPropertyChanged != null)
			{
				NetworkPropertyChanged();
			}
		}

		/// <summary>
		/// Example: the list is [A, B, C] and the text is B, so the list becomes [B, A, C]. With
		/// ten items and a new text D, D goes first and the oldest entry is dropped. The final
		/// SelectedIndex assignment can raise SelectedIndexChanged, which writes the reordered list
		/// back.
		/// </summary>
		private void _phoneNumberComboBox_Leave(object sender, EventArgs e)
		{
			var text = _phoneNumberComboBox.Text;
			if (_phoneNumberComboBox.Items.Contains(_phoneNumberComboBox.Text))
			{
				_phoneNumberComboBox.Items.Remove(_phoneNumberComboBox.Text);
			}
			_phoneNumberComboBox.Items.Insert(0, text);
			while (_phoneNumberComboBox.Items.Count > MaxLastUsedCount)
			{
				_phoneNumberComboBox.Items.RemoveAt(_phoneNumberComboBox.Items.Count - 1);
			}
			_phoneNumberComboBox.SelectedIndex = 0;
		}

		private void _phoneNumberComboBox_TextUpdate(object sender, EventArgs e)
		{
			SignalNetworkPropertyChanged();
		}
	}
}
