/*
 * Design-time support for the round gauge panel control. On initialization the designer turns off
 * drag-and-drop. It trims and reorders the property grid to a fixed list and supplies a smart-tag
 * action list. PostFilterProperties rebuilds the property dictionary so that only the listed names
 * remain, in list order, with Enumeration appended when the panel has a dynamic property. The
 * nested action list forwards each of its properties straight to the RoundGaugePanel it was
 * created for, so edits in the smart-tag panel change the control itself, and it adds a sharing
 * command.
 */
namespace Obtanix.ToolKit.Tool
{
    using Localize;
    using Sid.Descriptors;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.Design;
    using System.Drawing.Design;
    using ColorRepresentations;

    internal class RoundGaugePanelDesigner : ShareableControlDesigner
    {
        public override void Initialize(IComponent component)
        {
            // Base initialization runs first; then drag-and-drop is disabled so the gauge does not
            // act as a drop target in the designer.
            base.Initialize(component);
            EnableDragDrop(false);
        }

        protected override void PostFilterProperties(IDictionary properties)
        {
            // The order of this array is the order the property grid shows; any panel property not
            // named here is removed from the grid.
            string[] orderedPropertyFilter = new string[] 
            { 
                "Identifier", "Location", "Units", 
                "MinimumValue", "MaximumValue", "Multiplier", "SweepColor",
                "NumberFormat", "ParameterName", "DeviceName", "NeedleColor", 
                "ForegroundColor", "FaceFill", "ShowBorder"
            };

            List<string> propertyList = new List<string>();
            propertyList.AddRange(orderedPropertyFilter);

            // Enumeration is offered only when the panel reports a dynamic property; otherwise it
            // is hidden along with every other unlisted property.
            if (((RoundGaugePanel)Control).HasDynamicProperty)
            {
                propertyList.Add("Enumeration");
            }

            // Descriptors are copied out before Clear, because clearing the dictionary first would
            // lose them; the second loop reinserts them in list order.
            PropertyDescriptor[] objs = new PropertyDescriptor[propertyList.Count];
            for (int i = 0; i < propertyList.Count; i++)
            {
                objs[i] = (PropertyDescriptor)properties[propertyList[i]];
            }

            properties.Clear();

            for (int i = 0; i < propertyList.Count; i++)
            {
                properties[propertyList[i]] = objs[i];
            }

            // The base call runs last, on the already trimmed dictionary.
            base.PostFilterProperties(properties);
        }

        /// <summary>
        /// Created on the first request and then reused, so the designer builds a single action
        /// list.
        /// </summary>
        private DesignerActionListCollection _actionLists;

        public override DesignerActionListCollection ActionLists
        {
            get
            {
                if (_actionLists == null)
                {
                    _actionLists = new DesignerActionListCollection();
                    _actionLists.Add(new RoundGaugePanelActionList(Component));
                }
                return _actionLists;
            }
        }

        /// <summary>
        /// Smart-tag action list for the gauge; every property here reads and writes the panel
        /// instance captured in the constructor.
        /// </summary>
        private class RoundGaugePanelActionList : ParameterNameShareableDesignerActionList
        {
            // Fields...
            private RoundGaugePanel _roundGaugePanel;

            // Constructors...
            public RoundGaugePanelActionList(IComponent component) : base (component) 
            {
                // The as cast yields null if the component is not a RoundGaugePanel, and every
                // member below dereferences this field.
                _roundGaugePanel = component as RoundGaugePanel;
            }

            // Methods...
            public override DesignerActionItemCollection GetSortedActionItems()
            {
                DesignerActionItemCollection items = new DesignerActionItemCollection();
                // The Identifier entry is offered only when the identifier has no localization
                // index; localized identifiers are left out of the smart tag.
                if (string.IsNullOrEmpty(_roundGaugePanel.Identifier.LocalizationIndex))
                {
                    items.Add(new DesignerActionPropertyItem("Identifier",
                                            "Identifier", "Appearance"));
                }

                items.Add(new DesignerActionPropertyItem("MinimumValue",
                                        "Minimum Value", "Data"));
                items.Add(new DesignerActionPropertyItem("MaximumValue",
                                        "Maximum Value", "Data"));
                items.Add(new DesignerActionPropertyItem("Multiplier",
                                        "Multiplier", "Data"));
                items.Add(new DesignerActionPropertyItem("ParameterName",
                                        "Parameter Name", "Data"));
                items.Add(new DesignerActionPropertyItem("SweepColor",
                                        "Sweep Color", "Appearance"));
                items.Add(new DesignerActionPropertyItem("NeedleColor",
                                        "Needle Color", "Appearance"));
                // The last argument is the display text; ShareControl is not declared in this
                // nested class, so the designer resolves it through the base action list.
                items.Add(new DesignerActionMethodItem(this as DesignerActionList,
                                        "ShareControl", "Sharing..."));
                

                return items;
            }

            /// <summary>
            /// The Editor attribute makes the smart tag open the filtered parameter picker instead
            /// of plain text entry.
            /// </summary>
            [Editor(typeof(FilteredParameterDescriptorEditor), typeof(UITypeEditor))]
            public ParameterName ParameterName
            {
                get { return _roundGaugePanel.ParameterName; }
                set { _roundGaugePanel.ParameterName = value; }
            }

            public string Identifier
            {
                get { return _roundGaugePanel.Identifier.ToString(); }
                // Exposed as a string; setting it wraps the text in a new LocalizedString,
                // replacing the previous identifier object.
                set { _roundGaugePanel.Identifier = new LocalizedString(value); }
            }

            public float MinimumValue
            {
                get { return _roundGaugePanel.MinimumValue; }
                set { _roundGaugePanel.MinimumValue = value; }
            }

            public float MaximumValue
            {
                get { return _roundGaugePanel.MaximumValue; }
                set { _roundGaugePanel.MaximumValue = value; }
            }

            public float Multiplier
            {
                get { return _roundGaugePanel.Multiplier; }
                set { _roundGaugePanel.Multiplier = value; }
            }

            public SerializableColor SweepColor
            {
                get { return _roundGaugePanel.SweepColor; }
                set { _roundGaugePanel.SweepColor = value; }
            }

            public SerializableColor NeedleColor
            {
                get { return _roundGaugePanel.NeedleColor; }
                set { _roundGaugePanel.NeedleColor = value; }
            }
        }

    }
}
