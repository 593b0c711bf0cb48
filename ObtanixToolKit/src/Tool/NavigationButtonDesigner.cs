/*
 * Design-time support for NavigationButton. It hides every property except a fixed list, turns off
 * drag and drop, and adds a smart-tag panel. The static constructor builds one NavigationButton
 * once, only to turn lambdas into the property-name strings. PostFilterProperties uses those
 * strings as keys in the designer's property dictionary, so they must match real property names.
 * The nested action list forwards its own properties to the selected button, so edits in the smart
 * tag change the button directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using System.Linq.Expressions;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Obtanix.Localize.Tags;
using Obtanix.Utility;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Design;
using Obtanix.ToolKit.Fonts;
using Obtanix.Localize;
namespace Obtanix.ToolKit.Tool
{
    internal class NavigationButtonDesigner : ShareableControlDesigner
    {
        private DesignerActionListCollection _actionLists;
        private static string[] _propertyNames;

        public NavigationButtonDesigner()
        {
        }

        static NavigationButtonDesigner()
        {
            // This instance is never shown. It exists only so the lambdas below have a target to
            // name properties from.
            NavigationButton view = new NavigationButton();

            _propertyNames = new string[] 
            {
                BindingHelper.Name<LocalizedString>(() => view.ButtonText),
                BindingHelper.Name<Guid>(() => view.Page),
                BindingHelper.Name<SerializableFontSize>(() => view.FontSize),
                BindingHelper.Name<SerializableColor>(() => view.TextColor),
                BindingHelper.Name<SerializableColor>(() => view.ButtonColor),
                BindingHelper.Name<Image>(() => view.Image),
                BindingHelper.Name<Point>(() => view.Location),
                BindingHelper.Name<Size>(() => view.Size),
                BindingHelper.Name<int>(() => view.Height),
                BindingHelper.Name<int>(() => view.Width),
                BindingHelper.Name<int>(() => view.Top),
                BindingHelper.Name<int>(() => view.Left),
            };
        }

        public override void Initialize(IComponent component)
        {
            base.Initialize(component);
            // Turns off dropping other controls onto the button in the designer.
            EnableDragDrop(false);
        }

        protected override void PostFilterProperties(IDictionary properties)
        {
            // The wanted descriptors are saved before the dictionary is cleared, because clearing
            // is how every other property is removed from the property grid.
            PropertyDescriptor[] _propertyDescriptors = new PropertyDescriptor[_propertyNames.Length];
            for (int i = 0; i < _propertyNames.Length; ++i)
                _propertyDescriptors[i] = (PropertyDescriptor)properties[_propertyNames[i]];

            properties.Clear();

            for (int i = 0; i < _propertyNames.Length; ++i)
                properties[_propertyNames[i]] = _propertyDescriptors[i];

            base.PostFilterProperties(properties);
        }


        public override DesignerActionListCollection ActionLists
        {
            get
            {
                // The collection is built on first request and cached for later calls.
                if (_actionLists == null)
                {
                    _actionLists = new DesignerActionListCollection();
                    _actionLists.Add(new NavigationButtonActionList(this.Component));
                }

                return _actionLists;
            }
        }

        private class NavigationButtonActionList : DesignerActionListEx
        {
            private NavigationButton _navigationButton;
            public NavigationButtonActionList(IComponent component)
                : base(component)
            {
                _navigationButton = component as NavigationButton;
            }

            public override DesignerActionItemCollection GetSortedActionItems()
            {
                DesignerActionItemCollection actionItems = new DesignerActionItemCollection();

                string property = BindingHelper.Name<LocalizedString>(() => _navigationButton.ButtonText);
                // The plain text item appears only when the text has no localization index, so
                // localized text is not edited from the smart tag.
                if (string.IsNullOrEmpty(_navigationButton.ButtonText.LocalizationIndex))
                    actionItems.Add(new DesignerActionPropertyItem(property, GetDisplayText(property), GetCategory(property), GetDescription(property)));

                property = BindingHelper.Name<Guid>(() => _navigationButton.Page);
                actionItems.Add(new DesignerActionPropertyItem(property, GetDisplayText(property), GetCategory(property), GetDescription(property)));

                property = BindingHelper.Name<SerializableColor>(() => _navigationButton.TextColor);
                actionItems.Add(new DesignerActionPropertyItem(property, GetDisplayText(property), GetCategory(property), GetDescription(property)));

                property = BindingHelper.Name<SerializableColor>(() => _navigationButton.ButtonColor);
                actionItems.Add(new DesignerActionPropertyItem(property, GetDisplayText(property), GetCategory(property), GetDescription(property)));

                // The designer action system calls the ShareControl method on this list by name
                // when "Sharing..." is chosen.
                actionItems.Add(new DesignerActionMethodItem(this, "ShareControl", "Sharing..."));

                return actionItems;
            }

            [Editor(typeof(MultilineStringEditor), typeof(UITypeEditor))]
            public string ButtonText
            {
                get { return _navigationButton.ButtonText.ToString(); }
                // Each edit replaces the button text with a new LocalizedString built from the
                // plain string.
                set { _navigationButton.ButtonText = new LocalizedString(value); }
            }

            /// <summary>
            /// The converter and editor let the page be shown and picked from a list instead of
            /// being typed as a raw Guid.
            /// </summary>
            [TypeConverter(typeof(Obtanix.ToolKit.Tool.PageGuidConverter))]
            [Editor(typeof(PageEditor), typeof(UITypeEditor))]
            public Guid Page
            {
                get { return _navigationButton.Page; }
                set { _navigationButton.Page = value; }
            }

            /// <summary>
            /// The attribute names the system color linked with this property, Control for the
            /// button face and ControlText for the text below.
            /// </summary>
            [SystemColorName(KnownColor.Control)]
            public SerializableColor ButtonColor
            {
                get { return _navigationButton.ButtonColor; }
                set { _navigationButton.ButtonColor = value; }
            }

            [SystemColorName(KnownColor.ControlText)]
            public SerializableColor TextColor
            {
                get { return _navigationButton.TextColor; }
                set { _navigationButton.TextColor = value; }
            }
        }
    }
}
