/*
 * Root node of the settings editor branch, mirroring the tool document's settings views through
 * its add and remove events. Creating an editor lets the user pick a SID document, adds a settings
 * view for its specification, and then attaches the document to that view's first device
 * application. Deleting closes the open editor through the SettingsManagerService from the service
 * provider before the view is removed from the document. The SettingsViewRemoved handler then
 * drops the child node. Subclasses supply the child node type and must call InitializeTree once,
 * and Dispose drops the document subscriptions.
 */
#region Using Directives
using System;
using System.Windows;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.ToolKit.Settings;
using Obtanix.ToolKit.SidSelection;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.UndoRedo;
#endregion

namespace Obtanix.ToolKit.Design.ToolTree
{
    public abstract class SettingsEditorsTreeNode : ToolTreeNode
    {
        #region Fields

        private readonly ToolDocument _toolDocument;
        private readonly ToolKitSelectionService _selectionService;
        private readonly IServiceProvider _serviceProvider;
        private readonly IUserInteraction _userInteraction;
        private readonly Window _owner;

        #endregion Fields

        #region Constructors
        public SettingsEditorsTreeNode(ToolDocument toolDocument, ToolKitSelectionService selectionService, IServiceProvider serviceProvider, IUserInteraction userInteraction, Window owner)
            : base(() => "Settings Editors", "/ToolKit;component/Images/Windows.png", null)
        {
            _toolDocument = toolDocument;
            _selectionService = selectionService;
            _userInteraction = userInteraction;
            _serviceProvider = serviceProvider;
            _owner = owner;

            // Subscribed before any child exists. Children for views that already exist come from
            // InitializeTree.
            _toolDocument.SettingsViewAdded += SettingsViewAdded;
            _toolDocument.SettingsViewRemoved += SettingsViewRemoved;
        }

        #endregion Constructors

        #region Methods

        public override void Dispose()
        {
            base.Dispose();

            _toolDocument.SettingsViewAdded -= SettingsViewAdded;
            _toolDocument.SettingsViewRemoved -= SettingsViewRemoved;
        }

        #region Create New

        public override string CreateNewCommandToolTip
        {
            get { return "Add new settings editor"; }
        }

        public override string CreateNewCommandImage
        {
            get { return "/ToolKit;component/Images/AddWindow.png"; }
        }

        /// <summary>
        /// If the user cancels or the file can't be read, nothing is added.
        /// </summary>
        public override void CreateNewSubItem()
        {
            var sidDocument = SelectSidDocument();
            if (sidDocument == null)
            {
                return;
            }
            // The view is created from the specification alone, so the SID document is set on its
            // first device application afterwards. The child node's icon and tooltip check exactly
            // that device application.
            var settingsView = _toolDocument.AddSettingsView(sidDocument.Specification);
            settingsView.DeviceApplications[0].SidDocument = sidDocument;
        }

        #endregion

        #region Delete

        /// <summary>
        /// Always true, unlike the views branch, and it does not check with the document.
        /// </summary>
        public override bool IsDeleteSupported
        {
            get { return true; }
        }

        public override void Delete(ToolTreeNode node)
        {
            var settingsEditorTreeNode = node as SettingsEditorTreeNode;
            if (settingsEditorTreeNode == null)
            {
                return;
            }
            // The service is cast directly, so it must be registered. The editor is closed before
            // its view is removed from the document.
            var settingsEditorManagerService = (SettingsManagerService)_serviceProvider.GetService(typeof(SettingsManagerService));
            settingsEditorManagerService.CloseSettingsEditor(settingsEditorTreeNode.SettingsEditor);
            _toolDocument.RemoveSettingsView(settingsEditorTreeNode.SettingsEditor);
        }

        #endregion

        #region Import Views

        public override bool IsImportViewsSupported
        {
            get { return true; }
        }

        public override void ImportViews()
        {
            // Opens the same import dialog as the views branch.
            new ImportViewsViewModel(new ImportViewsView(), _owner, _toolDocument, _serviceProvider, _userInteraction).ShowDialog();
        }

        #endregion Import Views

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

        #region Properties

        protected ToolKitSelectionService SelectionService { get { return _selectionService; } }

        protected IUserInteraction UserInteraction { get { return _userInteraction; } }

        /// <summary>
        /// Adds one child per existing settings view, in document order. Call it once, since a
        /// second call would duplicate the children.
        /// </summary>
        protected void InitializeTree()
        {
            foreach (var settingsView in _toolDocument.SettingsViews)
            {
                ChildNodes.Add(CreateSettingsEditorTreeNode(settingsView, SelectionService, _toolDocument));
            }
        }

        protected abstract SettingsEditorTreeNode CreateSettingsEditorTreeNode(SettingsView view, ToolKitSelectionService selectionService, ToolDocument toolDocument);
        #endregion Properties

        #region Event Handlers

        /// <summary>
        /// Matches children by reference on their graph node. Removing the match from ChildNodes
        /// makes the base handler deselect, unhook and dispose it, and then this root takes the
        /// selection.
        /// </summary>
        private void SettingsViewRemoved(SettingsView view)
        {
            ToolTreeNode nodeToRemove = null;
            foreach (var node in ChildNodes)
            {
                if (node is ToolGraphTreeNode && ((ToolGraphTreeNode)node).GraphNode == view)
                {
                    nodeToRemove = node;
                    break;
                }
            }
            ChildNodes.Remove(nodeToRemove);
            nodeToRemove.Dispose();
            IsSelected = true;
        }

        /// <summary>
        /// Appends the new child and expands the branch so it is visible.
        /// </summary>
        private void SettingsViewAdded(SettingsView view)
        {
            ChildNodes.Add(CreateSettingsEditorTreeNode(view, SelectionService, _toolDocument));
            IsExpanded = true;
        }

        /// <summary>
        /// Same SID picker as the devices branch. It returns null on cancel, and also on a
        /// FormatException after telling the user.
        /// </summary>
        private ISidDocument SelectSidDocument()
        {
            // Select the sid file
            try
            {
                var viewModel = new SidSpecSelectorViewModel(new SidSpecSelectorView(), _serviceProvider, _owner);
                var buttonClicked = viewModel.ShowDialog();

                return buttonClicked.Canceled ? null : viewModel.SidDocument;
            }
            catch (FormatException)
            {
                _userInteraction.InformUser(System.Windows.Forms.Application.ProductName, "Error: unable to open SID file. Check the diagnostics log for more information.");
                return null;
            }
        }
        
        #endregion Event Handlers

        #endregion Methods
    }
}
