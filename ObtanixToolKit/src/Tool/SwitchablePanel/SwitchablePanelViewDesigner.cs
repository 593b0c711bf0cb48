/*
 * Designer for a switchable panel view that lets parameter group rows be dropped onto the panel by
 * wrapping them in a new parameter group. Initialize hooks the behavior service's drag events to
 * record the dragged components in a shared DragDropComponentsService. OnDragDrop checks that
 * record, and when any dragged item is a row, AddRows creates the group and copies or moves the
 * items into it. A _dragging flag lets CanParent accept rows only during a drag. The designer also
 * trims the property grid and supplies an action list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Windows.Forms.Design.Behavior;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool.SwitchablePanel
{
    class SwitchablePanelViewDesigner : ShareableParentControlDesigner
    {
        private DesignerActionListCollection _actionLists;
        /// <summary>
        /// Matches the Ctrl key bit of DragEventArgs.KeyState. The comparison is by equality, so
        /// Ctrl with Shift or Alt matches neither this value nor NoKeyState.
        /// </summary>
        private const int CtrlKeyState = 8;
        private const int NoKeyState = 0;
        private DragDropComponentsService _dragDropComponentsService;
        /// <summary>
        /// Set on drag enter and cleared on leave, on drop and in AddControl; read by CanParent.
        /// </summary>
        private bool _dragging;

        #region ctor

        public SwitchablePanelViewDesigner()
            : base()
        {
        }

        public override void Initialize(IComponent component)
        {
            base.Initialize(component);

            BehaviorService behaviorSvc = (BehaviorService)GetService(typeof(BehaviorService));
            // The drag-drop service is only looked up when the behavior service exists. The drag
            // handlers and OnDragDrop use it directly, so they need both services to be present.
            if (behaviorSvc != null)
            {
                behaviorSvc.BeginDrag += BehaviorService_BeginDrag;
                behaviorSvc.EndDrag += BehaviorService_EndDrag;
                _dragDropComponentsService = (DragDropComponentsService)GetService(typeof(DragDropComponentsService));
            }
        }
        private void BehaviorService_EndDrag(object sender, BehaviorDragDropEventArgs e)
        {
            // Clearing the record at drag end keeps a later drop from acting on components of an
            // earlier drag.
            _dragDropComponentsService.DragComponents = null;
        }

        public void BehaviorService_BeginDrag(object sender, BehaviorDragDropEventArgs e)
        {
            _dragDropComponentsService.DragComponents = e.DragComponents;
        }

        #endregion

        protected override void PostFilterProperties(IDictionary properties)
        {
            // After this, the property grid sees only these twelve entries, re-added in this
            // order. A name absent from the incoming dictionary is written back with a null value.
            string[] propertyNamesToMoveForward = { "Location", "Size", "Height", "Width", "Top", "Left", "ActivePanel", "DefaultPanel", "ParameterName",
                "DeviceName", "UpdateContinuously", "PanelMapping"};

            PropertyDescriptor[] pdForward = new PropertyDescriptor[propertyNamesToMoveForward.Length];

            for(int i = 0; i < propertyNamesToMoveForward.Length; i++) 
            {
                pdForward[i] = (PropertyDescriptor)properties[propertyNamesToMoveForward[i]];
            }

            properties.Clear();

            for(int i = 0; i < propertyNamesToMoveForward.Length; i++) 
            {
                properties[propertyNamesToMoveForward[i]] = pdForward[i];
            }

            base.PostFilterProperties(properties);
        }

        protected override IComponent[] CreateToolCore(ToolboxItem tool, int x, int y, int width, int height, bool hasLocation, bool hasSize)
        {
            // Tells the toolbox item which designer is creating it before the base method creates
            // the components. OnMouseDragBegin does the same for the item selected in the toolbox.
            if(tool is ToolKitToolboxItem)
            {
                ((ToolKitToolboxItem)tool).ControlDesigner = this;
            }

            return base.CreateToolCore(tool, x, y, width, height, hasLocation, hasSize);
        }

        protected override void OnMouseDragBegin(int x, int y)
        {
            IToolboxService toolboxService = (IToolboxService)GetService(typeof(IToolboxService));

            ToolboxItem toolboxItem = null;

            if (toolboxService != null)
            {
                toolboxItem = toolboxService.GetSelectedToolboxItem();
            }

            if (toolboxItem != null && toolboxItem is ToolKitToolboxItem)
            {
                ((ToolKitToolboxItem)toolboxItem).ControlDesigner = this;
            }

            base.OnMouseDragBegin(x, y);
        }

        protected override void OnDragDrop(DragEventArgs de)
        {
            _dragging = false;

            if(_dragDropComponentsService.DragComponents != null)
            {
                foreach(IComponent dragComponent in _dragDropComponentsService.DragComponents)
                {
                    // A single row among the dragged components sends the whole drop to AddRows,
                    // and the base drop handling is skipped.
                    if(dragComponent is IParameterGroupRow)
                    {
                        AddRows(de);
                        return;
                    }
                }
            }

            base.OnDragDrop(de);
        }

        private void AddRows(DragEventArgs de)
        {
            IDesignerHost host = (IDesignerHost)GetService(typeof(IDesignerHost));

            // The drop point arrives in screen coordinates and is converted to the panel's client
            // coordinates to place the group.
            Point pos = Control.PointToClient(new Point(de.X, de.Y));

            // The group is created in design mode, registered with the host and added to the panel
            // before the loop. It therefore exists even when no item matches either branch below.
            var grp = new ParameterGroupDescriptor().CreateControl(true, null, null) as ParameterGroup.ParameterGroup;
            host.Container.Add(grp);
            grp.Location = pos;
            AddControl(grp);

            foreach (Control item in _dragDropComponentsService.DragComponents)
            {
                // Copy needs Ctrl alone and move needs no keys, and both need the allowed effect
                // to be exactly Copy together with Move. For example, KeyState 8 copies, 0 moves,
                // and 12 leaves the item where it was.
                if (de.AllowedEffect == (DragDropEffects.Copy | DragDropEffects.Move)
                    && de.KeyState == CtrlKeyState)
                {
                    // Copy round-trips the item through the designer's component serialization
                    // service. The store is closed before it is deserialized, and the new controls
                    // go into the group while the original stays in place.
                    var serializationService = (ComponentSerializationService)GetService(typeof(ComponentSerializationService));
                    SerializationStore store = serializationService.CreateStore();

                    serializationService.Serialize(store, item);   // Copy Control
                    store.Close();
                    foreach (Control ctrl in serializationService.Deserialize(store))
                    {
                        Control.Container.Add(ctrl);
                        grp.AddControl(ctrl);
                    }
                }
                else if (de.AllowedEffect == (DragDropEffects.Copy | DragDropEffects.Move)
                    && de.KeyState == NoKeyState)
                {
                    // Move detaches the item from its current container and parent control, then
                    // registers it with the group's container and adds it to the group.
                    item.Container.Remove(item);  
                    item.Parent.Controls.Remove(item);
                    grp.Container.Add(item);
                    grp.AddControl(item);
                }
            }
        }

        protected override void OnDragEnter(DragEventArgs de)
        {
            _dragging = true;
            base.OnDragEnter(de);
        }

        protected override void OnDragLeave(EventArgs e)
        {
            _dragging = false;
            base.OnDragLeave(e);
        }

        private void AddControl(Control control)
        {
            _dragging = false;
            Control.Container.Add(control);
            Control.Controls.Add(control);

            var selection = (ISelectionService)GetService(typeof(ISelectionService));
            selection.SetSelectedComponents(new IComponent[]{control});
        }

        public override bool CanParent(Control control)
        {
            // A parameter group row is refused outside a drag; in every other case the base
            // designer decides.
            if (control is IParameterGroupRow && !_dragging)
                return false;

            return base.CanParent(control);
        }

        public override DesignerActionListCollection ActionLists
        {
            get
            {
                if (_actionLists == null)
                {
                    _actionLists = new DesignerActionListCollection();
                    _actionLists.Add(new SwitchablePanelActionList(Component));
                }
                return _actionLists;
            }
        }
    }

    class SwitchablePanelActionList : ParameterNameShareableDesignerActionList
    {
        private SwitchablePanelView _switchablePanelView;

        public SwitchablePanelActionList(IComponent component) : base(component)
        {
            // Cast with as, so a component that is not a SwitchablePanelView leaves the field
            // null.
            _switchablePanelView = component as SwitchablePanelView;
        }
        
        [System.ComponentModel.Editor(typeof(SwitchablePanelEditor), typeof(UITypeEditor))]
        public SwitchablePanel ActivePanel
        {
            get
            {
                return _switchablePanelView.ActivePanel;
            }
            set
            {
                _switchablePanelView.ActivePanel = value;
            }
        }

        [System.ComponentModel.Editor(typeof(SwitchablePanelEditor), typeof(UITypeEditor))]
        public SwitchablePanel DefaultPanel
        {
            get
            {
                return _switchablePanelView.DefaultPanel;
            }
            set
            {
                _switchablePanelView.DefaultPanel = value;
            }
        }

        public override DesignerActionItemCollection GetSortedActionItems()
        {
            // Property and method items refer to members by name, so these strings must match the
            // property names of this list and the method names EditPanelMapping and ShareControl.
            return new DesignerActionItemCollection
            {
                new DesignerActionPropertyItem("ParameterName", "Parameter Name", "Data"),
                new DesignerActionPropertyItem("ActivePanel", "Active Panel"),
                new DesignerActionMethodItem(this, "EditPanelMapping", "Parameter Value - Panel Mapping..."),
                new DesignerActionPropertyItem("DefaultPanel", "Default Panel"),
                new DesignerActionMethodItem(this, "ShareControl", "Sharing...")
            };
        }

        [System.ComponentModel.Editor(typeof(FilteredParameterDescriptorEditor), typeof(UITypeEditor))]
        public Obtanix.Sid.Descriptors.ParameterName ParameterName
        {
            get
            {
                return _switchablePanelView.ParameterName;
            }
            set
            {
                _switchablePanelView.ParameterName = value;
            }
        }

        public void EditPanelMapping()
        {
            // The current parameter's DisplayName is read, so ParameterName must be set before the
            // editor opens.
            SwitchablePanelMappingEditorViewModel editor = new SwitchablePanelMappingEditorViewModel(new SwitchablePanelMappingEditorView(), (IUserInteraction)_switchablePanelView.GetService(typeof(IUserInteraction)), _switchablePanelView.PanelMapping, _switchablePanelView, _switchablePanelView.ParameterName.DisplayName);

            var pair = editor.ShowDialog();
            // The edited mapping is written back only when the dialog is approved; otherwise the
            // view keeps its old mapping.
            if (pair.Approved)
            {
                _switchablePanelView.PanelMapping = editor.PanelMapping;
            }
        }
    }
}
