/*
 * Supplies Windows Forms design-time support for an OfflineEditorButton: it fixes which properties
 * the designer keeps and in what order, turns off drag-and-drop on the control, and adds a
 * smart-tag panel. The panel comes from a nested action list that the designer creates once and
 * then reuses. Each panel property reads from and writes to the button being designed, and the two
 * text properties wrap plain strings in LocalizedString. The panel lists its property items only
 * while the button text has no localization index.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms.Design;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;

using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Fonts;

namespace Obtanix.ToolKit.Tool
{
    #region OfflineEditorButtonDesigner
    internal class OfflineEditorButtonDesigner : ShareableControlDesigner
    {
        #region Member Variables
        DesignerActionListCollection _actionLists;
        #endregion

        public OfflineEditorButtonDesigner()
            : base() { }

        public override void Initialize(IComponent component)
        {
            base.Initialize(component);
            // Runs after base initialization so the base designer is fully set up before
            // drag-and-drop is switched off for this control.
            EnableDragDrop(false);
        }

        protected override void PostFilterProperties(IDictionary properties)
        {
            // Only these fifteen names survive filtering, and they are added back in this order;
            // any other property the base filtering produced is dropped.
            string[] properOrderedProperties =
            {
                "ButtonText",
                "EditorTitle",
                "DeviceName",
                "FontSize",
                "TextColor",
                "ButtonColor",
                "Image",
                "ExecuteLockIOAndReset",
                "ExecuteSaveValues",
                "Location",
                "Size",
                "Height",
                "Width",
                "Top",
                "Left"
            };

            // Descriptors are copied out first because the dictionary is cleared below, and
            // clearing it would lose them.
            PropertyDescriptor[] arrangedProps = new PropertyDescriptor[properOrderedProperties.Length];
            for (int i = 0; i < properOrderedProperties.Length; i++)
                arrangedProps[i] = (PropertyDescriptor)properties[properOrderedProperties[i]];

            // Removes every entry, so re-adding the saved descriptors in list order determines
            // both which properties remain and their insertion order.
            properties.Clear();

            for (int i = 0; i < properOrderedProperties.Length; i++)
                properties[properOrderedProperties[i]] = arrangedProps[i];

            // Base post-filtering runs last, so it sees only the reordered set of fifteen entries.
            base.PostFilterProperties(properties);
        }

        public override DesignerActionListCollection ActionLists
        {
            get
            {
                // Built on first access and cached, so later calls return the same collection and
                // the same action list instance.
                if (_actionLists == null)
                {
                    _actionLists = new DesignerActionListCollection
                    {
                        new OfflineEditorButtonActionList(Component)
                    };
                }

                return _actionLists;
            }
        }

        #region OfflineEditorButtonActionList
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1501:AvoidExcessiveInheritance", Justification = "Inheritance enforced by a design practice.")]
        public class OfflineEditorButtonActionList : ShareableDesignerActionList
        {
            #region Private
            /// <summary>
            /// Comes from an "as" cast in the constructor, so it is null when the component is not
            /// an OfflineEditorButton.
            /// </summary>
            OfflineEditorButton _offlineEditorButton;
            #endregion

            public OfflineEditorButtonActionList(IComponent component)
                : base(component)
            {
                _offlineEditorButton = component as OfflineEditorButton;
            }

            public override DesignerActionItemCollection GetSortedActionItems()
            {
                DesignerActionItemCollection actions = new DesignerActionItemCollection();

                // When the button text carries a localization index, the panel shows only the
                // Sharing item; otherwise it also shows the editable properties. Each property
                // item names a public property of this class, which the designer reads and writes
                // by that name.
                if (string.IsNullOrEmpty(_offlineEditorButton.ButtonText.LocalizationIndex))
                {
                    actions.Add(new DesignerActionPropertyItem("ButtonText", "Button Text", "Appearance"));
                    actions.Add(new DesignerActionPropertyItem("FontSize", "Font Size", "Appearance"));
                    actions.Add(new DesignerActionPropertyItem("TextColor", "Text Color", "Appearance"));
                    actions.Add(new DesignerActionPropertyItem("ButtonColor", "Button Color", "Appearance"));
                    actions.Add(new DesignerActionPropertyItem("EditorTitle", "Editor Title", "Appearance"));
                    actions.Add(new DesignerActionPropertyItem("DeviceName", "Device Name", "Data"));
                    actions.Add(new DesignerActionPropertyItem("ExecuteLockIOAndReset", "Execute LockIO And Reset", "Data"));
                    actions.Add(new DesignerActionPropertyItem("ExecuteSaveValues", "Execute Save Values", "Data"));
                }

                // Added in every case, whether or not the property items above were added.
                actions.Add(new DesignerActionMethodItem(this, "ShareControl", "Sharing..."));

                return actions;
            }

            #region "Action Items"

            [Editor(typeof(MultilineStringEditor), typeof(System.Drawing.Design.UITypeEditor))]
            public string ButtonText
            {
                get { return _offlineEditorButton.ButtonText.ToString(); }
                // Builds a new LocalizedString from the plain text, replacing the button's current
                // value rather than changing it in place.
                set { _offlineEditorButton.ButtonText = new LocalizedString(value); }
            }

            [Editor(typeof(MultilineStringEditor), typeof(System.Drawing.Design.UITypeEditor))]
            public string EditorTitle
            {
                get { return _offlineEditorButton.EditorTitle.ToString(); }
                set { _offlineEditorButton.EditorTitle = new LocalizedString(value); }
            }

            [Editor(typeof(DeviceNameEditor), typeof(System.Drawing.Design.UITypeEditor))]
            public DeviceName DeviceName
            {
                get { return _offlineEditorButton.DeviceName; }
                set { _offlineEditorButton.DeviceName = value; }
            }

            /// <summary>
            /// Both colors use the same SystemColorName attributes as the matching properties on
            /// the control, Control for the background and ControlText for the text.
            /// </summary>
            [SystemColorName(KnownColor.Control)]
            public SerializableColor ButtonColor
            {
                get { return _offlineEditorButton.ButtonColor; }
                set { _offlineEditorButton.ButtonColor = value; }
            }

            [SystemColorName(KnownColor.ControlText)]
            public SerializableColor TextColor
            {
                get { return _offlineEditorButton.TextColor; }
                set { _offlineEditorButton.TextColor = value; }
            }

            public SerializableFontSize FontSize
            {
                get { return _offlineEditorButton.FontSize; }
                set { _offlineEditorButton.FontSize = value; }
            }

            public bool ExecuteLockIOAndReset
            {
                get { return _offlineEditorButton.ExecuteLockIOAndReset; }
                set { _offlineEditorButton.ExecuteLockIOAndReset = value; }
            }

            public bool ExecuteSaveValues
            {
                get { return _offlineEditorButton.ExecuteSaveValues; }
                set { _offlineEditorButton.ExecuteSaveValues = value; }
            }
            #endregion
        }
        #endregion
    }
    #endregion
}
