using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.LogicManager;

using Obtanix.Sid.Helpers;

namespace Obtanix.ToolKit.Settings
{
	/// <summary>
	/// Defines a generic base class for composite row class.
	/// Each composite editor must implement its own \"hypothetically\", this will be implemented when ServiceProvider is needed.
	/// </summary>
	public abstract class CompositeTypeRow : UserControl, IParameterGroupRow, Tool.ParameterGroup.IValuePositioner, IServiceProvider, IParameterDocumentUser, IParameterDocumentUserRegistryUser, IDeviceAssociate
	{
		/// <summary>
		/// Set only through ParametersAvailable; a launch-button click before that finds it null.
		/// </summary>
		protected IParameterDocument _paramDocument;

		private const int STANDART_HEIGHT = 30;

		#region Members

		// A IParameterDescriptor representing structure of the parameter that will be represented by this row.
		protected IParameterDescriptor _descriptor;

		// A ToolParameterName that is associated with this composite parameter row
		protected ToolParameterName _toolParameterName;

		// Control GUI elements
		private OrientableLabel _identifierLabel;
		private Label _iconLabel;

		/// <summary>
		/// Starts at the designer position of the launch button (256) and is changed by the group
		/// through ValueComponentLeftEdge.
		/// </summary>
		private int _valueComponentLeftEdge;

		/// <summary>
		/// The launch button in the row that got created.
		/// </summary>
		private Button _launchButton;

		private IContainer components;
		#endregion

		#region Events
		public event System.Action ValueAlignmentRequested;
		#endregion

		#region Private Members
		/// <summary>
		/// Cleared on Dispose so the row no longer holds its listeners.
		/// </summary>
		private List<System.Action> _rowResizeRequestListeners = new List<System.Action>();
		#endregion

		/// <summary>
		/// Public constructor for a composite row.  This is base construtor and only add a label.
		/// </summary>
		protected CompositeTypeRow(ToolParameterName toolParameterName, IParameterDescriptor descriptor)
		{
			InitializeComponent();

			this._toolParameterName = toolParameterName;
			this._descriptor = descriptor;

			
			this._identifierLabel.Text = _descriptor.Name.DisplayName;
			// Until the group sets it, the value column stays at the button's designer position.
			this._valueComponentLeftEdge = _launchButton.Left;

			ResizeRedraw = true;
		}

		/// <summary>
		/// Cleans up base user control.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (!IsDisposed && disposing)
			{
				if (this.components != null)
					this.components.Dispose();

				this._rowResizeRequestListeners.Clear();
			}
			base.Dispose(disposing);
		}

		protected abstract void OnLaunchButtonClick(object sender, EventArgs e);

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this._identifierLabel = new Obtanix.ToolKit.Tool.OrientableLabel();
			this._iconLabel = new System.Windows.Forms.Label();
			this._launchButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// _identifierLabel
			// 
			this._identifierLabel.Location = new System.Drawing.Point(1, 1);
			this._identifierLabel.Name = "_identifierLabel";
			this._identifierLabel.Size = new System.Drawing.Size(216, 25);
			this._identifierLabel.TabIndex = 13;
			this._identifierLabel.Text = "Label";
			this._identifierLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this._identifierLabel.TextFormat = Obtanix.ToolKit.Tool.OrientableLabel.StringFormats.NoClip;
			this._identifierLabel.UseMnemonic = false;
			// 
			// _iconLabel
			// 
			this._iconLabel.Anchor = System.Windows.Forms.AnchorStyles.None;
			this._iconLabel.Location = new System.Drawing.Point(230, 5);
			this._iconLabel.Name = "_iconLabel";
			this._iconLabel.Size = new System.Drawing.Size(16, 16);
			this._iconLabel.TabIndex = 6;
			// 
			// _launchButton
			// 
			this._launchButton.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this._launchButton.Location = new System.Drawing.Point(256, 5);
			this._launchButton.Name = "_launchButton";
			this._launchButton.Size = new System.Drawing.Size(90, 20);
			this._launchButton.TabIndex = 12;
			this._launchButton.Text = "Edit...";
			this._launchButton.Click += new System.EventHandler(this.OnLaunchButtonClick);
			// 
			// CompositeTypeRow
			// 
			this.BackColor = System.Drawing.SystemColors.Control;
			this.Controls.Add(this._launchButton);
			this.Controls.Add(this._iconLabel);
			this.Controls.Add(this._identifierLabel);
			this.Name = "CompositeTypeRow";
			this.Size = new System.Drawing.Size(480, 30);
			this.ResumeLayout(false);
		}
		#endregion

		protected override void OnCreateControl()
		{
			base.OnCreateControl();
			// Layout is applied only once the control exists; before that the edge setter only
			// stores the value.
			SetComponentsLayout();
		}

		[Category("Appearance")]
		public LocalizedString Identifier
		{
			get { return new LocalizedString(_identifierLabel.Text); }
			set { _identifierLabel.Text = value.ToString(); }
		}

		public bool UpdateContinuously
		{
			get { return false; }
			set { }
		}

		#region IParameterGroupRow Members
		public ParameterName ParameterName
		{
			get { return _toolParameterName.ParameterName; }
			// Composites do not change their parameter name, so assignments are ignored.
			set { } // composites do not change their parameter name
		}

		public DeviceName DeviceName
		{
			get { return _toolParameterName.DeviceName; }
			set { _toolParameterName.DeviceName = value; }
		}
		#endregion

		#region IValuePositioner Members
		public int MinimumWidth
		{
			get { return GetMinimumWidth(); }
		}

		/// <summary>
		///	Returns the preferred width of the row that is the mininum width needed to
		///	dispaly the row.
		/// </summary>
		public int PreferredWidth
		{
			get
			{
				// OrientableLabel and Button.  OrientableLabel is set to fill whatever width is given to it.
				return 15 + _iconLabel.Width + 5 + _launchButton.Width + 5;
			}
		}

		public int ValueComponentLeftEdge
		{
			get { return _valueComponentLeftEdge; }
			set
			{
				_valueComponentLeftEdge = value;
				if (Created)
					SetComponentsLayout();
			}
		}

		public int PreferredValueComponentLeftEdge
		{
			get
			{
				// Right-aligns the button with a 10-pixel margin; for the 480-wide row this is 480
				// - 90 - 10 = 380.
				return Width - _launchButton.Width - 10;
			}
		}
		#endregion

		private int GetMinimumWidth()
		{
			int minimumNameLabelWidth = 100;

			int extraSpace = 15;
			// Example with the designer sizes: 100 + 15 + 16 + 90 = 221.
			return minimumNameLabelWidth + extraSpace + _iconLabel.Width + _launchButton.Width;
		}

		private void SetComponentsLayout()
		{
			SuspendLayout();

			// The button sets the column, the icon sits 5 pixels to its left, and the label fills
			// up to 10 pixels before the icon; with edge 256 the icon lands at 235 and the label
			// is 225 wide.
			_launchButton.Left = _valueComponentLeftEdge;
			_iconLabel.Left = _launchButton.Left - 5 - _iconLabel.Width;
			_identifierLabel.Width = _iconLabel.Left - 10;

			ResumeLayout();
		}

		private void CompositeTypeRow_Layout(object sender, LayoutEventArgs e)
		{
			if (Created && e.AffectedProperty == "Bounds")
				SetComponentsLayout();
		}


		#region IServiceProvider Members

		public object GetService(Type serviceType)
		{
			// Services come from the parent, so a row that has no provider parent gets null for
			// every service.
			IServiceProvider toolDocumentProvider = this.Parent as IServiceProvider;

			if (toolDocumentProvider == null)
				return null;

			return toolDocumentProvider.GetService(serviceType);
		}


		#endregion

		#region IParameterDocumentUser Members

		public void ParametersUnavailable(IParameterPollingGroup pollingGroup)
		{
		}

		public void SecurityLevelChanged(IParameterPollingGroup pollingGroup)
		{
		}

		public void ParametersAvailable(IParameterDocument paramDocument, IParameterPollingGroup pollingGroup)
		{
			this._paramDocument = paramDocument;
		}

		#endregion

		#region IParameterDocumentUserRegistryUser Members

		public void Register(ParameterDocumentUserRegistry registrationService, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider)
		{
			registrationService.RegisterParameterDocumentUser(this, pollingGroupProvider);
		}

		public void Unregister(ParameterDocumentUserRegistry registrationService)
		{
			registrationService.UnregisterParameterDocumentUser(this);
		}

		#endregion
	}
}
