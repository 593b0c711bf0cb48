/*
 * Hosts the controls for editing a list of network devices, each a host and port, for the selected
 * TCP protocol, and keeps the shared NetworkProperties object in step with them.
 * SetNetworkProperties must be called first: it fills the protocol box, stores the properties
 * object and loads its last-used devices into the list view, with the last-connected ones
 * selected. Adding, deleting, renaming and selecting in the list each copy the relevant device
 * arrays, change the copies and assign new arrays back to the properties object. Host and port
 * input are checked as they are typed and validated, and the Add button is enabled only while both
 * parse. Selection changes and property edits are passed on through the DeviceSelectionChanged and
 * NetworkPropertyChanged events.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.Tcp;
using Obtanix.ToolKit.Tool;
using Application = System.Windows.Forms.Application;

namespace Obtanix.ToolKit.Communications
{
    public partial class MultiDeviceNetworkPanel : UserControl, INetworkPropertiesPanel
    {
        #region fields

        private const int MaxLastUsedCount = 10;
        /// <summary>
        /// Set only by SetNetworkProperties; every handler below reads or writes its device arrays,
        /// so it must be assigned before any user input reaches them.
        /// </summary>
        private NetworkProperties _networkProperties;
        /// <summary>
        /// Not read here except to be passed back unchanged by UpdateNetworkProperties.
        /// </summary>
        private bool _loadingApplication;

        /// <summary>
        /// Carries the host names of the devices now selected in the list.
        /// </summary>
        public event Action<StringCollection> DeviceSelectionChanged;
        public event Action NetworkPropertyChanged;
        #endregion

        #region constructors

        public MultiDeviceNetworkPanel()
        {
            InitializeComponent();
        }

        #endregion

        #region public properties

        /// <summary>
        /// The combo box holds only protocol factories added by PopulateProtocols, so the cast
        /// holds; null means no item is selected.
        /// </summary>
        private ITcpApplicationProtocolFactory SelectedProtocol
        {
            get
            {
                if (_protocolComboBox.SelectedItem == null)
                {
                    return null;
                }

                return (ITcpApplicationProtocolFactory)_protocolComboBox.SelectedItem;
            }
        }

        private bool IsValidInput
        {
            // Short-circuit order matters: the port is parsed only when both boxes have text, so
            // an empty box never puts an error mark on the port box.
            [ExcludeFromCodeCoverage]
            get { return !string.IsNullOrEmpty(_newDeviceTextBox.Text) && !string.IsNullOrEmpty(_portTextBox.Text) && ValidatePort(); }
        }

        #endregion

        #region public methods

        /// <summary>
        /// Protocols are filled from the argument before the field is stored, and the change
        /// handler is detached meanwhile, so selecting an item here does not write back into a
        /// previous or null properties object.
        /// </summary>
        public void SetNetworkProperties(INetworkProperties networkProperties, bool loadingApplication)
        {
            PopulateProtocols((NetworkProperties) networkProperties);
            _networkProperties = (NetworkProperties)networkProperties;
            _loadingApplication = loadingApplication;
            UpdateListView();
        }

        /// <summary>
        /// Rebuilds the protocol list and device list from the properties object already held.
        /// </summary>
        public void UpdateNetworkProperties()
        {
            SetNetworkProperties(_networkProperties, _loadingApplication);
        }

        private void PopulateProtocols(NetworkProperties properties)
        {
            // Detached so that setting SelectedIndex below does not run the user-change handler,
            // which would write the protocol back and raise NetworkPropertyChanged.
            _protocolComboBox.SelectedIndexChanged -= _protocolComboBox_SelectedIndexChanged;
            _protocolComboBox.Items.Clear();
            foreach (var protocol in properties.Protocols)
            {
                var index = _protocolComboBox.Items.Add(protocol);
                if (protocol.Equals(properties.SelectedProtocol))
                {
                    _protocolComboBox.SelectedIndex = index;
                }
            }

            // When no protocol equals the stored selection, the first one is selected; for
            // example, with protocols A and B and a stored protocol C, A is selected.
            if (_protocolComboBox.SelectedIndex == -1 && _protocolComboBox.Items.Count > 0)
            {
                _protocolComboBox.SelectedIndex = 0;
            }

            // The port box is reset to the protocol's default port, or left empty when it has
            // none, and can be edited only for protocols that allow it.
            _portTextBox.Text = SelectedProtocol.DefaultPort?.ToString(CultureInfo.CurrentCulture);
            _portTextBox.Enabled = SelectedProtocol.IsPortConfigurable;
            _protocolComboBox.SelectedIndexChanged += _protocolComboBox_SelectedIndexChanged;
        }

        #endregion

        #region private methods

        /// <summary>
        /// Matches on the second column (the host) only and returns the zero-based position, or -1
        /// when no row has that host.
        /// </summary>
        private int FindItemIndex(List<string[]> data, string[] itemToMatch)
        {
            int i = 0;
            foreach (string[] stringList in data)
            {
                if (stringList[1].Equals(itemToMatch[1]))
                {
                    return i;
                }

                i++;
            }

            return -1;
        }

        private void NotifyInvalidInput(string propertyName, string message)
        {
            MessageBox.Show(propertyName + " " + message, "Invalid Value", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        private void SignalPropertyChanged()
        {
            if (NetworkPropertyChanged != null)
            {
                NetworkPropertyChanged();
            }
        }

        private bool ValidatePort()
        {
            return GetPortNumber() != null;
        }

        /// <summary>
        /// ushort.Parse limits the port to 0 through 65535 and allows spaces around the number; "
        /// 8080 " gives 8080, while "70000" or "abc" throws and yields null, with an error mark set
        /// on the port box.
        /// </summary>
        private int? GetPortNumber()
        {
            try
            {
                return (int) ushort.Parse(_portTextBox.Text, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite, CultureInfo.CurrentCulture);
            }
            catch
            {
                NotifyInvalidInput(_portTextBox, String.Empty, "Value out of range or not in the correct format.");
                return null;
            }
        }

        /// <summary>
        /// Shows the message through the error provider next to the box and selects its text so the
        /// next keystroke replaces it; the property name is not shown.
        /// </summary>
        private void NotifyInvalidInput(TextBox textBox, string propertyName, string message)
        {
            _errorProvider.SetError(textBox, message);
            textBox.SelectAll();
        }

        private void ClearErrorProvider()
        {
            _errorProvider.SetError(_newDeviceTextBox, String.Empty);
            _errorProvider.SetError(_portTextBox, String.Empty);
        }

        /// <summary>
        /// Each row is keyed by the device's string form and shows alias, host and port, the port
        /// written in invariant culture. The selection is then set from the last-connected devices.
        /// </summary>
        private void UpdateListView()
        {
            var listViewItems = _networkProperties.LastUsedDeviceIdsForSelectedProtocol.Select(
                deviceId => new MultiDeviceNetworkListView.MultiDeviceListViewItem(deviceId.ToString(), new[] { deviceId.Alias, deviceId.Host, deviceId.Port.ToString(CultureInfo.InvariantCulture) }, deviceId));
            _listView.AddItems(listViewItems.ToList());

            _listView.SetSelectedItems(_networkProperties.LastConnectedDeviceIdsForSelectedProtocol);
        }

        /// <summary>
        /// Removes any error marks left over from earlier validation when the panel first loads.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            ClearErrorProvider();
        }

        #endregion

        #region event handlers

        /// <summary>
        /// The port is parsed first, so a bad port stops here with its error mark shown.
        /// </summary>
        private void _addButton_Click(object sender, EventArgs e)
        {
            var portNumber = GetPortNumber();
            if (portNumber == null)
            {
                return;
            }

            var usedItems = new List<NetworkProperties.DeviceIdentifier>(_networkProperties.LastUsedDeviceIdsForSelectedProtocol);
            var connectedItems = new List<NetworkProperties.DeviceIdentifier>(_networkProperties.LastConnectedDeviceIdsForSelectedProtocol);

            // A duplicate is a device with the same host text and port; the alias is not compared.
            if (IsDeviceIdentifierInList())
            {
                MessageBox.Show(this, "Device identifier is already in the list.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            //insert and add
            NetworkProperties.DeviceIdentifier deviceId = SelectedProtocol.CreateDeviceIdentifier(_newDeviceTextBox.Text, portNumber.Value);
            // A new device goes to the front of the used list and to the end of the connected
            // list, so it appears first and already selected after the refresh.
            usedItems.Insert(0, deviceId);
            connectedItems.Add(deviceId);
            _networkProperties.LastUsedDeviceIdsForSelectedProtocol = usedItems.ToArray();
            _networkProperties.LastConnectedDeviceIdsForSelectedProtocol = connectedItems.ToArray();
            UpdateListView();

            // The inputs are reset for the next entry; the port returns to the protocol default
            // and Add stays disabled until valid input is typed again.
            _newDeviceTextBox.Text = string.Empty;
            _portTextBox.Text = SelectedProtocol.DefaultPort?.ToString(CultureInfo.CurrentCulture);
            _addButton.Enabled = false;
        }

        /// <summary>
        /// Parses the port a second time and compares it with each stored port; a null port matches
        /// no device.
        /// </summary>
        private bool IsDeviceIdentifierInList()
        {
            var portNumber = GetPortNumber();
            return _networkProperties.LastUsedDeviceIdsForSelectedProtocol.Any(deviceId => deviceId.Host == _newDeviceTextBox.Text && deviceId.Port == portNumber);
        }

        private void _listView_PropertyChanged()
        {
            if (NetworkPropertyChanged != null)
            {
                NetworkPropertyChanged();
            }
        }

        private void _listView_DeviceSelectionChanged()
        {
            var selectedDevices = _listView.GetSelectedItems();
            // Rows are mapped back to devices by host (column 1) and port text (column 2), the
            // port written in the current culture for the comparison.
            var selectedDeviceIds = _networkProperties.LastUsedDeviceIdsForSelectedProtocol.Where(deviceId => selectedDevices.Any(device=> device[1].Equals(deviceId.Host) && device[2].Equals(deviceId.Port.ToString(CultureInfo.CurrentCulture))));
            _networkProperties.LastConnectedDeviceIdsForSelectedProtocol = selectedDeviceIds.ToArray();
            if (DeviceSelectionChanged != null)
            {
                var stringCollection = new StringCollection();
                stringCollection.AddRange(selectedDeviceIds.Select(device => device.Host).ToArray());
                DeviceSelectionChanged(stringCollection);
            }
        }

        /// <summary>
        /// Receives the list positions of the removed rows; these are taken to be positions in the
        /// last-used array.
        /// </summary>
        private void _listView_ItemDeleted(int[] items)
        {
            var usedItems = new List<NetworkProperties.DeviceIdentifier>(_networkProperties.LastUsedDeviceIdsForSelectedProtocol);
            var connectedItems = new List<NetworkProperties.DeviceIdentifier>(_networkProperties.LastConnectedDeviceIdsForSelectedProtocol);

            // Walks from the end so RemoveAt does not shift positions still to be checked; for
            // indices {0, 2} in three items, item 2 is removed first, then item 0.
            for (var i = _networkProperties.LastUsedDeviceIdsForSelectedProtocol.Length - 1; i > -1; i--)
            {
                if (Array.Exists(items, index => i == index))
                {
                    var deviceToDelete = usedItems[i];
                    usedItems.RemoveAt(i);
                    connectedItems.Remove(deviceToDelete);
                }
            }

            _networkProperties.LastUsedDeviceIdsForSelectedProtocol = usedItems.ToArray();
            _networkProperties.LastConnectedDeviceIdsForSelectedProtocol = connectedItems.ToArray();
        }

        /// <summary>
        /// The device at the given position gets the new alias and is put back at the same
        /// position, and the last-used array is then replaced.
        /// </summary>
        private void _listView_ItemRenamed(int itemIndex, string newName)
        {
            var usedItems = new List<NetworkProperties.DeviceIdentifier>(_networkProperties.LastUsedDeviceIdsForSelectedProtocol);
            var connectedItems = new List<NetworkProperties.DeviceIdentifier>(_networkProperties.LastConnectedDeviceIdsForSelectedProtocol);

            var itemToReplace = usedItems[itemIndex];
            itemToReplace.Alias = newName;
            usedItems.RemoveAt(itemIndex);
            if (connectedItems.Remove(itemToReplace))
            {
                connectedItems.Add(itemToReplace);
            }

            usedItems.Insert(itemIndex, itemToReplace);
            _networkProperties.LastUsedDeviceIdsForSelectedProtocol = usedItems.ToArray();
        }

        /// <summary>
        /// Fires only for user changes, since PopulateProtocols detaches it; it stores the new
        /// protocol, resets the port box and reloads the list with that protocol's devices.
        /// </summary>
        private void _protocolComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_protocolComboBox.SelectedItem == null)
            {
                NotifyInvalidInput(_protocolLabel.Text, "Invalid protocol selection.");
                _protocolComboBox.Focus();
                return;
            }

            _networkProperties.SelectedProtocol = SelectedProtocol;
            _portTextBox.Text = SelectedProtocol.DefaultPort?.ToString(CultureInfo.CurrentCulture);
            _portTextBox.Enabled = SelectedProtocol.IsPortConfigurable;

            UpdateListView();

            SignalPropertyChanged();
        }

        /// <summary>
        /// Shared by both text boxes: Escape undoes the last edit and Return clicks Add, which
        /// itself stops when the port does not parse; keys typed with Ctrl held pass through
        /// untouched.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private void TextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox == null)
            {
                return;
            }

            if ((Control.ModifierKeys & Keys.Control) != 0)
            {
                return;              // <Ctrl> key is down
            }

            if (e.KeyChar == (char)27)                 // Escape
            {
                e.Handled = true;
                textBox.Undo();
            }

            if (e.KeyChar == '\r')                     // Return
            {
                e.Handled = true;
                _addButton.PerformClick();
            }
        }

        /// <summary>
        /// Runs the shared Escape and Return handling first, then rejects the key unless the text
        /// it would produce starts with a digit. Backspace (8) is always allowed. Only the first
        /// character is checked, so later non-digits are caught by the port parse.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private void _portTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox == null)
            {
                return;
            }

            TextBox_KeyPress(sender, e);

            if (!Regex.IsMatch(textBox.Text.Remove(textBox.SelectionStart, textBox.SelectionLength).
                                       Insert(textBox.SelectionStart, e.KeyChar.ToString()), @"^[0-9]", RegexOptions.IgnoreCase) && (e.KeyChar != 8))
            {
                e.Handled = true;
                return;
            }
        }

        private void TextBox_TextChanged(object sender, EventArgs e)
        {
            if (!(sender is TextBox))
            {
                return;
            }

            // Marks are cleared first, and IsValidInput may then set the port mark again, so the
            // mark reflects only the current text.
            ClearErrorProvider();
            _addButton.Enabled = IsValidInput;
        }

        private void TextBox_Validated(object sender, EventArgs e)
        {
            ClearErrorProvider();
            _addButton.Enabled = IsValidInput;
        }

        /// <summary>
        /// An empty port box passes, since IsValidInput already keeps Add disabled then; a port
        /// that does not parse cancels validation and keeps focus in the box.
        /// </summary>
        private void _portTextBox_Validating(object sender, CancelEventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox == null)
            {
                return;
            }

            if (String.IsNullOrEmpty(textBox.Text))
            {
                return;
            }

            e.Cancel = !ValidatePort();
        }

        #endregion
    }
}
