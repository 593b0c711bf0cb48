// The dialog that edits a logic manager value in a LogicManagerConfigPanel.
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.Localize;

namespace Obtanix.ToolKit.Tool.LogicManager
{
    public class LogicManagerForm : Form
    {
        private readonly LogicManagerConfigPanel _configPanel = new LogicManagerConfigPanel();

        public LogicManagerForm(ILogicManagerParameter parameter)
            : this(parameter, null, parameter.Descriptor.Name.DisplayName, parameter.Descriptor.DelayOnText,
                parameter.Descriptor.DelayOffText, parameter.Descriptor.DelayUnits, parameter.Descriptor.DelayUnits)
        {
        }

        public LogicManagerForm(ILogicManagerParameter parameter, LocalizedEnumeration[] inputEnumerations, string title,
            string delayOnText, string delayOffText, string delayOnUnits, string delayOffUnits)
        {
            Text = title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;

            _configPanel.Location = new Point(0, 0);
            _configPanel.ConfigureValueDisplay(parameter, inputEnumerations);
            _configPanel.ConfigureDelayOnOffText(delayOnText, delayOffText, delayOnUnits, delayOffUnits);

            var okButton = new Button { Text = "OK", Location = new Point(_configPanel.Width - 170, _configPanel.Height + 8) };
            var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(_configPanel.Width - 88, _configPanel.Height + 8) };
            okButton.Click += (sender, e) => Accept();

            Controls.AddRange(new Control[] { _configPanel, okButton, cancelButton });
            AcceptButton = okButton;
            CancelButton = cancelButton;
            ClientSize = new Size(_configPanel.Width, _configPanel.Height + 40);
        }

        public LogicManagerValue Value
        {
            get { return _configPanel.Value; }
        }

        /// <summary>
        /// Delays are written as 16-bit unsigned numbers, so other text keeps the dialog open.
        /// </summary>
        private void Accept()
        {
            ushort delay;
            var text = Value.TextValue;
            if (!ushort.TryParse(text[0].AsString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out delay) ||
                !ushort.TryParse(text[1].AsString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out delay))
            {
                MessageBox.Show(this, "The delays must be whole numbers from 0 to 65535.", Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            DialogResult = DialogResult.OK;
        }
    }
}
