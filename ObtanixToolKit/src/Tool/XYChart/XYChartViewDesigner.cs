/*
 * Gives the XYChartViewModel component a design-time property grid limited to a fixed list of 44
 * model properties, and a smart-tag panel for its title and axis settings. The static constructor
 * builds the name list once. PostFilterProperties then cuts every property dictionary down to that
 * list. ActionLists lazily creates one FunctionActionList, whose wrapper properties read the model
 * directly and send edits through SetProperty. Its GetSortedActionItems decides which of those
 * wrappers appear and in what order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Design;
using Obtanix.ToolKit.Gradients;
using Obtanix.ToolKit.LineStyles;
using Obtanix.Localize;
using System.ComponentModel.Design;

namespace Obtanix.ToolKit.Tool.XYChart
{
    internal class XYChartViewDesigner : ShareableControlDesigner
    {
        /// <summary>
        /// Runs once per type, before the first designer is created, so every instance shares the
        /// same name array.
        /// </summary>
        static XYChartViewDesigner()
        {
            // This instance exists only so the lambdas below have a target to point at; nothing
            // keeps it after the constructor ends.
            XYChartViewModel vm = new XYChartViewModel();
            // The order here is the order in which PostFilterProperties puts descriptors back. A
            // model property missing from this array does not appear in the property grid.
            _propertyNames = new String[]{
                                            BindingHelper.Name(() => vm.Width),
                                            BindingHelper.Name(() => vm.Height),
                                            BindingHelper.Name(() => vm.Top),
                                            BindingHelper.Name(() => vm.Left),
                                            BindingHelper.Name(() => vm.Location),
                                            BindingHelper.Name(() => vm.Size),
                                            BindingHelper.Name(() => vm.BorderFill),
                                            BindingHelper.Name(() => vm.BorderThickness),
                                            BindingHelper.Name(() => vm.BackgroundFill),
                                            BindingHelper.Name(() => vm.Title),
                                            BindingHelper.Name(() => vm.TitleColor),
                                            BindingHelper.Name(() => vm.TitleSize),
                                            BindingHelper.Name(() => vm.HorizontalAxisTitle),
                                            BindingHelper.Name(() => vm.VerticalAxisTitle),
                                            BindingHelper.Name(() => vm.HorizontalAxisMin),
                                            BindingHelper.Name(() => vm.HorizontalAxisMax),
                                            BindingHelper.Name(() => vm.VerticalAxisMin),
                                            BindingHelper.Name(() => vm.VerticalAxisMax),
                                            BindingHelper.Name(() => vm.HorizontalAxisColor),
                                            BindingHelper.Name(() => vm.HorizontalAxisMarkerLength),
                                            BindingHelper.Name(() => vm.HorizontalAxisMarkerThickness),
                                            BindingHelper.Name(() => vm.VerticalAxisColor),
                                            BindingHelper.Name(() => vm.VerticalAxisMarkerLength),
                                            BindingHelper.Name(() => vm.VerticalAxisMarkerThickness),
                                            BindingHelper.Name(() => vm.HorizontalAxisInterval),
                                            BindingHelper.Name(() => vm.VerticalAxisInterval),
                                            BindingHelper.Name(() => vm.HorizontalAxisNumberFormat),
                                            BindingHelper.Name(() => vm.ShowHorizontalAxisLine),
                                            BindingHelper.Name(() => vm.VerticalAxisNumberFormat),
                                            BindingHelper.Name(() => vm.ShowVerticalAxisLine),
                                            BindingHelper.Name(() => vm.HorizontalAxisTextSize),
                                            BindingHelper.Name(() => vm.VerticalAxisTextSize),
                                            BindingHelper.Name(() => vm.GridBackgroundFill),
                                            BindingHelper.Name(() => vm.GridLineColor),
                                            BindingHelper.Name(() => vm.GridLineThickness),
                                            BindingHelper.Name(() => vm.GridLineStyle),
                                            BindingHelper.Name(() => vm.GridBorderThickness),
                                            BindingHelper.Name(() => vm.GridBorderColor),
                                            BindingHelper.Name(() => vm.GridBorderStyle),
                                            BindingHelper.Name(() => vm.LegendPosition),
                                            BindingHelper.Name(() => vm.LegendTextColor),
                                            BindingHelper.Name(() => vm.LegendBorderColor),
                                            BindingHelper.Name(() => vm.LegendBackgroundFill),
                                            BindingHelper.Name(() => vm.LegendTextSize)
            };
        }
        /// <summary>
        /// Stays null until the ActionLists getter first runs, and after that holds the same
        /// collection for the life of this designer.
        /// </summary>
        private DesignerActionListCollection _actionLists;
        /// <summary>
        /// Shared by all instances and written only by the static constructor, so
        /// PostFilterProperties copies it rather than changing it.
        /// </summary>
        private static string[] _propertyNames;

        #region Ctor

        /// <summary>
        /// Holds no setup; the per-component work happens in Initialize once the component is
        /// known.
        /// </summary>
        public XYChartViewDesigner()
		{
		
		}

		#endregion

		#region Methods

        public override void Initialize(IComponent component)
        {
            base.Initialize(component);
            // Called after base.Initialize so the base designer's setup for the component is
            // already done when drag-and-drop is switched off.
            EnableDragDrop(false);
        }
		protected override void PostFilterProperties(IDictionary properties)
		{
			// A local copy, so the shared static array is never changed by this method.
			List<string> names = new List<string>(_propertyNames);

			// Some designers modify property descriptors, we want to make sure the instances we store are the properties that are being used
			// by this object.
			bool addInAssigned = LocalizationProvider.AddInAssigned;
			// The descriptors are read out before Clear because clearing the dictionary would drop
			// the only references to them. For example, 60 incoming entries end up as the 44
			// listed names.
			PropertyDescriptor[] oldDescriptors = new PropertyDescriptor[names.Count];
			for (int index = 0; index < names.Count; ++index)
			{
				// The lookup is by property name. The stored descriptor is whatever earlier
				// filtering left under that key, not a freshly built one.
				oldDescriptors[index] = (PropertyDescriptor)properties[names[index]];
			}

			//  Remove all properties.
			properties.Clear();

			//  Replace the remaining properties
			for (int index = 0; index < names.Count; ++index)
			{
				// Re-adds each captured descriptor under its original key, in array order, so only
				// the listed names survive.
				properties[names[index]] = oldDescriptors[index];
			}

			// The base call comes last, so it only sees the reduced set of properties.
			base.PostFilterProperties(properties);
		}

		/// <summary>
		/// Built on first access and then reused, so repeated smart-tag openings do not create new
		/// action lists.
		/// </summary>
		public override DesignerActionListCollection ActionLists
		{
			get
			{
				if (_actionLists == null)
				{
					_actionLists = new DesignerActionListCollection();
					// Passes the designed component on, and FunctionActionList casts it to the
					// model type.
					_actionLists.Add(new FunctionActionList(Component));
				}
				return _actionLists;
			}
		}

		#endregion
        

        #region Nested Classes

		/// <summary>
		/// The smart-tag panel for the chart. Each DesignerActionPropertyItem it creates is looked
		/// up by name among this class's own public properties, so those names must match the model
		/// names that BindingHelper.Name returns.
		/// </summary>
		private class FunctionActionList : DesignerActionListEx
		{

			#region Private Members

			private XYChartViewModel _vm;

			#endregion

			#region Ctor

			public FunctionActionList(IComponent component)
				: base(component)
			{
				// The cast yields null for any other component type, and every member below
				// dereferences _vm, so the component must be an XYChartViewModel.
				_vm = component as XYChartViewModel;
			}

			#endregion

			#region Methods

			#region Public Methods

            /// <summary>
            /// Builds a fixed layout: a title header, then a horizontal-axis group (title, min,
            /// max, interval), then a vertical-axis group in the same shape, and finally the
            /// sharing items. The title entries appear only when their LocalizationIndex is null or
            /// empty.
            /// </summary>
            public override DesignerActionItemCollection GetSortedActionItems()
			{
                string nativePropertyName = BindingHelper.Name(() => _vm.Title);
                DesignerActionItemCollection items = new DesignerActionItemCollection();
                items.Add(new DesignerActionHeaderItem(GetCategory(nativePropertyName)));
                // With an index of "" or null the editable title item is added. With any non-empty
                // index only the header above it remains.
                if (String.IsNullOrEmpty(_vm.Title.LocalizationIndex))
                    items.Add(new DesignerActionPropertyItem(nativePropertyName, GetDisplayText(nativePropertyName), GetCategory(nativePropertyName), GetDescription(nativePropertyName)));
                
                //- HorizontalAxisMin................
                nativePropertyName = BindingHelper.Name(() => _vm.HorizontalAxisMin);
                // The group header takes the category of HorizontalAxisMin, not of the axis title,
                // so the header still appears when the title item is left out.
                items.Add(new DesignerActionHeaderItem(GetCategory(nativePropertyName)));
                //- HorizontalAxisTitle.
                if (String.IsNullOrEmpty(_vm.HorizontalAxisTitle.LocalizationIndex))
                {
                    nativePropertyName = BindingHelper.Name(() => _vm.HorizontalAxisTitle);
                    items.Add(new DesignerActionPropertyItem(nativePropertyName, GetDisplayText(nativePropertyName), GetCategory(nativePropertyName), GetDescription(nativePropertyName)));
                }
                //- HorizontalAxisMin.
                nativePropertyName = BindingHelper.Name(() => _vm.HorizontalAxisMin);
                // Min, max and interval are added without conditions, so every horizontal group
                // always holds at least these three items.
                items.Add(new DesignerActionPropertyItem(nativePropertyName, GetDisplayText(nativePropertyName), GetCategory(nativePropertyName), GetDescription(nativePropertyName)));
                //- HorizontalAxisMax.
                nativePropertyName = BindingHelper.Name(() => _vm.HorizontalAxisMax);
                items.Add(new DesignerActionPropertyItem(nativePropertyName, GetDisplayText(nativePropertyName), GetCategory(nativePropertyName), GetDescription(nativePropertyName)));
                //- HorizontalAxisInterval.
                nativePropertyName = BindingHelper.Name(() => _vm.HorizontalAxisInterval);
                items.Add(new DesignerActionPropertyItem(nativePropertyName, GetDisplayText(nativePropertyName), GetCategory(nativePropertyName), GetDescription(nativePropertyName)));
                //- VerticalAxisMin................
                nativePropertyName = BindingHelper.Name(() => _vm.VerticalAxisMin);
                // Mirrors the horizontal group: the header comes from VerticalAxisMin's category,
                // so it is present even when VerticalAxisTitle is skipped.
                items.Add(new DesignerActionHeaderItem(GetCategory(nativePropertyName)));
                //- VerticalAxisTitle.
                if (String.IsNullOrEmpty(_vm.VerticalAxisTitle.LocalizationIndex))
                {
                    nativePropertyName = BindingHelper.Name(() => _vm.VerticalAxisTitle);
                    items.Add(new DesignerActionPropertyItem(nativePropertyName, GetDisplayText(nativePropertyName), GetCategory(nativePropertyName), GetDescription(nativePropertyName)));
                }
                //- VerticalAxisMin.
                nativePropertyName = BindingHelper.Name(() => _vm.VerticalAxisMin);
                items.Add(new DesignerActionPropertyItem(nativePropertyName, GetDisplayText(nativePropertyName), GetCategory(nativePropertyName), GetDescription(nativePropertyName)));
                //- VerticalAxisMax.
                nativePropertyName = BindingHelper.Name(() => _vm.VerticalAxisMax);
                items.Add(new DesignerActionPropertyItem(nativePropertyName, GetDisplayText(nativePropertyName), GetCategory(nativePropertyName), GetDescription(nativePropertyName)));
                //- VerticalAxisInterval.
                nativePropertyName = BindingHelper.Name(() => _vm.VerticalAxisInterval);
                items.Add(new DesignerActionPropertyItem(nativePropertyName, GetDisplayText(nativePropertyName), GetCategory(nativePropertyName), GetDescription(nativePropertyName)));

                //- Others....
             
                AddSharingItem(items);
                // The sharing items come from the base class and always sit after both axis
                // groups.
                return items;
			}

			#endregion

			#endregion

			#region Properties

			/// <summary>
			/// Shown as plain text: the getter uses ToString, and the setter wraps the edited text
			/// in a new LocalizedString, which replaces the model's whole title object.
			/// </summary>
			public String Title
			{
				get { return _vm.Title.ToString(); }
				set { SetProperty(() => _vm.Title, new LocalizedString(value)); }
			}

            /// <summary>
            /// Unlike Title, this passes the LocalizedString through unchanged in both directions.
            /// </summary>
            public LocalizedString HorizontalAxisTitle
            {
                get { return _vm.HorizontalAxisTitle; }
                set { SetProperty(() => _vm.HorizontalAxisTitle, value); }
            }

            public double HorizontalAxisMin
            {
                get { return _vm.HorizontalAxisMin; }
                // Edits go through SetProperty with a lambda naming the model property rather than
                // assigning _vm directly; each setter below follows the same pattern.
                set { SetProperty(() => _vm.HorizontalAxisMin, value); }
            }

            public double HorizontalAxisMax
            {
                get { return _vm.HorizontalAxisMax; }
                set { SetProperty(() => _vm.HorizontalAxisMax, value); }
            }

            public double HorizontalAxisInterval
            {
                get { return _vm.HorizontalAxisInterval; }
                // The value is handed over as entered, and no check against the min and max
                // setters is made here.
                set { SetProperty(() => _vm.HorizontalAxisInterval, value); }
            }
            /// <summary>
            /// Handled the same way as HorizontalAxisTitle, and offered only when its
            /// LocalizationIndex is null or empty.
            /// </summary>
            public LocalizedString VerticalAxisTitle
            {
                get { return _vm.VerticalAxisTitle; }
                set { SetProperty(() => _vm.VerticalAxisTitle, value); }
            }

            public double VerticalAxisMin
            {
                get { return _vm.VerticalAxisMin; }
                set { SetProperty(() => _vm.VerticalAxisMin, value); }
            }

            public double VerticalAxisMax
            {
                get { return _vm.VerticalAxisMax; }
                set { SetProperty(() => _vm.VerticalAxisMax, value); }
            }

            /// <summary>
            /// Last wrapper in the vertical group; its name matches the item added last before the
            /// sharing items.
            /// </summary>
            public double VerticalAxisInterval
            {
                get { return _vm.VerticalAxisInterval; }
                set { SetProperty(() => _vm.VerticalAxisInterval, value); }
            }
			#endregion

		}

        #endregion
        
    }
}
