/*
 * A WinForms control that edits a CAN network's baud rate and current protocol, and hosts an
 * editor panel for the chosen protocol. SetNetworkProperties must be called first. It stores the
 * NetworkProperties, fills the baud-rate list, and through PopulateProtocols maps each offered
 * protocol to a panel built by CreateProtocolPanel. SwitchPanel puts the chosen panel in place of
 * the current one, starting from the designer placeholder. Each user change goes through
 * SignalPropertyChanged, which writes the combo selections back into the shared NetworkProperties
 * and then raises NetworkPropertyChanged. UpdateNetworkProperties works the other way: it pulls
 * outside changes into the controls while the change handlers are detached.
 */
using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using System.Linq;

using Obtanix.Can;
using static Obtanix.Can.CanNetwork;
using Obtanix.DataAccess;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.Communications
{
	public class CanNetworkPanel : UserControl, INetworkPropertiesPanel
	{
		#region Fields

		/// <summary>
		/// Shared object edited in place; every method that dereferences it needs
		/// SetNetworkProperties to have run first.
		/// </summary>
		private NetworkProperties _networkProperties;
		/// <summary>
		/// Keyed by the protocol instances shown in the combo box and rebuilt by each
		/// PopulateProtocols call. A protocol type that CreateProtocolPanel does not handle is
		/// mapped to null.
		/// </summary>
		private Dictionary<IProtocolProperties, Control> _protocolPanelMap = new Dictionary<IProtocolProperties, Control>();
		/// <summary>
		/// The panel now in Controls. It starts as the designer placeholder, so the first
		/// SwitchPanel can copy its bounds.
		/// </summary>
		private Control _currentProtocolPanel;

		#endregion

		#region Properties

		/// <summary>
		/// Null when nothing is selected in the protocol combo box.
		/// </summary>
		public IProtocolProperties SelectedProtocol
		{
			get
			{
				if( _protocolComboBox.SelectedItem == null )
				{
					return null;
				}

				return (IProtocolProperties) _protocolComboBox.SelectedItem;
			}
		}

		#endregion

		#region Events

		public event Action NetworkPropertyChanged;
		/// <summary>
		/// Forwards device-selection changes raised by an XCP protocol panel.
		/// </summary>
		public event Action<StringCollection> DeviceSelectionChanged;

		#endregion
		#region Method -- Constructor

		public CanNetworkPanel()
		{
			InitializeComponent();

			_currentProtocolPanel = _placeholderPanel;
		}

		#endregion

		#region Method -- Public

		/// <summary>
		/// The cast requires a NetworkProperties instance. With loadingApplication true, only
		/// protocols that support loading an application are offered.
		/// </summary>
		public void SetNetworkProperties(INetworkProperties networkProperties, bool loadingApplication)
		{
			_networkProperties = (NetworkProperties) networkProperties;

            // Detached while the list is rebuilt, so that setting SelectedIndex does not write a
            // half-built selection back into the properties.
            _baudRateComboBox.SelectedIndexChanged -= _baudRateComboBox_SelectedIndexChanged;

            Array values = Enum.GetValues(typeof(BaudRateMode));
            _baudRateComboBox.Items.Clear();
            foreach (BaudRateMode mode in values)
            {
                int index = _baudRateComboBox.Items.Add(mode);
                if (mode == _networkProperties.BaudRate)
                {
                    _baudRateComboBox.SelectedIndex = index;
                }
            }
            // If the stored baud rate matches no enum value, the first value is shown. The handler
            // is detached, so this alone does not change the properties.
            if (_baudRateComboBox.SelectedIndex == -1 && _baudRateComboBox.Items.Count > 0)
            {
                _baudRateComboBox.SelectedIndex = 0;
            }

            // Runs after the baud list is filled. A protocol default in PopulateProtocols calls
            // SignalPropertyChanged, which unboxes the baud combo's SelectedItem and would fail if
            // that were still null.
            PopulateProtocols(_networkProperties.Protocols, _networkProperties.CurrentProtocol, loadingApplication);

            // The designer code wires no baud handler, so it becomes live only here. On the first
            // call, the removal above has nothing to remove.
            _baudRateComboBox.SelectedIndexChanged += _baudRateComboBox_SelectedIndexChanged;
		}

		/// <summary>
		/// A current protocol that is not in the combo box, for example one filtered out for
		/// application loading, leaves the protocol selection and the panel as they are.
		/// </summary>
		public void UpdateNetworkProperties()
		{
            // Turn off change event handlers to stop infinite loops
            _baudRateComboBox.SelectedIndexChanged -= _baudRateComboBox_SelectedIndexChanged;
            _protocolComboBox.SelectedIndexChanged -= _protocolComboBox_SelectedIndexChanged;

            // IndexOf matches the boxed enum value by Equals; -1 keeps the current selection.
            int networkBaudIndex = _baudRateComboBox.Items.IndexOf(_networkProperties.BaudRate);
            if( networkBaudIndex > -1 )
            {
                _baudRateComboBox.SelectedIndex = networkBaudIndex;
            }

            if( _protocolComboBox.Items.Contains(_networkProperties.CurrentProtocol) )
            {
                int networkProtocolIndex = _protocolComboBox.Items.IndexOf(_networkProperties.CurrentProtocol);
                _protocolComboBox.SelectedIndex = networkProtocolIndex;
                
                // Switch panel if changed
                var newPanel = _protocolPanelMap[_networkProperties.CurrentProtocol];
                (newPanel as IProtocolPanel).RefreshProperties();
                // The target panel was refreshed above even if it is already shown, so only a
                // different panel needs swapping in.
                if( _currentProtocolPanel != newPanel )
                {
                    SwitchPanel( _networkProperties.CurrentProtocol);
                }
            }

            // Restore event handlers
            _protocolComboBox.SelectedIndexChanged += _protocolComboBox_SelectedIndexChanged;
            _baudRateComboBox.SelectedIndexChanged += _baudRateComboBox_SelectedIndexChanged;
		}

		#endregion
		#region Method -- Private

		/// <summary>
		/// Panels for every offered protocol are created up front and kept while hidden. The stored
		/// protocol is selected by Equals. If none matches, the first one is selected and written
		/// back as the current protocol. An empty list selects nothing.
		/// </summary>
		private void PopulateProtocols(IProtocolProperties[] protocols, IProtocolProperties selectedProtocol, bool loadingApplication)
		{
			_protocolComboBox.SelectedIndexChanged -= _protocolComboBox_SelectedIndexChanged;

			_protocolComboBox.Items.Clear();

			// Disposed before the map is cleared, because after Clear the map can no longer reach
			// them.
			DisposePanels();
			_protocolPanelMap.Clear();

			// Example: with three protocols of which one supports loading an application,
			// loadingApplication true lists just that one.
			foreach (var protocol in loadingApplication ? protocols.Where(protocol => protocol.SupportsLoadingApplication).ToArray() : protocols)
			{
				_protocolPanelMap.Add(protocol, CreateProtocolPanel(protocol));
				
				int index = _protocolComboBox.Items.Add(protocol);
				if( protocol.Equals(selectedProtocol) )
				{
					_protocolComboBox.SelectedIndex = index;
					SwitchPanel(selectedProtocol);
				}
			}

			// No selection made, default to first item
			if( _protocolComboBox.SelectedIndex == -1 && _protocolComboBox.Items.Count > 0 )
			{
				_protocolComboBox.SelectedIndex = 0;
				// The first map key is taken as the protocol at index 0, since both were added in
				// the same loop.
				SwitchPanel(_protocolPanelMap.Keys.First());
				// Writes the defaulted protocol, together with the current baud selection, into
				// the properties and notifies listeners, because the stored protocol was not
				// offered.
				SignalPropertyChanged();
			}

			_protocolComboBox.SelectedIndexChanged += _protocolComboBox_SelectedIndexChanged;
		}

		/// <summary>
		/// Picks the editor by the protocol's runtime type and wires its change events to this
		/// control; any other type gets null.
		/// </summary>
		private Control CreateProtocolPanel(IProtocolProperties protocol)
		{
			if( protocol is XcpProtocolProperties)
			{
				var xcpPanel = new XcpProtocolPanel((XcpProtocolProperties) protocol);
				xcpPanel.PropertyChanged += SignalPropertyChanged;
				xcpPanel.DeviceSelectionChanged += XcpProtocolPanel_DeviceSelectionChanged;
				return xcpPanel;
			}
			if (protocol is CanOpenProtocolProperties)
			{
			    var canOpenPanel = new CanOpenProtocolPanel((CanOpenProtocolProperties) protocol);
			    canOpenPanel.PropertyChanged += SignalPropertyChanged;
			    return canOpenPanel;
			}

			return null;
		}

		private void DisposePanels()
		{
			foreach (Control panel in _protocolPanelMap.Values)
			{
				panel.Dispose();
			}
		}

		/// <summary>
		/// Copies both combo selections into the shared properties. The baud SelectedItem is
		/// unboxed, so it must not be null when this runs.
		/// </summary>
		private void ModifyNetworkProperties()
		{
			var protocols = new IProtocolProperties[_protocolComboBox.Items.Count];
			_protocolComboBox.Items.CopyTo(protocols, 0);

			// Modify Network Properties
			_networkProperties.BaudRate = (BaudRateMode) _baudRateComboBox.SelectedItem;

			_networkProperties.CurrentProtocol = SelectedProtocol;
		}

		#endregion
	
		#region Event Handlers

		/// <summary>
		/// A null selection is reported to the user and focused instead of being written back.
		/// </summary>
		private void _baudRateComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			if( _baudRateComboBox.SelectedItem == null )
			{
				NotifyInvalidInput(_baudRateLabel.Text, "Invalid baud rate selection.");
				_baudRateComboBox.Focus();
				return;
			}

			SignalPropertyChanged();
		}

		private void _protocolComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (_protocolComboBox.SelectedItem == null)
			{
				NotifyInvalidInput(_protocolLabel.Text, "Invalid protocol selection.");
				_protocolComboBox.Focus();
				return;
			}

			// The new protocol's panel is shown before the selection is written into the
			// properties.
			SwitchPanel(SelectedProtocol);
			SignalPropertyChanged();
		}

		/// <summary>
		/// Copies the current panel's bounds and anchors the new one on all sides so it resizes
		/// with this control. Layout is suspended so the remove and the add cause a single
		/// relayout. The protocol must be a key in _protocolPanelMap.
		/// </summary>
		private void SwitchPanel(IProtocolProperties properties)
		{
			SuspendLayout();

			Control newPanel = _protocolPanelMap[properties];
			newPanel.Width = _currentProtocolPanel.Width;
			newPanel.Location = _currentProtocolPanel.Location;
			newPanel.Height = _currentProtocolPanel.Height;
			newPanel.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);

			Controls.Remove(_currentProtocolPanel);

			_currentProtocolPanel = newPanel;

			Controls.Add(_currentProtocolPanel);

			ResumeLayout(true);
		}

		/// <summary>
		/// The properties are updated before the event, so NetworkPropertyChanged handlers read the
		/// new values.
		/// </summary>
		private void SignalPropertyChanged()
		{
			ModifyNetworkProperties();

			if( NetworkPropertyChanged != null )
			{
				NetworkPropertyChanged();
			}
		}

		private void XcpProtocolPanel_DeviceSelectionChanged(StringCollection devices)
		{
			if (DeviceSelectionChanged != null)
			{
				DeviceSelectionChanged(devices);
			}
		}

		private void NotifyInvalidInput(string propertyName, string message)
		{
			MessageBox.Show(propertyName + " " + message, "Invalid Value", MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}

		#endregion

		#region Windows Form Designer generated code

		private System.ComponentModel.IContainer components;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// The placeholder panel at (0, 74) fills the area below both combo boxes and sets the
		/// bounds that every protocol panel takes over.
		/// </summary>
		private void InitializeComponent()
		{
		    this._protocolLabel = new Obtanix.ToolKit.Tool.OrientableLabel();
		    this._protocolComboBox = new System.Windows.Forms.ComboBox();
		    this._placeholderPanel = new System.Windows.Forms.Panel();
		    this._baudRateComboBox = new System.Windows.Forms.ComboBox();
		    this._baudRateLabel = new Obtanix.ToolKit.Tool.OrientableLabel();
		    this.SuspendLayout();
		    // 
		    // _protocolLabel
		    // 
		    this._protocolLabel.AutoSize = true;
		    this._protocolLabel.Location = new System.Drawing.Point(0, 16);
		    this._protocolLabel.Name = "_protocolLabel";
		    this._protocolLabel.Size = new System.Drawing.Size(49, 13);
		    this._protocolLabel.TabIndex = 5;
		    this._protocolLabel.Text = "Protocol:";
		    this._protocolLabel.UseMnemonic = false;
		    // 
		    // _protocolComboBox
		    // 
		    this._protocolComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
		                | System.Windows.Forms.AnchorStyles.Right)));
		    this._protocolComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
		    this._protocolComboBox.FormattingEnabled = true;
		    this._protocolComboBox.Location = new System.Drawing.Point(110, 12);
		    this._protocolComboBox.MinimumSize = new System.Drawing.Size(70, 0);
		    this._protocolComboBox.Name = "_protocolComboBox";
		    this._protocolComboBox.Size = new System.Drawing.Size(150, 21);
		    this._protocolComboBox.TabIndex = 6;
		    this._protocolComboBox.SelectedIndexChanged += new System.EventHandler(this._protocolComboBox_SelectedIndexChanged);
		    // 
		    // _placeholderPanel
		    // 
		    this._placeholderPanel.Anchor =
		        (((((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
		                    | System.Windows.Forms.AnchorStyles.Left)
		                   | System.Windows.Forms.AnchorStyles.Right)))));
		    this._placeholderPanel.Location = new System.Drawing.Point(0, 74);
		    this._placeholderPanel.Name = "_placeholderPanel";
		    this._placeholderPanel.Size = new System.Drawing.Size(283, 330);
		    this._placeholderPanel.TabIndex = 0;
		    // 
		    // _baudRateComboBox
		    // 
		    this._baudRateComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
		                | System.Windows.Forms.AnchorStyles.Right)));
		    this._baudRateComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
		    this._baudRateComboBox.FormattingEnabled = true;
		    this._baudRateComboBox.Location = new System.Drawing.Point(110, 42);
		    this._baudRateComboBox.MinimumSize = new System.Drawing.Size(70, 0);
		    this._baudRateComboBox.Name = "_baudRateComboBox";
		    this._baudRateComboBox.Size = new System.Drawing.Size(150, 21);
		    this._baudRateComboBox.TabIndex = 9;
		    // 
		    // _baudRateLabel
		    // 
		    this._baudRateLabel.AutoSize = true;
		    this._baudRateLabel.Location = new System.Drawing.Point(0, 45);
		    this._baudRateLabel.MinimumSize = new System.Drawing.Size(61, 13);
		    this._baudRateLabel.Name = "_baudRateLabel";
		    this._baudRateLabel.Size = new System.Drawing.Size(61, 13);
		    this._baudRateLabel.TabIndex = 8;
		    this._baudRateLabel.Text = "Baud Rate:";
		    this._baudRateLabel.UseMnemonic = false;
		    // 
		    // CanNetworkPanel
		    // 
		    this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
		    this.CausesValidation = false;
		    this.Controls.Add(this._baudRateComboBox);
		    this.Controls.Add(this._baudRateLabel);
		    this.Controls.Add(this._placeholderPanel);
		    this.Controls.Add(this._protocolComboBox);
		    this.Controls.Add(this._protocolLabel);
		    this.Name = "CanNetworkPanel";
		    this.Size = new System.Drawing.Size(283, 407);
		    this.ResumeLayout(false);
		    this.PerformLayout();

		}
		private Obtanix.ToolKit.Tool.OrientableLabel _protocolLabel;
		private System.Windows.Forms.ComboBox _protocolComboBox;
		private System.Windows.Forms.Panel _placeholderPanel;
		private System.Windows.Forms.ComboBox _baudRateComboBox;
		private Obtanix.ToolKit.Tool.OrientableLabel _baudRateLabel;

		#endregion
	}
}
