using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Collections.Generic;
using System.ComponentModel.Design.Serialization;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Linq;
using Obtanix.ToolKit.Tool.EventStatusControl;
using Obtanix.DataAccess;
using System.Windows.Forms.Design.Behavior;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Designer for the BufferedEditingPanel class.
    /// </summary>
    internal class BufferedEditingPanelDesigner : ShareableParentControlDesigner
    {
        private DesignerActionListCollection _actionLists;
        private const int CtrlKeyState = 8;
        private const int NoKeyState = 0;
        private DragDropComponentsService _dragDropComponentsService;
        private bool _dragging;

        /// <summary>
        /// Initializes a new instance of the BufferedEditingPanelDesigner class.
        /// </summary>
        public BufferedEditingPanelDesigner()
        {
        }

        /// <summary>
        /// Initializes the designer with the specified component.
        /// </summary>
        /// <param name="component">The component to associate the designer with.</param>
        public override void Initialize(IComponent component)
        {
            base.Initialize(component);
            var panel = Control as BufferedEditingPanel;
            // The existing children are removed and added again. Initializing suppresses the add
            // and remove notifications that this rebuild triggers.
            panel.Initializing = true;
            var controls = new Control[panel.Controls.Count];
            panel.Controls.CopyTo(controls, 0);
            panel.Controls.Clear();

            foreach (var control in controls)
            {
                // The progress bar is left out, so it does not appear on the design surface.
                if (!panel.HiddenControls.Contains(control))
                {
                    // The Apply, Cancel and error-label controls are added back directly, without
                    // entering the design container, so they cannot be selected or edited.
                    if (panel.NonEditableControls.Contains(control))
                    {
                        panel.Controls.Add(control);
                    }
                    else
                    {
                        // All other controls join the panel's container and are shown through
                        // AddControl, so they become design-time components.
                        panel.Container.Add(control);
                        panel.AddControl(control);
                    }
                }
            }

            panel.Initializing = false;

            var behaviorService = (BehaviorService)GetService(typeof(BehaviorService));
            if (behaviorService != null)
            {
                behaviorService.BeginDrag += BehaviorServiceBeginDrag;
                behaviorService.EndDrag += BehaviorServiceEndDrag;
                // The drag components service is only fetched when a behavior service exists. If
                // it is missing, both drag handlers and OnDragDrop dereference a null field.
                _dragDropComponentsService = (DragDropComponentsService)GetService(typeof(DragDropComponentsService));
            }
        }

        private void BehaviorServiceEndDrag(object sender, BehaviorDragDropEventArgs e)
        {
            // The drag components are cleared after each drag, so a later toolbox drop does not
            // reuse them.
            _dragDropComponentsService.DragComponents = null;
        }

        /// <summary>
        /// Event handler called by the BehaviorService when a drag is about to begin.
        /// </summary>
        /// <param name="sender">The sender of this event.</param>
        /// <param name="e">The event attached to this call.</param>
        public void BehaviorServiceBeginDrag(object sender, BehaviorDragDropEventArgs e)
        {
            _dragDropComponentsService.DragComponents = e.DragComponents;
        }

        /// <summary>
        /// Adjusts the set of properties the component exposes through a TypeDescriptor.  This 
        /// method is called immediately after GetProperties is called.
        /// </summary>
        /// <param name="properties">The properties for the class of the component.</param>
        protected override void PostFilterProperties(IDictionary properties)
        {
            // Only these properties are kept in the property grid, in this order. If a name is
            // missing from the component, null is stored under it.
            string[] filters =
            {
                "Location", "Size", "Height", "Width", "Top", "Left", "Name", "Title"
            };

            PropertyDescriptor[] propInfo = new PropertyDescriptor[filters.Length];

            var i = 0;
            foreach (var filter in filters)
            {
                propInfo[i] = (PropertyDescriptor)properties[filter];

                i++;
            }

            properties.Clear();

            i = 0;
            foreach (var filter in filters)
            {
                properties[filter] = propInfo[i];
                i++;
            }

            base.PostFilterProperties(properties);
        }

        /// <summary>
        /// Override to track drag sources in the BufferedEditingPanel
        /// </summary>
        /// <param name="tool">the tool that is being dropped or pasted</param>
        /// <param name="x">the location of the mouse invoking this event</param>
        /// <param name="y">the location of the mouse invoking this event</param>
        /// <param name="width">the suggested width for a control when it is dropped</param>
        /// <param name="height">the suggested height for a control when it is dropped</param>
        /// <param name="hasLocation">true if the toolbox is telling us explicitly where to drop (some versions always say false)</param>
        /// <param name="hasSize">indicates if the createlocation and createSize are valid. Otherwise Vistual Studio won't default a size very well.</param>
        /// <returns>an array of new IComponent objects registered in the container as a result of the creation process. </returns>
        protected override IComponent[] CreateToolCore(ToolboxItem tool, int x, int y, int width, int height, bool hasLocation, bool hasSize)
        {
            // The toolbox item is told which designer created it before the base designer creates
            // the component.
            if (tool is ToolKitToolboxItem)
                (tool as ToolKitToolboxItem).ControlDesigner = this;
            return base.CreateToolCore(tool, x, y, width, height, hasLocation, hasSize);
        }

        /// <summary>Write up tool from toolbox to this form.</summary>
        /// <param name="x">The x mouse position.</param>
        /// <param name="y">The y mouse position.</param>
        protected override void OnMouseDragBegin(int x, int y)
        {
            var panel = Control as BufferedEditingPanel;
            // An invalid (nested) panel refuses toolbox drags.
            if ((panel != null) && panel.IsInvalidState)
            {
                return;
            }

            var tbox = (IToolboxService)GetService(typeof(IToolboxService));
            ToolboxItem selectedTool = null;
            if (tbox != null)
                selectedTool = tbox.GetSelectedToolboxItem();
            if (selectedTool != null)
                if (selectedTool is ToolKitToolboxItem)
                    (selectedTool as ToolKitToolboxItem).ControlDesigner = this;
            base.OnMouseDragBegin(x, y);
        }

        protected override void OnDragDrop(DragEventArgs de)
        {
            _dragging = false;
            // If any dragged component is a row, the whole drag becomes a new parameter group, and
            // the base drop handling is skipped.
            if (_dragDropComponentsService.DragComponents != null)
            {
                foreach (var item in _dragDropComponentsService.DragComponents)
                {
                    var row = item as IParameterGroupRow;
                    if (row != null)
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
            var host = (IDesignerHost)GetService(typeof(IDesignerHost));
            // The screen coordinates of the drop are turned into panel coordinates to place the
            // new group.
            var pt = (Control as BufferedEditingPanel).PointToClient(new Point(de.X, de.Y));

            var parameterGroupDescriptor = new ParameterGroupDescriptor();

            var parameterGroup = (ParameterGroup.ParameterGroup)parameterGroupDescriptor.CreateControl(true, null, null);

            host.Container.Add(parameterGroup);

            parameterGroup.Location = pt;

            AddControl(parameterGroup);

            foreach (var component in _dragDropComponentsService.DragComponents)
            {
                //Copy
                if (de.AllowedEffect == (DragDropEffects.Copy | DragDropEffects.Move) && de.KeyState == CtrlKeyState)
                {
                    var serializer = (ComponentSerializationService)GetService(typeof(ComponentSerializationService));

                    // First serialize the object into a store
                    SerializationStore serializationStore = serializer.CreateStore();
                    serializer.Serialize(serializationStore, component);
                    serializationStore.Close();

                    // Create a component from the store.  This is a copy 
                    var newComponents = serializer.Deserialize(serializationStore);

                    foreach (Control subComponent in newComponents)
                    {
                        // Copies are added to the panel's design container, and then placed inside
                        // the group.
                        Control.Container.Add(subComponent);

                        parameterGroup.AddControl(subComponent);
                    }
                }
                //Move
                else if (de.AllowedEffect == (DragDropEffects.Copy | DragDropEffects.Move) && de.KeyState == NoKeyState)
                {
                    // A move takes the component out of its old container and parent before adding
                    // it to the group's container and the group.
                    var control = component as Control;
                    control.Container.Remove(control);
                    control.Parent.Controls.Remove(control);

                    parameterGroup.Container.Add(control);
                    parameterGroup.AddControl(control);
                }
            }
        }

        protected override void OnDragEnter(DragEventArgs de)
        {
            _dragging = true;
            base.OnDragEnter(de);

            if (de.Data.GetDataPresent(typeof(ToolKitToolboxItem)))
            {
                ToolKitToolboxItem tbi = de.Data.GetData(typeof(ToolKitToolboxItem)) as ToolKitToolboxItem;
                if (tbi != null)
                {
                    if (tbi.ParameterDescriptors != null)
                    {
                        foreach (KeyValuePair<ToolParameterName, IParameterDescriptor> entry in tbi.ParameterDescriptors)
                        {
                            if (entry.Value != null)
                            {
                                // Logic manager and event status tools are refused here, matching
                                // the checks in CanParent.
                                if ((entry.Value as LogicManagerDescriptor) != null ||
                                    (entry.Value as EventStatusDescriptor) != null)
                                {
                                    de.Effect = DragDropEffects.None;
                                    return;
                                }
                            }
                        }
                    }
                }
            }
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
            var selectionService = (ISelectionService)this.GetService(typeof(ISelectionService));
            // The newly added control becomes the only selected component. This throws if no
            // selection service is available.
            selectionService.SetSelectedComponents(new IComponent[] { control });
        }

        /// <summary>
        /// Determines if the className can be a child control.
        /// </summary>
        /// <param name="control">Interested object type.</param>
        public override bool CanParent(Control control)
        {
            var panel = Control as BufferedEditingPanel;
            if ((panel != null) && panel.IsInvalidState)
            {
                return false;
            }

            // Rows can be placed here only during a drag, when OnDragDrop wraps them in a new
            // parameter group. They are never parented to the panel directly.
            if ((control as IParameterGroupRow != null) && !_dragging)
            {
                return false;
            }
            if ((control as LogicManager.LogicManager != null) || (control as EventStatus != null))
            {
                return false;
            }

            return base.CanParent(control);
        }

        /// <summary>Gets the action lists.</summary>
        /// <value>The action lists.</value>
        public override DesignerActionListCollection ActionLists
        {
            get
            {
                if (_actionLists == null)
                {
                    _actionLists = new DesignerActionListCollection();
                    _actionLists.Add(new BufferedEditingPanelActionList(this.Component));
                }
                return _actionLists;
            }
        }
    }
}
