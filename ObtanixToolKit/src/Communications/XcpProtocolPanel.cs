/*
 * WinForms panel that edits the list of XCP device identifiers, each a pair of command and
 * response CAN IDs, stored in an XcpProtocolProperties instance. The list view is filled from
 * LastUsedDeviceIdentifiers, and its selection is kept in LastConnectedDeviceIdentifiers. The two
 * ID text boxes accept hex input, limited per keystroke by their paired Extended check box, and
 * are parsed into CanIdentifier on validation and on Add. Add, delete, rename and selection
 * handlers each copy the stored arrays into lists, change them, and assign new arrays back to the
 * properties object.
 */
using System.Windows.Forms;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.RegularExpressions;
using Obtanix.Utility;
using Obtanix.Can;
using System.Globalization;
using System.Collections.Specialized;

namespace Obtanix.ToolKit.Communications
{
    public partial class XcpProtocolPanel : UserControl, IProtocolPanel
    {
        #region Private fields

        private const int MaxLastUsedCount = 10;

        /// <summary>
        /// Every handler reads this object; only the parameterized constructor sets it, so the
        /// parameterless one leaves it null.
        /// </summary>
        private XcpProtocolProperties _protocolProperties;
        /// <summary>
        /// Looked up by the sender's text box in GetCanId and KeyPress, so only the two boxes
        /// registered in the constructor may be passed.
        /// </summary>
        private IDictionary<TextBox, CheckBox> _idTxtExtendedChkBxMapping =
            new Dictionary<TextBox, CheckBox>();

        #endregion

        #region Public events

        /// <summary>
        /// Raised with the command ID strings, taken from column 1, of the selected rows.
        /// </summary>
        public event Action<StringCollection> DeviceSelectionChanged;
        public event Action PropertyChanged;

        #endregion

        #region Constructor and destructor
        
        public XcpProtocolPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chains to this(), so InitializeComponent has created the text boxes and check boxes
        /// before they are paired below.
        /// </summary>
        public XcpProtocolPanel(XcpProtocolProperties xcpProperties)
            : this()
        {
            _protocolProperties = xcpProperties;

            _idTxtExtendedChkBxMapping.Add(_commandIdTextBox, _extendedCommandIdChkBox);
            _idTxtExtendedChkBxMapping.Add(_responseIdTextBox, _extendedResponseIdChkBox);

            UpdateListView();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // Detaches every PropertyChanged subscriber, so the panel no longer calls them after
            // disposal.
            PropertyChanged = null;

            base.Dispose(disposing);
        }
        #endregion

        #region Event handlers


        public void RefreshProperties()
        {
            UpdateListView();
        }

        private void UpdateListView()
        {
            List<MultiDeviceNetworkListView.MultiDeviceListViewItem> items =
                new List<MultiDeviceNetworkListView.MultiDeviceListViewItem>();

            // Each device becomes a row keyed by its command ID text, with alias, command and
            // response columns and the identifier itself attached.
            foreach (XcpProtocolProperties.DeviceIdentifier id in _protocolProperties.LastUsedDeviceIdentifiers)
            {
                items.Add(new MultiDeviceNetworkListView.MultiDeviceListViewItem(
                    id.CommandId.ToString(),
                    new string[]
                    {
                        id.Alias,
                        id.CommandId.ToString(),
                        id.ResponseId.ToString()
                    },
                    id
                ));
            }

            _listView.AddItems(items);
            _listView.SetSelectedItems<XcpProtocolProperties.DeviceIdentifier>(
                _protocolProperties.LastConnectedDeviceIdentifiers);
        }

        /// <summary>
        /// Validates the TestBox input (validation includes the correct input format check 
        /// and support extended identifiers) and provides the ErrorProvider with the error 
        /// description.
        /// </summary>
        /// <param name="textBox">The TextBox instance to validate.</param>
        /// <returns>True if the TextBox input has been validated successfully, 
        /// false otherwise.</returns>
        private bool ValidateId(TextBox textBox)
        {
            // Has a side effect: on failure, GetCanId sets the error icon and selects the box's
            // text.
            return (GetCanId(textBox) != null);
        }

        /// <summary>
        /// Parses the TextBox textbox input and generates the CanIdentifier class instance.
        /// </summary>
        /// <param name="textBox">The TextBox instance to parse.</param>
        /// <returns>The CanIdentifier class instance that identifies the specified TextBox,
        /// or null in the case wrong TextBox input.</returns>
        private CanIdentifier GetCanId(TextBox textBox)
        {
            try
            {
                // Reads the text as bare hex with no 0x prefix, e.g. "7FF" gives 2047. Empty text,
                // non-hex characters or values above FFFFFFFF throw and are handled by the catch.
                UInt32 val = UInt32.Parse(textBox.Text,
                    NumberStyles.AllowHexSpecifier, CultureInfo.CurrentCulture);

                // Any exception on this line, including one from the CanIdentifier constructor or
                // a text box missing from the mapping, also ends in the catch.
                return new CanIdentifier(_idTxtExtendedChkBxMapping[textBox].Checked, val);
            }
            catch
            {
                NotifyInvalidInput(textBox, string.Empty,
                    "Value out of range or not in the correct format.");
                return null;
            }
        }

        private void NotifyInvalidInput(TextBox textBox, String propertyName, String message)
        {
            // Shows the message beside the box and selects all its text, so the next keystroke
            // replaces it.
            _errorProvider.SetError(textBox, message);
            textBox.SelectAll();
        }

        private void ClearErrorProvider()
        {
            // Clears both boxes at once, so an error left on the other box also disappears after
            // any edit.
            _errorProvider.SetError(_commandIdTextBox, String.Empty);
            _errorProvider.SetError(_responseIdTextBox, String.Empty);
        }

        private void XcpProtocolPanel_Load(object sender, EventArgs e)
        {
            // When the stored properties are not valid, focus moves to the first check box and any
            // error icons stay in place.
            if (!_protocolProperties.AreValid)
            {
                _extendedCommandIdChkBox.Focus();
                return;
            }

            ClearErrorProvider();
        }

        private void SlaveIdTextBox_Validating(object sender, CancelEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (tb == null)
            {
                return;
            }

            // An empty box passes, so the user can leave it; Add still stays disabled in the
            // Validated handler.
            if (string.IsNullOrEmpty(tb.Text))
            {
                return;
            }

            // Cancelling keeps focus in the box until its text parses.
            e.Cancel = !ValidateId(tb);
        }

        private void SlaveIdTextBox_Validated(object sender, EventArgs e)
        {
            ClearErrorProvider();
            _addButton.Enabled = (!string.IsNullOrEmpty(_commandIdTextBox.Text)) &&
                (!string.IsNullOrEmpty(_responseIdTextBox.Text));
        }

        private void SlaveIdTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            TextBox txtBox = sender as TextBox;
            if (txtBox == null)
            {
                return;
            }

            // Ctrl shortcuts such as paste bypass the filter; pasted text is still checked by
            // TextChanged and Validating.
            if ((Control.ModifierKeys & Keys.Control) != 0)
            {
                return;
            }

            // Escape reverts the last edit; the check below also rejects the Escape character, so
            // Handled stays true.
            if (e.KeyChar == (char)ConsoleKey.Escape)
            {
                e.Handled = true;
                txtBox.Undo();
            }

            // Builds the text as it would look once the key replaces the selection, e.g. "7F" with
            // the caret at the end plus '1' gives "7F1".
            string textHypo = txtBox.Text;
            textHypo = textHypo.Remove(txtBox.SelectionStart, txtBox.SelectionLength);
            textHypo = textHypo.Insert(txtBox.SelectionStart, e.KeyChar.ToString());

            // Extended IDs allow 1 to 8 hex digits and standard IDs 1 to 3; in standard mode "7FF"
            // is accepted but a fourth digit is refused. Backspace always passes even though its
            // inserted character fails the pattern.
            if (_idTxtExtendedChkBxMapping[txtBox].Checked)
            {
                if (!Regex.IsMatch(textHypo, "^[0-9a-fA-F]{1,8}$",
                    RegexOptions.IgnoreCase) && (e.KeyChar != (char)ConsoleKey.Backspace))
                {
                    e.Handled = true;
                    return;
                }
            }
            else
            {
                if (!Regex.IsMatch(textHypo, "^[0-9a-fA-F]{1,3}$", RegexOptions.IgnoreCase) &&
                    (e.KeyChar != (char)ConsoleKey.Backspace))
                {
                    e.Handled = true;
                    return;
                }
            }
        }

        private void SlaveIdTextBox_TextChanged(object sender, EventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (tb == null)
            {
                return;
            }

            ClearErrorProvider();

            // Add is enabled only when both boxes have text and the edited box parses. Because &&
            // stops early, an empty box means ValidateId is not called and no error icon is shown.
            _addButton.Enabled = !string.IsNullOrEmpty(_commandIdTextBox.Text) &&
                !string.IsNullOrEmpty(_responseIdTextBox.Text) && ValidateId(tb);
        }

        private void ExtendedIDChkBox_CheckedChanged(object sender, EventArgs e)
        {
            // Toggling Extended does not re-check existing text; that happens on the next edit or
            // validation.
            ClearErrorProvider();
        }

        private void _addButton_Click(object sender, EventArgs e)
        {
            // Both boxes are parsed again so the Extended flags in effect at click time apply; if
            // either fails, its box is marked and nothing is added.
            CanIdentifier commandId = GetCanId(_commandIdTextBox);
            CanIdentifier responseId = GetCanId(_responseIdTextBox);

            if (null == commandId || null == responseId)
            {
                return;
            }

            List<XcpProtocolProperties.DeviceIdentifier> devices =
                new List<XcpProtocolProperties.DeviceIdentifier>(_protocolProperties.LastUsedDeviceIdentifiers);

            List<XcpProtocolProperties.DeviceIdentifier> connectedDevices =
                new List<XcpProtocolProperties.DeviceIdentifier>(_protocolProperties.LastConnectedDeviceIdentifiers);

            // Duplicates are found by command ID value alone, so a different response ID or
            // Extended flag does not make an entry new.
            foreach (XcpProtocolProperties.DeviceIdentifier id in _protocolProperties.LastUsedDeviceIdentifiers)
            {
                if (id.CommandId.Value == commandId.Value)
                {
                    MessageBox.Show(this, "Device identifier is already in the list.",
                        Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return;
                }
            }

            // The alias starts as the command ID text. The new device goes to the front of the
            // used list and is marked connected.
            XcpProtocolProperties.DeviceIdentifier newDev = new XcpProtocolProperties.DeviceIdentifier(commandId, responseId, commandId.ToString());
            devices.Insert(0, newDev);
            connectedDevices.Add(newDev);
            _protocolProperties.LastUsedDeviceIdentifiers = devices.ToArray();
            _protocolProperties.LastConnectedDeviceIdentifiers = connectedDevices.ToArray();

            UpdateListView();

            // Clearing the text raises TextChanged, which disables Add as well; the explicit
            // assignment below sets the same state directly.
            _commandIdTextBox.Text = string.Empty;
            _responseIdTextBox.Text = string.Empty;
            _addButton.Enabled = false;
        }

        private void _listView_PropertyChanged()
        {
            if (PropertyChanged != null)
                PropertyChanged();
        }

        private void _listView_DeviceSelectionChanged()
        {
            // Devices are matched by comparing CommandId.ToString() with the column text, which
            // UpdateListView built from that same ToString.
            StringCollection ids = new StringCollection();
            foreach (string[] item in _listView.GetSelectedItems())
            {
                ids.Add(item[1]);
            }

            List<XcpProtocolProperties.DeviceIdentifier> connDevices = new List<XcpProtocolProperties.DeviceIdentifier>();
            foreach (XcpProtocolProperties.DeviceIdentifier id in _protocolProperties.LastUsedDeviceIdentifiers)
            {
                if (ids.Contains(id.CommandId.ToString()))
                {
                    connDevices.Add(id);
                }
            }

            // The connected list follows the order of the used list, not the order of selection.
            _protocolProperties.LastConnectedDeviceIdentifiers = connDevices.ToArray();

            if (DeviceSelectionChanged != null)
            {
                DeviceSelectionChanged(ids);
            }
        }

        private void _listView_ItemDeleted(int[] items)
        {
            List<XcpProtocolProperties.DeviceIdentifier> devices =
                new List<XcpProtocolProperties.DeviceIdentifier>(_protocolProperties.LastUsedDeviceIdentifiers);

            List<XcpProtocolProperties.DeviceIdentifier> lastConn =
                new List<XcpProtocolProperties.DeviceIdentifier>(_protocolProperties.LastConnectedDeviceIdentifiers);

            // Row indices refer to LastUsedDeviceIdentifiers. Walking backwards keeps earlier
            // indices valid during RemoveAt; e.g. deleting {1, 3} from five entries removes index
            // 3 first and then index 1.
            for (int i = _protocolProperties.LastUsedDeviceIdentifiers.Length - 1; i > -1; i--)
            {
                if (Array.Exists<int>(items, delegate(int index)
                {
                    return (i == index);
                }))
                {
                    XcpProtocolProperties.DeviceIdentifier id = devices[i];
                    devices.RemoveAt(i);
                    // Removes the first matching entry in the connected list, found by equality.
                    lastConn.Remove(id);
                }
            }

            _protocolProperties.LastUsedDeviceIdentifiers = devices.ToArray();
            _protocolProperties.LastConnectedDeviceIdentifiers = lastConn.ToArray();
        }

        private void _listView_ItemRenamed(int itemIndex, string newName)
        {
            List<XcpProtocolProperties.DeviceIdentifier> devices =
                new List<XcpProtocolProperties.DeviceIdentifier>(_protocolProperties.LastUsedDeviceIdentifiers);

            List<XcpProtocolProperties.DeviceIdentifier> lastConn =
                new List<XcpProtocolProperties.DeviceIdentifier>(_protocolProperties.LastConnectedDeviceIdentifiers);

            // itemIndex is a row index into LastUsedDeviceIdentifiers. The renamed identifier is
            // put back at the same index, so the list order is kept.
            XcpProtocolProperties.DeviceIdentifier id = devices[itemIndex];
            id.Alias = newName;
            devices.RemoveAt(itemIndex);
            if (lastConn.Remove(id))
            {
                lastConn.Add(id);
            }

            devices.Insert(itemIndex, id);

            _protocolProperties.LastUsedDeviceIdentifiers = devices.ToArray();

        }

        #endregion

    }
}
