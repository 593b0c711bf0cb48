using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// A row showing an identifier and the text value of a string parameter; unless read-only, Enter
    /// writes the edited text to the device.
    /// </summary>
    public class StringRow : UserControl, IParameterDocumentUser, IParameterDocumentUserRegistryUser, IDeviceAssociate
    {
        private readonly Label _identifierLabel = new Label();
        private readonly TextBox _valueTextBox = new TextBox();
        private ToolParameterName _toolParameterName = new ToolParameterName(null, ParameterName.NullParameterName);
        private LocalizedString _identifier = new LocalizedString(String.Empty);
        private bool _updateContinuously;
        private bool _readOnly;
        private IBasicParameter _parameter;

        public event EventHandler IdentifierChanged;
        public event EventHandler ParameterNameChanged;
        public event EventHandler DeviceNameChanged;
        public event EventHandler UpdateContinuouslyChanged;
        public event EventHandler ReadOnlyChanged;

        public StringRow()
        {
            SuspendLayout();
            _identifierLabel.Dock = DockStyle.Left;
            _identifierLabel.Width = 120;
            _identifierLabel.TextAlign = ContentAlignment.MiddleLeft;
            _valueTextBox.Dock = DockStyle.Fill;
            _valueTextBox.ReadOnly = true;
            _valueTextBox.KeyDown += ValueTextBox_KeyDown;
            Controls.Add(_valueTextBox);
            Controls.Add(_identifierLabel);
            Size = new Size(280, 21);
            ResumeLayout(false);
        }

        public LocalizedString Identifier
        {
            get { return _identifier; }
            set
            {
                _identifier = value;
                _identifierLabel.Text = value != null ? value.ToString() : String.Empty;
                IdentifierChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public ParameterName ParameterName
        {
            get { return _toolParameterName.ParameterName; }
            set
            {
                _toolParameterName.ParameterName = value;
                ParameterNameChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public DeviceName DeviceName
        {
            get { return _toolParameterName.DeviceName; }
            set
            {
                _toolParameterName.DeviceName = value;
                DeviceNameChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool UpdateContinuously
        {
            get { return _updateContinuously; }
            set
            {
                _updateContinuously = value;
                UpdateContinuouslyChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool ReadOnly
        {
            get { return _readOnly; }
            set
            {
                _readOnly = value;
                _valueTextBox.ReadOnly = value || _parameter == null || _parameter.IsWriteRestricted;
                ReadOnlyChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public void ParametersAvailable(IParameterDocument paramDocument, IParameterPollingGroup pollingGroup)
        {
            _parameter = paramDocument.Parameter(_toolParameterName.ParameterName);
            if (_parameter == null || _parameter.IsHidden)
            {
                _parameter = null;
                _valueTextBox.Text = "Not Available";
                return;
            }
            SecurityLevelChanged(pollingGroup);
        }

        public void ParametersUnavailable(IParameterPollingGroup pollingGroup)
        {
            if (_parameter != null)
            {
                _parameter.ValueUpdated -= ValueUpdated;
                _parameter.RemoveFromPollingGroup(pollingGroup, this);
                _parameter = null;
            }
            _valueTextBox.Text = String.Empty;
            _valueTextBox.ReadOnly = true;
        }

        public void SecurityLevelChanged(IParameterPollingGroup pollingGroup)
        {
            if (_parameter == null)
                return;
            _parameter.ValueUpdated -= ValueUpdated;
            if (_parameter.IsReadRestricted)
            {
                _parameter.RemoveFromPollingGroup(pollingGroup, this);
                _valueTextBox.Text = "Not Authorized";
                _valueTextBox.ReadOnly = true;
                return;
            }
            _valueTextBox.ReadOnly = _readOnly || _parameter.IsWriteRestricted;
            _parameter.ValueUpdated += ValueUpdated;
            if (_updateContinuously)
                _parameter.AddToPollingGroup(pollingGroup, this);
            else
                _parameter.UpdateValue();
        }

        public void Register(ParameterDocumentUserRegistry registrationService, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider)
        {
            registrationService.RegisterParameterDocumentUser(this, pollingGroupProvider);
        }

        public void Unregister(ParameterDocumentUserRegistry registrationService)
        {
            registrationService.UnregisterParameterDocumentUser(this);
        }

        private void ValueUpdated(IUpdateValue value)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action<IUpdateValue>(ValueUpdated), value);
                return;
            }
            IBasicParameter parameter = _parameter;
            if (parameter != null && !_valueTextBox.Focused)
                _valueTextBox.Text = parameter.ValueAsString();
        }

        private void ValueTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Enter || _valueTextBox.ReadOnly || _parameter == null)
                return;
            e.SuppressKeyPress = true;
            TextValue value = new TextValue(_valueTextBox.Text);
            if (!_parameter.IsValidValue(value))
            {
                _valueTextBox.Text = _parameter.ValueAsString();
                return;
            }
            IBasicParameter parameter = _parameter;
            parameter.WriteValue(value, succeeded => parameter.UpdateValue());
        }
    }
}
