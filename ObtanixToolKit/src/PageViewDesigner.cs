/*
 * Forms designer for a page view that limits what can be dropped onto the current page and groups
 * dragged parameter rows. Drag start and end from the BehaviorService are mirrored into a shared
 * DragDropComponentsService, so OnDragDrop can see which components are being dragged. If any of
 * them is a parameter group row, AddRows builds a new ParameterGroup at the drop point and moves
 * or copies the rows into it. The AllowDragDrop overloads check the selected or dragged toolbox
 * item against the current page, and their result drives the cursor, the drag effect and drop
 * cancellation.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using System.Windows.Forms.Design.Behavior;
using System.ComponentModel.Design.Serialization;
using System.Windows.Forms;
using System.ComponentModel.Design;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.EnumerationView;
using Obtanix.ToolKit.Tool.NumericView;
using Obtanix.ToolKit.Tool.ParameterGroup;
using Obtanix.ToolKit.Tool.XYChart;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKit.WpfUtility;

namespace Obtanix.ToolKit
{
	public class PageViewDesigner : DocumentDesigner
	{
		/// <summary>
		/// Compared for equality in AddRows, so Ctrl combined with any other key or button state
		/// does not count as Ctrl.
		/// </summary>
		private const int CtrlKeyState = 8;
		private const int NoKeyState = 0;
		private DragDropComponentsService _dragDropComponentsService;
		private bool _dragging;

		public override void Initialize(IComponent component)
		{
			base.Initialize(component);
			// Subscribing here lets the designer learn which components a behavior-driven drag
			// carries.
			var behaviorService = (BehaviorService)GetService(typeof(BehaviorService));
			behaviorService.BeginDrag += BehaviorServiceBeginDrag;
			behaviorService.EndDrag += BehaviorServiceEndDrag;
			_dragDropComponentsService = (DragDropComponentsService)GetService(typeof(DragDropComponentsService));
		}

		private void BehaviorServiceEndDrag(object sender, BehaviorDragDropEventArgs e)
		{
			// Cleared at drag end so a later drop is not treated as a drag of these components.
			_dragDropComponentsService.DragComponents = null;
		}

		public void BehaviorServiceBeginDrag(object sender, BehaviorDragDropEventArgs e)
		{
			_dragDropComponentsService.DragComponents = e.DragComponents;
		}

		protected override void PostFilterProperties(IDictionary properties)
		{
			// Order our properties
			var propertyOrder = new[] { "PageName", "VisibilityConfiguration" };
			// The dictionary is rebuilt with only these two properties, in this order, so any
			// property not listed disappears from the property grid.
			var props = new PropertyDescriptor[propertyOrder.Length];
			for (var i = 0; i < propertyOrder.Length; i++)
			{
				props[i] = (PropertyDescriptor)properties[propertyOrder[i]];
			}
			properties.Clear();
			for (var i = 0; i < propertyOrder.Length; i++)
			{
				properties[propertyOrder[i]] = props[i];
			}

			base.PostFilterProperties(properties);
		}

		protected override IComponent[] CreateToolCore(ToolboxItem tool, int x, int y, int width, int height, bool hasLocation, bool hasSize)
		{
			// Gives ToolKit toolbox items a reference to this designer before the base creates the
			// components.
			if (tool is ToolKitToolboxItem)
			{
				((ToolKitToolboxItem)tool).ControlDesigner = this;
			}
			return base.CreateToolCore(tool, x, y, width, height, hasLocation, hasSize);
		}

		protected override void OnMouseDragBegin(int x, int y)
		{
			var toolboxService = (IToolboxService)GetService(typeof(IToolboxService));
			ToolboxItem toolboxItem = null;
			if (toolboxService != null)
			{
				toolboxItem = toolboxService.GetSelectedToolboxItem();
			}
			if (toolboxItem != null && toolboxItem is ToolKitToolboxItem)
			{
				((ToolKitToolboxItem)toolboxItem).ControlDesigner = this;
			}

			var selectionService = (ISelectionService)GetService(typeof(ISelectionService));
			if (selectionService != null)
			{
				// The selection is emptied before the base handles the drag start.
				selectionService.SetSelectedComponents(new Control[] { });
			}

			base.OnMouseDragBegin(x, y);
		}

		protected override void OnMouseDragEnd(bool cancel)
		{
			// The caller's cancel flag is kept, and a drop onto a page that cannot parent the
			// selected toolbox item is always cancelled.
			cancel = cancel || !AllowDragDrop();
			base.OnMouseDragEnd(cancel);
		}

		protected override void OnDragDrop(DragEventArgs de)
		{
			_dragging = false;
			// Only a behavior drag fills DragComponents. A single parameter group row among them
			// sends the whole set to AddRows and skips the base drop.
			if (_dragDropComponentsService.DragComponents != null)
			{
				foreach (var controlObject in _dragDropComponentsService.DragComponents)
				{
					var control = (Component)controlObject;
					if (control is IParameterGroupRow)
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
			var point = Control.PointToClient(new Point(de.X, de.Y));

			// The new group is added to the container, placed at the drop point converted to page
			// client coordinates, and added to the page before any rows are placed in it.
			var parameterGroup = new ParameterGroupDescriptor().CreateControl(true, null, null) as ParameterGroup;
			host.Container.Add(parameterGroup);
			parameterGroup.Location = point;
			AddControl(parameterGroup);
			foreach (Control control in _dragDropComponentsService.DragComponents)
			{
				// Ctrl with copy and move allowed duplicates each row by serializing and
				// deserializing it, while no key moves the row out of its old parent. Any other
				// key state leaves the row where it is, but the new group has already been
				// created.
				if (de.AllowedEffect == (DragDropEffects.Copy | DragDropEffects.Move) &&
					de.KeyState == CtrlKeyState)
				{
					var serializer = (ComponentSerializationService)GetService(typeof(ComponentSerializationService));
					var store = serializer.CreateStore();
					serializer.Serialize(store, control);
					store.Close();
					{
						foreach (Control newControl in serializer.Deserialize(store))
						{
							Control.Container.Add(newControl);
							parameterGroup.AddControl(newControl);
						}
					}
				}
				else if (de.AllowedEffect == (DragDropEffects.Copy | DragDropEffects.Move) &&
						 de.KeyState == NoKeyState)
				{
					//Remove from the host where dropped
					control.Container.Remove(control);
					control.Parent.Controls.Remove(control);
					//Add to host just created
					parameterGroup.Container.Add(control);
					parameterGroup.AddControl(control);
				}
			}
		}

		protected override void OnDragEnter(DragEventArgs de)
		{
			_dragging = true;
			base.OnDragEnter(de);
			// This only narrows the effect the base chose: a refused toolbox item turns it into
			// None, and otherwise every allowed effect is offered.
			if (de.Effect != DragDropEffects.None)
			{
				de.Effect = AllowDragDrop(de.Data) ? de.AllowedEffect : DragDropEffects.None;
			}
		}

		protected override void OnSetCursor()
		{
			// Shows the no-entry cursor whenever the selected toolbox item cannot be parented by
			// the current page.
			if (!AllowDragDrop())
			{
				Cursor.Current = Cursors.No;
				return;
			}
			base.OnSetCursor();
		}

		private bool AllowDragDrop()
		{
			var toolboxService = (IToolboxService)GetService(typeof(IToolboxService));
			// With no toolbox service or no ToolKit item selected, the item is null and dropping
			// is allowed.
			return AllowDragDrop(toolboxService == null ? null : toolboxService.GetSelectedToolboxItem() as ToolKitToolboxItem);
		}

		private bool AllowDragDrop(IDataObject dataObject)
		{
			// Data that carries no ToolKit toolbox item, such as existing controls being moved, is
			// always allowed here.
			if (!dataObject.GetDataPresent(typeof(ToolKitToolboxItem)))
			{
				return true;
			}
			var toolboxItem = dataObject.GetData(typeof(ToolKitToolboxItem)) as ToolKitToolboxItem;
			return AllowDragDrop(toolboxItem);
		}

		private bool AllowDragDrop(ToolKitToolboxItem toolboxItem)
		{
			if (toolboxItem == null)
			{
				return true;
			}

			var pageView = Control as PageView;
			// A ToolKit item is refused when there is no page view, it is disposed or it has no
			// current page. Otherwise the page decides by the item's type name.
			if (pageView == null || pageView.IsDisposed || pageView.CurrentPage == null)
			{
				return false;
			}

			return pageView.CurrentPage.CanParent(toolboxItem.TypeName);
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
			((ISelectionService)GetService(typeof(ISelectionService))).SetSelectedComponents(new IComponent[] { control });
		}

		public override bool CanParent(Control control)
		{
			var toolDocument = ((IToolDocumentProvider)GetService(typeof(IToolDocumentProvider))).ToolDocument;

			var elementHost = control as ElementHost;
			// Hosted WPF content is accepted when its view model is an XY chart model or one of
			// the three listed models, and any other element host is refused.
			if (elementHost != null && !((elementHost.Child as System.Windows.FrameworkElement)?.DataContext is XYChartViewModel))
			{
				var xaml = (IComponent)((System.Windows.FrameworkElement)elementHost.Child).DataContext;
				if (xaml is ToolPropertiesPanelViewModel ||
					xaml is NumericViewViewModel ||
					xaml is EnumerationViewViewModel)
				{
					//Allow
				}
				else
				{
					return false;
				}
			}

			// Every control must also be accepted by the current page for the Node in its Tag.
			// Parameter group rows are accepted only while a drag is over this designer.
			if (!((PageView)Control).CurrentPage.CanParent((Node)control.Tag) ||
				control is IParameterGroupRow && _dragging == false)
			{
				return false;
			}
			return base.CanParent(control);
		}

		public override GlyphCollection GetGlyphs(GlyphSelectionType selectionType)
		{
			//Causes selection manager to not draw anything.
			// This prevents the selection border from rendering.
			return null;
		}
	}
}
