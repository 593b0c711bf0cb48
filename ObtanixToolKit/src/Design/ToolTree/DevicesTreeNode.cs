/*
 * Provides the tree nodes for the device branch of the tool tree. The abstract root node adds a
 * device by letting the user pick a SID document in a dialog and handing it to the tool document,
 * then has the subclass rebuild its children through UpdateDevices. Deleting a device first asks
 * the user to confirm. It then removes the device from the tool document by name and detaches the
 * matching child node, and the root takes the selection. Each device child node reads its name
 * live from its device application and raises a Name change when the culture, the localization
 * add-in or the device name changes. It must be disposed to drop those event subscriptions.
 */
#region Using Directives

using System;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.ToolKit.Tool;

#endregion
namespace Obtanix.ToolKit.Design.ToolTree
{
    /// <summary>
    /// Root of the devices branch. It is built with no parent, so it sits at the top level of the
    /// tree, and reordering among siblings is turned off.
    /// </summary>
    public abstract class DevicesTreeNode : ToolTreeNode
    {
        #region Fields

        /// <summary>
        /// Model that devices are added to and removed from. The tree only reflects it through
        /// UpdateDevices and RemoveDevice.
        /// </summary>
        private readonly ToolDocument _toolDocument;
        private readonly IServiceProvider _serviceProvider;
        private readonly IUserInteraction _userInteraction;
        /// <summary>
        /// Owner window for the modal SID selection dialog.
        /// </summary>
        private readonly Window _owner;

        #endregion

        #region Constructors
        public DevicesTreeNode(ToolDocument toolDocument, IServiceProvider serviceProvider, IUserInteraction userInteraction, Window owner)
            : base(() => "Tool Devices", "/ToolKit;component/Images/Devices.png", null)
        {
            _toolDocument = toolDocument;
            _userInteraction = userInteraction;
            _serviceProvider = serviceProvider;
            _owner = owner;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Removing the node from ChildNodes already deselects and unhooks it through the base
        /// collection handler. Selecting this root afterwards keeps a selection inside the branch
        /// once the device node is gone. Subclasses may override this to change how the tree is
        /// updated.
        /// </summary>
        protected virtual void RemoveDevice(DeviceTreeNode node)
        {
            ChildNodes.Remove(node);
            node.Dispose();
            IsSelected = true;
        }

        #region Move Up/Down/Before/After
        
        public override bool IsMoveUpSupported
        {
            get { return false; }
        }

        public override bool IsMoveDownSupported
        {
            get { return false; }
        }

        #endregion Move Up/Down/Before/After

        #region Create New

        public override string CreateNewCommandToolTip
        {
            get { return "Add new device"; }
        }

        public override string CreateNewCommandImage
        {
            get { return "/ToolKit;component/Images/AddDevice.png"; }
        }
        
        /// <summary>
        /// Nothing changes when the dialog is cancelled or the file can't be read. Otherwise the
        /// device is added to the document first, so the rebuild that follows can include it.
        /// </summary>
        public override void CreateNewSubItem()
        {
            var sidDocument = SelectSidDocument();
            if (sidDocument == null)
            {
                return;
            }
            _toolDocument.AddDevice(sidDocument);
            UpdateDevices();
        }

        /// <summary>
        /// Subclasses rebuild the child nodes here. CreateNewSubItem calls it after each successful
        /// add.
        /// </summary>
        public abstract void UpdateDevices();
        #endregion

        #region Delete
        public override bool IsDeleteSupported
        {
            get
            {
                // Passes the device names of all selected children to the document to ask whether
                // they can be removed. Every selected child is cast to DeviceTreeNode, so the
                // branch may hold only device nodes. With nothing selected, an empty array is
                // passed.
                return _toolDocument.CanRemoveDevices(SelectedChildren.ConvertAll(treeNode => ((DeviceTreeNode)treeNode).DeviceApplication.Name).ToArray());
            }
        }

        public override void Delete(ToolTreeNode node)
        {
            var toolDeviceNode = node as DeviceTreeNode;
            if (toolDeviceNode == null)
            {
                return;
            }

            // The confirmation comes first. Answering no leaves both the document and the tree
            // untouched.
            if (!_userInteraction.WarnUserYesNo(null, string.Format("All components associated with {0} will be invalid and cannot be re-associated with another device. Are you sure you want to do this?", toolDeviceNode.Name)))
            {
                return;
            }

            // The device leaves the model, identified by its name, before its node leaves the
            // tree.
            _toolDocument.RemoveDevice(toolDeviceNode.DeviceApplication.Name);

            RemoveDevice(toolDeviceNode);
        }

        #endregion

        /// <summary>
        /// Shows the modal SID picker and returns the chosen document, or null on cancel. A
        /// FormatException raised while the file loads is reported to the user and also yields
        /// null, so callers only need a null check. Other exceptions propagate.
        /// </summary>
        private ISidDocument SelectSidDocument()
        {
            try
            {
                // Select the sid file
                var viewModel = new SidSelection.SidSpecSelectorViewModel(new SidSelection.SidSpecSelectorView(), _serviceProvider, _owner);
                var buttonClicked = viewModel.ShowDialog();

                return buttonClicked.Canceled ? null : viewModel.SidDocument;
            }
            catch (FormatException)
            {
                _userInteraction.InformUser(System.Windows.Forms.Application.ProductName, "Error: unable to open SID file. Check the diagnostics log for more information.");
                return null;
            }
        }

        #endregion
    }

    /// <summary>
    /// Leaf node for one designed device application. It can't create children and can't be moved.
    /// </summary>
    public abstract class DeviceTreeNode : ToolTreeNode
    {
        #region Fields
        
        private readonly DesignedDeviceApplication _designedDeviceApplication;

        #endregion
        #region Constructors
        /// <summary>
        /// The display name is read from the device name on every access, so the event handlers
        /// only need to raise a change notification.
        /// </summary>
        public DeviceTreeNode(DesignedDeviceApplication designedDeviceApplication, DevicesTreeNode parent) : base(() => designedDeviceApplication.Name.ToString(), "/ToolKit;component/Images/Device.png", parent)
        {
            _designedDeviceApplication = designedDeviceApplication;
            //events
            Localize.LocalizationProvider.CurrentCultureChanged += CurrentCultureChanged;
            Localize.LocalizationProvider.LocalizationAddInChanged += LocalizationAddInChanged;
            _designedDeviceApplication.Name.Renamed += ToolDeviceNameChanged;
        }

        #endregion

        #region Properties

        public DesignedDeviceApplication DeviceApplication
        {
            get
            {
                return _designedDeviceApplication;
            }
        }

        #region Create New

        public override bool IsCreateNewSupported
        {
            get
            {
                return false;
            }
        }
        #endregion

        #region Move Up/Down/Before/After
        public override bool IsMoveUpSupported
        {
            get { return false; }
        }

        public override bool IsMoveDownSupported
        {
            get { return false; }
        }
        #endregion Move Up/Down/Before/After

        #endregion

        #region Methods
        /// <summary>
        /// Drops the subscriptions to the static localization events and to the name's Renamed
        /// event. Otherwise the static provider would keep the node reachable and keep calling it
        /// after it leaves the tree.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            //events
            Localize.LocalizationProvider.CurrentCultureChanged -= CurrentCultureChanged;
            Localize.LocalizationProvider.LocalizationAddInChanged -= LocalizationAddInChanged;
            _designedDeviceApplication.Name.Renamed -= ToolDeviceNameChanged;
        }

        /// <summary>
        /// All three handlers ignore their argument and just tell bindings to re-read Name.
        /// </summary>
        private void CurrentCultureChanged(System.Globalization.CultureInfo obj)
        {
            SignalPropertyChanged(() => Name);
        }

        private void LocalizationAddInChanged(bool changed)
        {
            SignalPropertyChanged(() => Name);
        }

        private void ToolDeviceNameChanged(string obj)
        {
            SignalPropertyChanged(() => Name);
        }
        #endregion
    }
}
