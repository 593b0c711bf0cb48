/*
 * Designs a ToggleButton for the Windows Forms designer. A static constructor gathers a fixed list
 * of property names from a WinFormsToggleButtonViewModel, and PostFilterProperties uses it to
 * strip the Properties window down to those entries. A nested action list builds the smart-tag
 * panel. It shows the true and false texts only while they have no localization index, then the
 * parameter name, four colors, two flags and a sharing command. Every property on the list
 * forwards to the control.
 */
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Linq.Expressions;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Design;
using Obtanix.ToolKit.Fonts;
using DesignerActionItemCollection = System.ComponentModel.Design.DesignerActionItemCollection;
using DesignerActionListCollection = System.ComponentModel.Design.DesignerActionListCollection;
using DesignerActionMethodItem = System.ComponentModel.Design.DesignerActionMethodItem;
using DesignerActionPropertyItem = System.ComponentModel.Design.DesignerActionPropertyItem;

namespace Obtanix.ToolKit.Tool
{
    internal class ToggleButtonDesigner : ShareableControlDesigner
    {
        private DesignerActionListCollection _actionLists;
        /// <summary>
        /// Shared by all instances and filled once in the static constructor. Its entries are used
        /// as keys into the property dictionary, so each must match a property name on the designed
        /// control for that property to survive filtering.
        /// </summary>
        private static string[] _propertyNames;

        static ToggleButtonDesigner()
        {
            // The instance exists only as the target of the lambdas below. BindingHelper.Name
            // receives each expression instead of a hand-typed string.
            WinFormsToggleButtonViewModel viewModel = new WinFormsToggleButtonViewModel();
            _propertyNames = new[]
            {
                BindingHelper.Name<ParameterName>(() => viewModel.ParameterName),
                BindingHelper.Name<DeviceName>(() => viewModel.DeviceName),
                BindingHelper.Name<LocalizedString>(() => viewModel.TrueText),
                BindingHelper.Name<LocalizedString>(() => viewModel.FalseText),
                BindingHelper.Name<bool>(() => viewModel.ReverseLogic),
                BindingHelper.Name<bool>(() => viewModel.UpdateContinuously),
                BindingHelper.Name<Point>(() => viewModel.Location),
                BindingHelper.Name<Size>(() => viewModel.Size),
                BindingHelper.Name<int>(() => viewModel.Height),
                BindingHelper.Name<int>(() => viewModel.Width),
                BindingHelper.Name<int>(() => viewModel.Top),
                BindingHelper.Name<int>(() => viewModel.Left),
                BindingHelper.Name<SerializableFontSize>(() => viewModel.FontSize),
                BindingHelper.Name<SerializableColor>(() => viewModel.TrueTextColor),
                BindingHelper.Name<SerializableColor>(() => viewModel.TrueButtonColor),
                BindingHelper.Name<SerializableColor>(() => viewModel.FalseTextColor),
                BindingHelper.Name<SerializableColor>(() => viewModel.FalseButtonColor),
                BindingHelper.Name<Image>(() => viewModel.TrueImage),
                BindingHelper.Name<Image>(() => viewModel.FalseImage),
            };
        }

        /// <summary>
        /// Uses the same keep-only approach: the descriptors named in _propertyNames are saved, the
        /// dictionary is cleared, and the saved descriptors are put back, dropping every other
        /// property. The lookups must come before Clear. For example, with the 19 names listed
        /// above, only those 19 keys remain, whatever the control exposes.
        /// </summary>
        protected override void PostFilterProperties(IDictionary properties)
        {
            PropertyDescriptor[] descriptors = new PropertyDescriptor[_propertyNames.Length];
            for (int i = 0; i < _propertyNames.Length; ++i)
            {
                descriptors[i] = (PropertyDescriptor)properties[_propertyNames[i]];
            }

            properties.Clear();

            for (int i = 0; i < _propertyNames.Length; ++i)
            {
                properties[_propertyNames[i]] = descriptors[i];
            }

            base.PostFilterProperties(properties);
        }

        /// <summary>
        /// Created lazily on first access and cached, so the designer keeps one action list for its
        /// component.
        /// </summary>
        public override DesignerActionListCollection ActionLists
        {
            get
            {
                if (_actionLists == null)
                {
                    _actionLists = new DesignerActionListCollection
                    {
                        new ToggleButtonActionList(Component)
                    };
                }
                return _actionLists;
            }
        }

        /// <summary>
        /// The smart-tag panel binds to this list's properties, so the attributes on them apply in
        /// the panel. The setters write through to the ToggleButton captured in the constructor.
        /// </summary>
        private class ToggleButtonActionList : ParameterNameDesignerActionListEx
        {
            private ToggleButton _toggleButton;

            public ToggleButtonActionList(IComponent component)
                : base(component)
            {
                _toggleButton = component as ToggleButton;
            }

            /// <summary>
            /// Builds a fresh collection on each call, so the visible items follow the control's
            /// current state, and the order added is the order shown. Each property item gets its
            /// display text and description from the base list, using the name that
            /// BindingHelper.Name returns.
            /// </summary>
            public override DesignerActionItemCollection GetSortedActionItems()
            {
                DesignerActionItemCollection items = new DesignerActionItemCollection();

                string propertyName;

                // A text tied to a localization index is left out of the panel; only a text whose
                // LocalizationIndex is null or empty can be edited here as plain text. For
                // example, with TrueText indexed and FalseText not, the panel starts with
                // FalseText.
                if (string.IsNullOrEmpty(_toggleButton.TrueText.LocalizationIndex))
                {
                    propertyName = BindingHelper.Name<LocalizedString>(() => _toggleButton.TrueText);
                    items.Add(new DesignerActionPropertyItem(propertyName, GetDisplayText(propertyName), GetDescription(propertyName)));
                }

                if (string.IsNullOrEmpty(_toggleButton.FalseText.LocalizationIndex))
                {
                    propertyName = BindingHelper.Name<LocalizedString>(() => _toggleButton.FalseText);
                    items.Add(new DesignerActionPropertyItem(propertyName, GetDisplayText(propertyName), GetDescription(propertyName)));
                }

                // From here on, items are added unconditionally and in this fixed order.
                propertyName = BindingHelper.Name<ParameterName>(() => _toggleButton.ParameterName);
                items.Add(new DesignerActionPropertyItem(propertyName, GetDisplayText(propertyName), GetDescription(propertyName)));

                propertyName = BindingHelper.Name<SerializableColor>(() => _toggleButton.TrueTextColor);
                items.Add(new DesignerActionPropertyItem(propertyName, GetDisplayText(propertyName), GetDescription(propertyName)));

                propertyName = BindingHelper.Name<SerializableColor>(() => _toggleButton.FalseTextColor);
                items.Add(new DesignerActionPropertyItem(propertyName, GetDisplayText(propertyName), GetDescription(propertyName)));

                propertyName = BindingHelper.Name<SerializableColor>(() => _toggleButton.TrueButtonColor);
                items.Add(new DesignerActionPropertyItem(propertyName, GetDisplayText(propertyName), GetDescription(propertyName)));

                propertyName = BindingHelper.Name<SerializableColor>(() => _toggleButton.FalseButtonColor);
                items.Add(new DesignerActionPropertyItem(propertyName, GetDisplayText(propertyName), GetDescription(propertyName)));

                propertyName = BindingHelper.Name<bool>(() => _toggleButton.ReverseLogic);
                items.Add(new DesignerActionPropertyItem(propertyName, GetDisplayText(propertyName), GetDescription(propertyName)));

                propertyName = BindingHelper.Name<bool>(() => _toggleButton.UpdateContinuously);
                items.Add(new DesignerActionPropertyItem(propertyName, GetDisplayText(propertyName), GetDescription(propertyName)));

                // Names a method on this list, which the designer action service looks up and
                // calls by that name.
                items.Add(new DesignerActionMethodItem(this, "ShareControl", "Sharing..."));

                return items;
            }

            /// <summary>
            /// This editor applies only in the smart-tag panel, where this property stands in for
            /// the control's ParameterName.
            /// </summary>
            [Editor(typeof(FilteredParameterDescriptorEditor), typeof(UITypeEditor))]
            public ParameterName ParameterName
            {
                get { return _toggleButton.ParameterName; }
                set { _toggleButton.ParameterName = value; }
            }

            public bool ReverseLogic
            {
                get { return _toggleButton.ReverseLogic; }
                set { _toggleButton.ReverseLogic = value; }
            }

            public bool UpdateContinuously
            {
                get { return _toggleButton.UpdateContinuously; }
                set { _toggleButton.UpdateContinuously = value; }
            }

            [SystemColorName(KnownColor.Control)]
            public SerializableColor TrueButtonColor
            {
                get { return _toggleButton.TrueButtonColor; }
                set { _toggleButton.TrueButtonColor = value; }
            }

            [SystemColorName(KnownColor.Control)]
            public SerializableColor FalseButtonColor
            {
                get { return _toggleButton.FalseButtonColor; }
                set { _toggleButton.FalseButtonColor = value; }
            }

            [SystemColorName(KnownColor.ControlText)]
            public SerializableColor TrueTextColor
            {
                get { return _toggleButton.TrueTextColor; }
                set { _toggleButton.TrueTextColor = value; }
            }

            [SystemColorName(KnownColor.ControlText)]
            public SerializableColor FalseTextColor
            {
                get { return _toggleButton.FalseTextColor; }
                set { _toggleButton.FalseTextColor = value; }
            }

            public SerializableFontSize FontSize
            {
                get { return _toggleButton.FontSize; }
                set { _toggleButton.FontSize = value; }
            }

            /// <summary>
            /// The panel edits the text as a string. The getter shows the LocalizedString's
            /// ToString result. The setter replaces the control's LocalizedString with a new one
            /// built from the typed value, instead of altering the existing object.
            /// </summary>
            public string TrueText
            {
                get { return _toggleButton.TrueText.ToString(); }
                set { _toggleButton.TrueText = new LocalizedString(value); }
            }

            /// <summary>
            /// Mirrors TrueText for the false state, with the same replace-on-set behaviour.
            /// </summary>
            public string FalseText
            {
                get { return _toggleButton.FalseText.ToString(); }
                set { _toggleButton.FalseText = new LocalizedString(value); }
            }
        }
    }
}
