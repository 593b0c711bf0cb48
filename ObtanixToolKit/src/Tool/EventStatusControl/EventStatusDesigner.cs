/*
 * Design-time behaviour for the EventStatus control. Initialization turns off drag and drop, and
 * the property grid is cut down to a fixed, ordered set of properties. The sharing indicator is
 * placed near the bottom-left corner. A smart-tag panel, created once and cached, offers the
 * parameter name, with a filtered editor, and a sharing action.
 */
using System.Collections;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using System.ComponentModel;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.Tool.EventStatusControl
{
	class EventStatusDesigner : ShareableControlDesigner
	{
		private DesignerActionListCollection _actionLists;

		public EventStatusDesigner()
			: base()
		{
		}

		#region private classes

		/// <summary>
		/// Smart-tag list that reads and writes ParameterName straight on the designed EventStatus
		/// control.
		/// </summary>
		class EventStatusActionList : ParameterNameShareableDesignerActionList
		{
			private EventStatus _eventStatus;

			public EventStatusActionList( IComponent component )
				: base(component)
			{
				_eventStatus = component as EventStatus;
			}

			public override DesignerActionItemCollection GetSortedActionItems()
			{
				DesignerActionItemCollection actionCollection =
					new DesignerActionItemCollection 
                {
                        new DesignerActionPropertyItem("ParameterName", "Parameter Name", "Data"),
                        new DesignerActionMethodItem(this, "ShareControl", "Sharing..." ),
                };
				return actionCollection;
			}

			[EditorAttribute(typeof(FilteredParameterDescriptorEditor), typeof(UITypeEditor))]
			public ParameterName ParameterName
			{
				get { return _eventStatus.ParameterName; }
				set { _eventStatus.ParameterName = value;  }
			}

		}
		#endregion
		#region overloaded methods

		/// <summary>
		/// Called when the designer host has finished loading the designer. The
		/// base ControlDesigner implementation stores away a reference the 
		/// IComponent instance that this designer is designing. A derived class
		/// can override this to perform their own initialization after the
		/// base implementation has been called.
		/// </summary>
		/// <remarks></remarks>
		/// <param name="component"></param>
		public override void Initialize(IComponent component)
		{
			base.Initialize(component);

			EnableDragDrop(false);
		}

		protected override void PostFilterProperties(IDictionary properties)
		{
			// We want to reorder the properties list
			string[] orderedProperties = new string[] 
            {
             "Size", "Location", 
			 "ParameterName", "DeviceName",
			 "Width", "Height", "Top", "Left",
			 "CommandButtons", 
            };

			// Properties not named in the list are dropped, and names that have no descriptor are
			// skipped when the dictionary is refilled in this order.
			PropertyDescriptor[] newProperties = new PropertyDescriptor[orderedProperties.Length];
			for (int i = 0; i < orderedProperties.Length; i++)
			{
				newProperties[i] = (PropertyDescriptor)properties[orderedProperties[i]];
			}

			properties.Clear();

			for (int i = 0; i < orderedProperties.Length; i++)
			{
				if (newProperties[i] != null)
					properties[orderedProperties[i]] = newProperties[i];
			}

			base.PostFilterProperties(properties);
		}
		
		

		protected override Point SharingIndicatorPoint
		{
			get
			{
				Rectangle clientRectangle = Control.ClientRectangle;
				// For example, a client rectangle at X 0 with Bottom 100 places the indicator at
				// (1, 83).
				return new Point(clientRectangle.X + 1, clientRectangle.Bottom - 17);
			}
		}

		public override DesignerActionListCollection ActionLists
		{
			get
			{
				// The list is built on first request and reused afterwards.
				if (_actionLists == null)
				{
					_actionLists = new DesignerActionListCollection();
					_actionLists.Add(new EventStatusActionList(Component));
				}
				return _actionLists;
			}
		}
		#endregion
	}
}
