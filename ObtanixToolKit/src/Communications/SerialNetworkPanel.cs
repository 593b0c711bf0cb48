/*
 * A WinForms panel that edits the baud rate of a serial network's properties object in place.
 * SetNetworkProperties casts the given properties and refills the combo box from every
 * BaudRateMode value. The change handler is detached during the refill, so the refill writes
 * nothing back and raises no event. A later user choice writes the chosen mode into the properties
 * object and then raises NetworkPropertyChanged.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using Obtanix.Servlink.Serial;
using Obtanix.ToolKit.Tool;
using Obtanix.DataAccess;

namespace Obtanix.ToolKit.Communications
{
/// <summary>
/// Control for setting up a serial network
/// </summary>
[SuppressMessage("Microsoft.Maintainability", "CA1501:AvoidExcessiveInheritance", Justification="Inheritance follows model-view-controller and model-view-viewmodel design patterns.")]
public partial class SerialNetworkPanel : UserControl, INetworkPropertiesPanel
{
    #region Public:
    public SerialNetworkPanel()
    {
        InitializeComponent();
    }

    public event Action NetworkPropertyChanged;

    /// <summary>
    /// Sets the control to show the parameters of the specified network.
    /// </summary>
    /// <param name="networkProperties"></param>
    /// <param name="loadingApplication"></param>
    public void SetNetworkProperties(INetworkProperties networkProperties, bool loadingApplication)
    {
        // Any other properties type makes this cast throw InvalidCastException; the object is kept
        // and changed in place.
        _networkProperties = (Servlink.Serial.ServlinkSerialNetwork.NetworkProperties)networkProperties;
        _loadingApplication = loadingApplication;

        // Detached so that the Clear and the SelectedIndex changes below do not run the handler.
        _baudRateComboBox.SelectedIndexChanged -= _baudRateComboBox_SelectedIndexChanged;

        Array baudRateModes = Enum.GetValues(typeof(BaudRateMode));
        _baudRateComboBox.Items.Clear();

        foreach (BaudRateMode mode in baudRateModes)
        {
            int indexNewItem = _baudRateComboBox.Items.Add(mode);
            if (mode == _networkProperties.BaudRateMode)
            {
                _baudRateComboBox.SelectedIndex = indexNewItem;
            }
        }

        // If the stored mode matches no entry, the first one is shown, but the properties object
        // keeps its old mode until the user picks one.
        if (_baudRateComboBox.SelectedIndex == -1 && _baudRateComboBox.Items.Count > 0)
        {
            _baudRateComboBox.SelectedIndex = 0;
        }

        // Attached only once each time, because it was removed at the start of this method.
        _baudRateComboBox.SelectedIndexChanged += _baudRateComboBox_SelectedIndexChanged;
    }

    /// <summary>
    /// Update the panel.
    /// </summary>
    public void UpdateNetworkProperties()
    {
        // Requires an earlier SetNetworkProperties call; rebuilds the list from the stored
        // properties object.
        SetNetworkProperties(this._networkProperties, this._loadingApplication);
    }

    #endregion

    #region Private:

    private void _baudRateComboBox_SelectedIndexChanged(object sender, EventArgs e)
    {
        // A null selection writes nothing back: a warning appears and focus returns to the combo
        // box.
        if (_baudRateComboBox.SelectedItem == null)
        {
            MessageBox.Show("Invalid baud rate selection.",
                _baudRateLabel.Text,
                MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            _baudRateComboBox.Focus();
            return;
        }
        SignalNetworkPropertyChanged();
    }

    private void SignalNetworkPropertyChanged()
    {
        // The value is written before the event, so listeners read the new mode.
        _networkProperties.BaudRateMode = (BaudRateMode)this._baudRateComboBox.SelectedItem;

        if(NetworkPropertyChanged != null)
        {
            NetworkPropertyChanged();
        }
    }

    #region Fields:
    private ServlinkSerialNetwork.NetworkProperties _networkProperties;
    private bool _loadingApplication;



    #endregion
    #endregion

    #region Designer-generated code:
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }
    #endregion
}
}
