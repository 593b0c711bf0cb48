/*
 * Designer for the momentary button control that trims and orders its property grid and supplies a
 * smart-tag panel. PostFilterProperties rebuilds the property dictionary so only a fixed list of
 * names remains, added back in list order. The action list collection is created once on first
 * access. It holds a nested action list whose properties forward reads and writes straight to the
 * button, so smart-tag edits land on the control itself.
 */
namespace Obtanix.ToolKit.Tool
{
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.Design;
    using System.Drawing;
    using System.Drawing.Design;
    using System.Windows.Forms;
    using System.Windows.Forms.Design;

    using Obtanix.ToolKit.ColorRepresentations;
    using Obtanix.ToolKit.Fonts;
    using Obtanix.ToolKit.Tool;

    /// <summary>
    /// Designer of the momentary button control.
    /// </summary>
    internal class MomentaryButtonDesigner
        : ShareableControlDesigner
    {
        /// <summary>
        /// Null until ActionLists is first read, then reused for the designer's lifetime.
        /// </summary>
        private DesignerActionListCollection _actionLists;

        /// <summary>
        /// Keeps only the listed properties, in this order.
        /// </summary>
        /// <param name="properties">properties of the component</param>
        protected override void PostFilterProperties(IDictionary properties)
        {
            string[] orderedNames = new string[]
            {
                "ParameterName", "DeviceName", "ButtonText", "Location", "Size", "Height", "Width",
                "Top", "Left", "FontSize", "TextColor", "ButtonColor", "Image"
            };

            // Descriptors are copied out before the dictionary is cleared, because clearing would
            // otherwise lose them.
            PropertyDescriptor[] orderedProperties = new PropertyDescriptor[orderedNames.Length];

            for (int index = 0; index < orderedNames.Length; index++)
            {
                orderedProperties[index] = (PropertyDescriptor)properties[orderedNames[index]];
            }

            // Clearing drops every property not named in orderedNames, so a new property must be
            // added to that list to stay visible in the grid.
            properties.Clear();

            for (int index = 0; index < orderedNames.Length; index++)
            {
                properties[orderedNames[index]] = orderedProperties[index];
            }

            // Base filtering runs last, on the already trimmed set.
            base.PostFilterProperties(properties);
        }

        /// <summary>
        /// Actions list.
        /// </summary>
        public override DesignerActionListCollection ActionLists
        {
            get
            {
                if (this._actionLists == null)
                {
                    this._actionLists = new DesignerActionListCollection();
                    // The action list gets the designed component, which it casts to
                    // MomentaryButton for all its accessors.
                    this._actionLists.Add(new MomentaryButtonActionList(this.Component));
                }

                return this._actionLists;
            }
        }

        private class MomentaryButtonActionList
            : ParameterNameShareableDesignerActionList
        {
            /// <summary>
            /// The button being designed; every smart-tag property below reads and writes through
            /// it.
            /// </summary>
            private MomentaryButton _momentaryButton = null;
            
            public MomentaryButtonActionList(System.ComponentModel.IComponent component)
                : base(component)
            {
                this._momentaryButton = component as MomentaryButton;
            }

            public override DesignerActionItemCollection GetSortedActionItems()
            {
                var actionItems = new DesignerActionItemCollection();

                // The text item is offered only when the text has no localization index. Editing
                // here replaces the text with a plain LocalizedString built from the typed string,
                // as the ButtonText setter shows.
                if (string.IsNullOrEmpty(this._momentaryButton.ButtonText.LocalizationIndex))
                {
                    actionItems.Add(new DesignerActionPropertyItem("ButtonText", "Button Text", "Appearance"));
                }

                actionItems.Add(new DesignerActionPropertyItem("ParameterName", "Parameter Name", "Data"));

                actionItems.Add(new DesignerActionPropertyItem("FontSize", "Font Size", "Appearance"));
                actionItems.Add(new DesignerActionPropertyItem("TextColor", "Text Color", "Appearance"));
                actionItems.Add(new DesignerActionPropertyItem("ButtonColor", "Button Color", "Appearance"));

                // Binds to a method named ShareControl, looked up by name on this action list.
                actionItems.Add(new DesignerActionMethodItem(this, "ShareControl", "Sharing..."));

                return actionItems;
            }

            /// <summary>
            /// Replaces the default grid editor for the parameter name in the smart-tag panel.
            /// </summary>
            [Editor(typeof(FilteredParameterDescriptorEditor), typeof(UITypeEditor))]
            public Obtanix.Sid.Descriptors.ParameterName ParameterName
            {
                get { return this._momentaryButton.ParameterName; }
                set { this._momentaryButton.ParameterName = value; }
            }

            [SystemColorName(KnownColor.Control)]
            public SerializableColor ButtonColor
            {
                get { return this._momentaryButton.ButtonColor; }
                set { this._momentaryButton.ButtonColor = value; }
            }

            [SystemColorName(KnownColor.ControlText)]
            public SerializableColor TextColor
            {
                get { return this._momentaryButton.TextColor; }
                set { this._momentaryButton.TextColor = value; }
            }

            public SerializableFontSize FontSize
            {
                get { return this._momentaryButton.FontSize; }
                set { this._momentaryButton.FontSize = value; }
            }

            /// <summary>
            /// Lets the button text be typed over several lines in the smart-tag panel.
            /// </summary>
            [Editor(typeof(MultilineStringEditor), typeof(UITypeEditor))]
            public string ButtonText
            {
                // Reads return the displayed text. Writes build a new LocalizedString from the
                // value alone, which leaves the button without the localization index it had.
                get { return this._momentaryButton.ButtonText.ToString(); }
                set { this._momentaryButton.ButtonText = new Obtanix.Localize.LocalizedString(value); }
            }
        }
    }
}
