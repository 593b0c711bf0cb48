/*
 * A WinForms control that shows a ToolKitImage for a device parameter, and swaps it for an icon
 * label with a tooltip when the parameter is missing, incompatible, read-restricted or has no
 * value. Its design-time properties forward to the inner image and raise a matching Changed event.
 * At run time, Register hands both the inner image and this panel to the registry.
 * ParametersAvailable then looks up and validates the parameter, and SecurityLevelChanged
 * subscribes to ValueUpdated and either polls or reads once. ParametersUnavailable undoes this. An
 * "Add to trend" menu item reaches an ITrendService through the parent control. A designer class
 * trims the property grid and adds smart-tag actions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using System.Security;
using System.Security.Permissions;
using System.Windows.Forms;

using Obtanix.DataAccess;
using Obtanix.DataAccess.Serialization;
using Obtanix.ListModel;
using Obtanix.Localize;
using Obtanix.Localize.Designers;
using Obtanix.MessageBoard;
using Obtanix.MessageBoard.Sinks;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool.Doubles;
using Obtanix.ToolKit.Tool.Trending;
using Obtanix.Utility;
using Obtanix.Utility.Binding;
using Obtanix.Utility.Collections;
using Obtanix.Utility.DesignUtility;
using Obtanix.Utility.Sharing;

namespace Obtanix.ToolKit.Tool
{
    #region SwitchableImage

    [Serializable]
    [Designer(typeof(ToolKitImagePanelDesigner))]
    public class ToolKitImagePanel : UserControl, IParameterDocumentUser, IParameterDocumentUserRegistryUser, IServiceProvider, ICompatibleTypesFilterProvider, IDeviceAssociate
    {
        /// <summary>
        /// Key under which ImageMappings carries the Else image alongside the value-keyed images.
        /// </summary>
        public const string ElseString = "Else";

        /// <summary>
        /// Null whenever no usable parameter is bound; ValueUpdated, SecurityLevelChanged and the
        /// trend handler all check for this.
        /// </summary>
        private IBasicParameter _parameter;
        private MenuItem _addToTrendMenuItem;
        private ToolTip _toolTip;
        private Label _iconLabel;
        private bool _updateContinuously;
        private IContainer components;
        private ToolKitImage _toolKitImage;
        private ContextMenu _contextMenu = new ContextMenu();

        public ToolKitImagePanel()
        {
            InitializeComponent();

            SetupContextMenu();

            // In this control, index 0 marks errors and missing values, 1 marks a read
            // restriction, and -1 clears the icon.
            _iconLabel.ImageList = ComponentImageList.Singleton;
        }

        #region Design-Time Properties

        [DisplayName("Device")]
        [Description("The name of the device that provides the parameter.")]
        [Category("Data")]
        [Editor(typeof(DeviceNameEditor), typeof(UITypeEditor))]
        public DeviceName DeviceName
        {
            get { return _toolKitImage.DeviceName; }
            set
            {
                _toolKitImage.DeviceName = value;
                if (DeviceNameChanged != null) DeviceNameChanged(this, new EventArgs());
            }
        }

        [Category("Data")]
        [DisplayName("Parameter Name")]
        [Editor(typeof(FilteredParameterDescriptorEditor), typeof(UITypeEditor))]
        [Description("The name of the parameter associated with this component. The name is hiearchical and the parts of the name are separated with a period ('.').  Periods within a name are represented with two periods ('..'). Parameter names are defined by the device application.")]
        public ParameterName ParameterName
        {
            get { return _toolKitImage.ParameterName; }
            set
            {
                _toolKitImage.ParameterName = value;
                if (ParameterNameChanged != null) ParameterNameChanged(this, new EventArgs());
            }
        }

        [Category("Appearance")]
        [Description("The images being displayed.")]
        [Editor(typeof(ImagesPropertyEditor), typeof(UITypeEditor))]
        public Dictionary<string, Image> ImageMappings
        {
            // Builds a new dictionary from Images plus ElseImage under ElseString, so editing the
            // result does not change the control. Dictionary.Add throws if Images already has an
            // "Else" key.
            get
            {
                Dictionary<string, Image> mappings = new Dictionary<string, Image>();
                foreach (KeyValuePair<string, Image> image in _toolKitImage.Images)
                    mappings.Add(image.Key, image.Value);
                mappings.Add(ElseString, _toolKitImage.ElseImage);
                return mappings;
            }
            // The value must contain ElseString or the indexer throws. The key is removed from the
            // caller's own dictionary, and that same instance becomes Images. ElseImageChanged
            // fires before ImagesChanged.
            set
            {
                ElseImage = value[ElseString];
                value.Remove(ElseString);
                Images = value;
            }
        }

        [Browsable(false)]
        public Dictionary<string, Image> Images
        {
            get { return _toolKitImage.Images; }
            set
            {
                _toolKitImage.Images = value;
                if (ImagesChanged != null) ImagesChanged(this, new EventArgs());
            }
        }

        [Browsable(false)]
        public Image ElseImage
        {
            get { return _toolKitImage.ElseImage; }
            set
            {
                _toolKitImage.ElseImage = value;
                if (ElseImageChanged != null) ElseImageChanged(this, new EventArgs());
            }
        }
        
        [Category("Behavior")]
        [Description("If set to True, causes the parameter value to be updated at a predefined rate.")]
        public bool UpdateContinuously
        {
            get { return _updateContinuously; }
            set
            {
                _updateContinuously = value;
                if (UpdateContinuouslyChanged != null) UpdateContinuouslyChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Accepts the same two data types that ParameterIsCompatible checks at run time.
        /// </summary>
        [Browsable(false)]
        public Func<IParameterDescriptor, bool> CompatibleDescriptorFilter
        {
            get { return CompatibleParameterDescriptorsProvider.FilterOnDataTypeDescriptor(typeof(BooleanDescriptor), typeof(EnumeratedIntegerDescriptor)); }
        }

        #endregion

        #region Designer events

        public event EventHandler ParameterNameChanged;
        public event EventHandler DeviceNameChanged;
        public event EventHandler ImagesChanged;
        public event EventHandler ElseImageChanged;
        public event EventHandler UpdateContinuouslyChanged;

        #endregion

        #region Set Control State

        private void SetControlEnabled(bool enabled)
        {
            _toolKitImage.Enabled = enabled;
        }

        #endregion

        #region Implement IParameterDocumentUser

        /// <summary>
        /// The control is enabled before validation; either error path clears _parameter and shows
        /// the error icon instead of the image.
        /// </summary>
        public void ParametersAvailable(IParameterDocument paramDocument, IParameterPollingGroup pollingGroup)
        {
            _parameter = paramDocument.Parameter(ParameterName);

            SetControlEnabled(true);

            if (_parameter == null || _parameter.IsHidden)
            {
                SetInErrorState("The parameter is not available from the device's application program.");
                return;
            }

            if (!ParameterIsCompatible)
            {
                SetInErrorState("The parameter is not compatible with this component.");
                return;
            }

            SecurityLevelChanged(pollingGroup);
        }

        /// <summary>
        /// Detaches from updates and polling before dropping the parameter, then disables the image
        /// and clears the icon.
        /// </summary>
        public void ParametersUnavailable(IParameterPollingGroup pollingGroup)
        {
            if (_parameter != null)
            {
                _parameter.ValueUpdated -= ValueUpdated;
                _parameter.RemoveFromPollingGroup(pollingGroup, this);
                _parameter = null;
            }

            SetControlEnabled(false);
            _iconLabel.ImageIndex = -1;
        }

        /// <summary>
        /// Called both from ParametersAvailable and when the security level changes; it does
        /// nothing without a bound parameter.
        /// </summary>
        public void SecurityLevelChanged(IParameterPollingGroup pollingGroup)
        {
            if (_parameter == null)
                return;

            _addToTrendMenuItem.Enabled = !_parameter.IsReadRestricted;
            // A read restriction stops updates and polling and hides the image; the error icon
            // stays until access returns.
            if (_parameter.IsReadRestricted)
            {
                _iconLabel.ImageIndex = 1;
                _toolTip.SetToolTip(_iconLabel, "The current security level does not allow read access to this value.");
                _parameter.ValueUpdated -= ValueUpdated;
                _parameter.RemoveFromPollingGroup(pollingGroup, this);
                _toolKitImage.Visible = false;
            }
            else
            {
                _iconLabel.ImageIndex = -1;
                _toolTip.SetToolTip(_iconLabel, string.Empty);
                // Removing the handler before adding it means repeated calls leave a single
                // subscription.
                _parameter.ValueUpdated -= ValueUpdated;
                _parameter.ValueUpdated += ValueUpdated;
                SetControlEnabled(true);
                // Continuous mode polls through the group; otherwise the value is read once per
                // call.
                if (_updateContinuously)
                    _parameter.AddToPollingGroup(pollingGroup, this);
                else
                    _parameter.UpdateValue();
            }
        }

        #endregion

        #region Implement IParameterDocumentUserRegistryUser

        public void Register(ParameterDocumentUserRegistry registrationService, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider)
        {
            _toolKitImage.Register(registrationService, pollingGroupProvider);
            registrationService.RegisterParameterDocumentUser(this, pollingGroupProvider);
        }

        public void Unregister(ParameterDocumentUserRegistry registrationService)
        {
            _toolKitImage.Unregister(registrationService);
            registrationService.UnregisterParameterDocumentUser(this);
        }

        #endregion

        #region Private Methods

        private bool ParameterIsCompatible
        {
            get
            {
                IDataTypeDescriptor dataType = _parameter.Descriptor.DataTypeDescriptor;

                return (dataType is BooleanDescriptor || dataType is EnumeratedIntegerDescriptor);
            }
        }

        /// <summary>
        /// Clearing _parameter makes later value updates, security changes and trend requests
        /// ignore this control until ParametersAvailable binds again.
        /// </summary>
        private void SetInErrorState(string error)
        {
            _parameter = null;
            _iconLabel.ImageIndex = 0;
            _toolTip.SetToolTip(_iconLabel, error);
            _addToTrendMenuItem.Enabled = false;
            _toolKitImage.Visible = false;
            _iconLabel.Visible = true;
        }

        /// <summary>
        /// A parameter with no value shows icon 0 with "Value Unavailable". A valued, readable one
        /// shows the image. A valued but read-restricted one leaves the display as
        /// SecurityLevelChanged set it.
        /// </summary>
        private void ValueUpdated(IUpdateValue parameter)
        {
            if (_parameter == null) return;

            if (!_parameter.IsValued)
            {
                _iconLabel.ImageIndex = 0;
                _iconLabel.Visible = true;
                _toolKitImage.Visible = false;
                _toolTip.SetToolTip(_iconLabel, "Value Unavailable");
            }
            else if (!_parameter.IsReadRestricted)
            {
                _iconLabel.ImageIndex = -1;
                _toolTip.SetToolTip(_iconLabel, string.Empty);
                _iconLabel.Visible = false;
                _toolKitImage.Visible = true;
            }
        }

        private void SetupContextMenu()
        {
            // The menu is attached to the inner image, so it only appears when the image is
            // right-clicked.
            _addToTrendMenuItem = new MenuItem("Add to trend", AddToTrendClicked);

            _contextMenu.MenuItems.Add(0, _addToTrendMenuItem);
            _toolKitImage.ContextMenu = _contextMenu;
        }

        /// <summary>
        /// Needs both a trend service from the parent and a bound parameter. The trend uses the
        /// parameter's display name, empty units and no enumeration.
        /// </summary>
        private void AddToTrendClicked(object sender, EventArgs e)
        {
            ITrendService trendService = (ITrendService)GetService(typeof(ITrendService));
            if (trendService == null || _parameter == null) return;

            trendService.Add(new ToolParameterName(DeviceName, ParameterName), _parameter.Descriptor, new LocalizedString(ParameterName.DisplayName), new LocalizedString(string.Empty), LocalizedEnumeration.NullLocalizedEnumeration);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Only the direct Parent is asked; this returns null when there is no parent or it isn't
        /// an IServiceProvider.
        /// </summary>
        public object GetService(Type serviceType)
        {
            IServiceProvider serviceProvider = Parent as IServiceProvider;
            if (serviceProvider == null) return null;
            return serviceProvider.GetService(serviceType);
        }

        #endregion

        #region Component Designer generated code

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new Container();
            this._iconLabel = new Label();
            this._toolTip = new ToolTip(this.components);
            this._toolKitImage = new ToolKitImage();
            ((ISupportInitialize)(this._toolKitImage)).BeginInit();
            this.SuspendLayout();
            // 
            // _iconLabel
            // 
            this._iconLabel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this._iconLabel.Location = new Point(8, 8);
            this._iconLabel.Name = "_iconLabel";
            this._iconLabel.Size = new Size(16, 16);
            this._iconLabel.TabIndex = 3;
            // 
            // _toolTip
            // 
            this._toolTip.ShowAlways = true;
            // 
            // _toolKitImage
            // 
            this._toolKitImage.BackgroundImageLayout = ImageLayout.Stretch;
            this._toolKitImage.DeviceName = null;
            this._toolKitImage.Dock = DockStyle.Fill;
            this._toolKitImage.ElseImage = null;
            this._toolKitImage.Images = null;
            this._toolKitImage.InitialImage = null;
            this._toolKitImage.Location = new Point(0, 0);
            this._toolKitImage.Margin = new Padding(0);
            this._toolKitImage.Name = "_toolKitImage";
            this._toolKitImage.ParameterName = null;
            this._toolKitImage.Size = new Size(32, 32);
            this._toolKitImage.SizeMode = PictureBoxSizeMode.StretchImage;
            this._toolKitImage.TabIndex = 0;
            this._toolKitImage.TabStop = false;
            // 
            // SwitchableImage
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this._toolKitImage);
            this.Controls.Add(this._iconLabel);
            this.Name = "SwitchableImage";
            this.Size = new Size(32, 32);
            ((ISupportInitialize)(this._toolKitImage)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion
    }

    #endregion

    /// <summary>
    /// Turns off drag-and-drop for the panel, supplies its smart-tag actions and reduces the
    /// property grid to a fixed list.
    /// </summary>
    internal class ToolKitImagePanelDesigner : ShareableControlDesigner
    {
        private DesignerActionListCollection _actionLists;

        public override void Initialize(IComponent component)
        {
            base.Initialize(component);

            EnableDragDrop(false);
        }

        /// <summary>
        /// Created on first access and cached for the life of the designer.
        /// </summary>
        public override DesignerActionListCollection ActionLists
        {
            get
            {
                if (_actionLists == null)
                {
                    _actionLists = new DesignerActionListCollection();
                    _actionLists.Add(new ToolKitImagePanelActionList(Component));
                }
                return _actionLists;
            }
        }

        /// <summary>
        /// Copies the listed descriptors out, clears the dictionary, then puts back only those
        /// entries, so every other property disappears from the grid.
        /// </summary>
        protected override void PostFilterProperties(IDictionary properties)
        {
            string[] propertiesToShow = new string[] { "Location", "Size", "Height", "Width", "Top", "Left", "ParameterName", "DeviceName", "ImageMappings", "UpdateContinuously" };

            PropertyDescriptor[] descriptors = new PropertyDescriptor[propertiesToShow.Length];
            for (int i = 0; i < propertiesToShow.Length; i++)
                descriptors[i] = (PropertyDescriptor)properties[propertiesToShow[i]];

            properties.Clear();

            for (int i = 0; i < propertiesToShow.Length; i++)
                properties[propertiesToShow[i]] = descriptors[i];

            base.PostFilterProperties(properties);
        }

        /// <summary>
        /// Smart-tag list that exposes the parameter name and opens the image-mapping dialog.
        /// </summary>
        class ToolKitImagePanelActionList : ParameterNameShareableDesignerActionList
        {
            private ToolKitImagePanel _toolKitImagePanel;

            public ToolKitImagePanelActionList(IComponent component)
                : base(component)
            {
                _toolKitImagePanel = component as ToolKitImagePanel;
            }

            #region Public Methods

            /// <summary>
            /// Offers three items: the parameter name, the mapping dialog and sharing.
            /// </summary>
            public override DesignerActionItemCollection GetSortedActionItems()
            {
                return new DesignerActionItemCollection {
                    new DesignerActionPropertyItem("ParameterName", "Parameter Name", "Data"),
                    new DesignerActionMethodItem(this, "ManageImageMapping", "Parameter Value - Image Mapping..."),
                    new DesignerActionMethodItem(this, "ShareControl", "Sharing...")
                };
            }

            #endregion

            #region Public Properties

            [Editor(typeof(FilteredParameterDescriptorEditor), typeof(UITypeEditor))]
            public ParameterName ParameterName
            {
                get { return _toolKitImagePanel.ParameterName; }
                set { _toolKitImagePanel.ParameterName = value; }
            }

            /// <summary>
            /// The dialog gets the panel's IUserInteraction service. Only an approved result is
            /// written back, and it goes through the ImageMappings setter, which splits off the
            /// Else entry.
            /// </summary>
            public void ManageImageMapping()
            {
                ImagesPropertyEditorViewModel imageMappingViewModel = new ImagesPropertyEditorViewModel(
                    new ImagesPropertyEditorView(),
                    (IUserInteraction)_toolKitImagePanel.GetService(typeof(IUserInteraction)),
                    _toolKitImagePanel);

                if (imageMappingViewModel.ShowDialog().Approved)
                {
                    _toolKitImagePanel.ImageMappings = imageMappingViewModel.ImageMappings;
                }
            }

            #endregion
        }
    }
}
