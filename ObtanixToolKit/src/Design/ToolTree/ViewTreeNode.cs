/*
 * Base tree node for a view whose children are the view's pages. The constructor hooks the view's
 * name, its device collection and each device application's specification event, then asks the
 * tree factory to build the child nodes. Page commands call into the view's page collection. The
 * page nodes themselves are added and removed by the base class graph handlers, of which this
 * class lets through only Page children. Device and specification changes re-signal the icon and
 * tooltip that subclasses compute from the device applications.
 */
#region Using Directives
using System.Collections.Specialized;
using System.ComponentModel;
using Obtanix.DataAccess;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.ToolKit.ToolGraph;

#endregion

namespace Obtanix.ToolKit.Design.ToolTree
{
    public abstract class ViewTreeNode : ToolGraphTreeNode
    {
        #region Fields

        private readonly BaseView _view;

        #endregion
        
        #region Constructors

        /// <summary>
        /// The display name delegate reads the view's current name, so a rename only needs a Name
        /// notification.
        /// </summary>
        public ViewTreeNode(ToolTreeFactory toolTreeFactory, BaseView view, ToolKitSelectionService selectionService, ToolTreeNode parent, IUserInteraction userInteraction)
            : base(toolTreeFactory, new VisualAttributes(() => view.Name.ToString(), "/ToolKit;component/Images/Window.png"), view, parent, selectionService, userInteraction)
        {
            _view = view;
            
            // Events
            _view.NameChanged += ViewNameChanged;
            _view.DeviceApplications.ToolDevicePropertyChanged += ToolDevicePropertyChanged;
            // Subscribes to each device application present at construction.
            foreach (DesignedDeviceApplication deviceApplication in _view.DeviceApplications)
            {
                deviceApplication.SpecificationChanged += SpecificationChanged;
            }

            // Create tree
            toolTreeFactory.AddChildNodes(this);
        }

        #endregion
        
        #region Methods

        public override void Dispose()
        {
            base.Dispose();

            // Events
            _view.NameChanged -= ViewNameChanged;
            _view.DeviceApplications.ToolDevicePropertyChanged -= ToolDevicePropertyChanged;
            foreach (DesignedDeviceApplication deviceApplication in _view.DeviceApplications)
            {
                deviceApplication.SpecificationChanged -= SpecificationChanged;
            }
        }
        
        #endregion

        #region Create New

        public override string CreateNewCommandToolTip
        {
            get { return "Add new page"; }
        }

        public override string CreateNewCommandImage
        {
            get { return "/ToolKit;component/Images/AddPage.png"; }
        }

        public override bool IsCreateNewSupported
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// ChildrenChanged is attached only for the duration of AddPage, so the new page's node
        /// gets selected only if it is added to ChildNodes during that call. Nodes added at other
        /// times are left alone.
        /// </summary>
        public override void CreateNewSubItem()
        {
            ChildNodes.CollectionChanged += ChildrenChanged;
            _view.Pages.AddPage();
            ChildNodes.CollectionChanged -= ChildrenChanged;
        }

        #endregion

        #region Delete

        public override void Delete(ToolTreeNode node)
        {
            var pageTreeNode = node as PageTreeNode;
            if (pageTreeNode == null)
            {
                return;
            }

            _view.Pages.DeletePage(pageTreeNode.Page);
            // After a page is deleted, the view node takes the selection.
            IsSelected = true;
        }
        #endregion Delete
        #region Create Shared Copy

        public override bool IsCreateSharedCopySupported
        {
            get
            {
                return _view.CanCreateSharedCopy;
            }
        }

        #endregion Create Shared Copy

        #region Move Up/Down/Before/After

        public override void MoveUp(ToolTreeNode node)
        {
            // The node must wrap a Page, or the cast throws. The target is the current index minus
            // one, so a page at index 2 moves to 1.
            var pageToMoveUp = (Page)((ToolGraphTreeNode)node).GraphNode;
            _view.Pages.MovePage(pageToMoveUp, _view.Pages.GetIndexOf(pageToMoveUp) - 1);
        }

        public override void MoveDown(ToolTreeNode node)
        {
            var pageToMoveDown = (Page)((ToolGraphTreeNode)node).GraphNode;
            // The target is the current index plus one, so a page at index 2 moves to 3.
            _view.Pages.MovePage(pageToMoveDown, _view.Pages.GetIndexOf(pageToMoveDown) + 1);
        }

        public override void InsertBefore(ToolTreeNode node)
        {
            _view.Pages.InsertNewPageBefore((Page)((ToolGraphTreeNode)node).GraphNode);
        }

        public override void InsertAfter(ToolTreeNode node)
        {
            _view.Pages.InsertNewPageAfter((Page)((ToolGraphTreeNode)node).GraphNode);
        }

        #endregion

        #region GraphNode event handlers
        /// <summary>
        /// Filters graph children so only pages become tree nodes. Other kinds of child of the view
        /// are ignored.
        /// </summary>
        protected override void GraphNodeChildAdded(ToolGraph.Node childNode)
        {
            if (childNode is Page)
            {
                base.GraphNodeChildAdded(childNode);
            }
        }
        #endregion

        #region Event Handlers

        private void ViewNameChanged(BaseView view)
        {
            SignalPropertyChanged(() => Name);
        }

        /// <summary>
        /// Deselects the view and selects the child at the insertion index the event reports.
        /// </summary>
        private void ChildrenChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                IsSelected = false;
                ChildNodes[e.NewStartingIndex].IsSelected = true;
            }
        }

        /// <summary>
        /// A device property change can change whether a SID document is present, so the icon and
        /// tooltip are re-read.
        /// </summary>
        private void ToolDevicePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SignalPropertyChanged(() => ImageSource);
            SignalPropertyChanged(() => ToolTip);
        }

        /// <summary>
        /// A new specification can change the same state, so the icon and tooltip are refreshed the
        /// same way.
        /// </summary>
        private void SpecificationChanged()
        {
            SignalPropertyChanged(() => ImageSource);
            SignalPropertyChanged(() => ToolTip);
        }

        #endregion
    }
}
