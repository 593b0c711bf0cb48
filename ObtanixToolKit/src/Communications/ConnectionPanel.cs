// The Windows Forms panel hosted by ConnectionPanelAdapter: network selection and a Connect button.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Obtanix.ToolKit.Communications
{
    internal class ConnectionPanel : UserControl
    {
        private readonly NetworkSelectionPanel _networkSelectionPanel = new NetworkSelectionPanel();
        private readonly Button _connectButton = new Button();

        public ConnectionPanel()
        {
            var buttonPanel = new Panel { Dock = DockStyle.Bottom, Height = 36 };
            _connectButton.Text = "&Connect";
            _connectButton.Enabled = false;
            _connectButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            _connectButton.SetBounds(buttonPanel.Width - 83, 6, 75, 23);
            _connectButton.Click += ConnectButtonClick;
            buttonPanel.Controls.Add(_connectButton);

            _networkSelectionPanel.Dock = DockStyle.Fill;
            Controls.Add(_networkSelectionPanel);
            Controls.Add(buttonPanel);
            Size = new Size(1075, 416);
        }

        /// <summary>
        /// Raised when the user presses Connect.
        /// </summary>
        public event Action DeviceConnectionRequested;

        internal NetworkSelectionPanel NetworkSelectionPanel
        {
            get { return _networkSelectionPanel; }
        }

        public bool ConnectButtonEnabled
        {
            get { return _connectButton.Enabled; }
            set { _connectButton.Enabled = value; }
        }

        private void ConnectButtonClick(object sender, EventArgs e)
        {
            if (DeviceConnectionRequested != null)
            {
                DeviceConnectionRequested();
            }
        }
    }
}
