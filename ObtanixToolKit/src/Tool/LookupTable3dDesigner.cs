/*
 * Supplies design-time support for a LookupTable3D control. Initialization turns off drag and
 * drop, the smart-tag action list is built once on first request and reused, and the property grid
 * is cut down to a fixed set of names. The nested action list keeps a reference to the control and
 * passes every property read and write straight through to it. Its three label properties are
 * exposed as plain strings, read with ToString and written back as new LocalizedString values.
 * Each label is offered in the smart tag only while it has no localization index.
 */
using System.ComponentModel;
using System.ComponentModel.Design;
using Obtanix.Localize;

namespace Obtanix.ToolKit.Tool
{

    class LookupTable3dDesigner : ShareableControlDesigner
    {
        /// <summary>
        /// Stays null until ActionLists is first read; the same collection is then returned on
        /// every later read.
        /// </summary>
        private DesignerActionListCollection _actionLists;

        public LookupTable3dDesigner()
        {
        }

        public override void Initialize(IComponent component)
        {
            base.Initialize(component);
            // Runs after base initialization so the base designer's setup is in place before drag
            // and drop is switched off for this control.
            EnableDragDrop(false);
        }

        public override DesignerActionListCollection ActionLists
        {
            get
            {
                // The list is built only on the first request, so each later request gets the same
                // LookupTable3DActionList instance.
                if (_actionLists == null)
                {
                    _actionLists = new DesignerActionListCollection();
                    _actionLists.Add(new LookupTable3DActionList(Component));
                }

                return _actionLists;
            }
        }
        protected override void PostFilterProperties(System.Collections.IDictionary properties)
        {
            // Names kept in the property grid; every other entry is dropped from the dictionary
            // below.
            string[] propertiesToFilterFor = { "Size", "Location", "ParameterName", "DeviceName", "HorizontalIndexLabel", "VerticalIndexLabel", "OutputLabel",
                "HorizontalIndexNumberFormat", "VerticalIndexNumberFormat", "OutputNumberFormat", "UpdateHorizontalIndexContinuously",  "UpdateVerticalIndexContinuously",  "UpdateOutputContinuously",
                "HighlightColor",	"HorizontalIndexUnits",	"VerticalIndexUnits",	"OutputUnits",	"Width",	"Height", "Top", "Left"};
            PropertyDescriptor[] filteredProperties =
                new PropertyDescriptor[propertiesToFilterFor.Length];
            for (int i = 0; i < propertiesToFilterFor.Length; i++)
            {
                // Indexing an IDictionary with a missing key yields null, so a name the control
                // does not expose leaves a null here, and that null is stored back under the name
                // further down.
                filteredProperties[i] = (PropertyDescriptor)properties[propertiesToFilterFor[i]];
            }

            // Clearing must come after every kept descriptor has been copied out, or the lookups
            // above would find nothing.
            properties.Clear();

            for (int i = 0; i < propertiesToFilterFor.Length; i++)
            {
                properties[propertiesToFilterFor[i]] = filteredProperties[i];
            }

            // The base call comes last so it sees only the kept entries.
            base.PostFilterProperties(properties);
        }

        private class LookupTable3DActionList : ParameterNameShareableDesignerActionList
        {
            /// <summary>
            /// The as-cast leaves this null when the component is not a LookupTable3D.
            /// </summary>
            private readonly LookupTable3D _lookupTable3D;

            public LookupTable3DActionList(IComponent component)
                : base(component)
            {
                _lookupTable3D = component as LookupTable3D;
            }

            public override DesignerActionItemCollection GetSortedActionItems()
            {
                DesignerActionItemCollection items = new DesignerActionItemCollection();

                // A label that already carries a localization index is not offered for direct
                // editing; only unlocalized labels get an item.
                if (string.IsNullOrEmpty(_lookupTable3D.HorizontalIndexLabel.LocalizationIndex))
                {
                    items.Add(new DesignerActionPropertyItem("HorizontalIndexLabel", "Horizontal Index Label", "Appearance"));
                }

                if (string.IsNullOrEmpty(_lookupTable3D.VerticalIndexLabel.LocalizationIndex))
                {
                    items.Add(new DesignerActionPropertyItem("VerticalIndexLabel", "Vertical Index Label", "Appearance"));
                }

                if (string.IsNullOrEmpty(_lookupTable3D.OutputLabel.LocalizationIndex))
                {
                    items.Add(new DesignerActionPropertyItem("OutputLabel", "Output Label", "Appearance"));
                }


                // These items are added every time, whatever state the labels are in.
                items.Add(new DesignerActionPropertyItem("ParameterName", "Parameter Name", "Data"));
                items.Add(new DesignerActionPropertyItem("OutputLabel", "Output Label", "Appearance"));
                items.Add(new DesignerActionPropertyItem("UpdateHorizontalIndexContinuously", "Update Horizontal Index Continuously", "Behavior"));
                items.Add(new DesignerActionPropertyItem("UpdateVerticalIndexContinuously", "Update Vertical Index Continuously", "Behavior"));
                items.Add(new DesignerActionPropertyItem("UpdateOutputContinuously", "Update Output Continuously", "Behavior"));

                // When "Sharing..." is chosen, the designer invokes the method named ShareControl
                // on this action list.
                items.Add(new DesignerActionMethodItem(this, "ShareControl", "Sharing..."));

                return items;
            }

            /// <summary>
            /// Makes the smart-tag entry open FilteredParameterDescriptorEditor instead of a plain
            /// text box.
            /// </summary>
            [Editor(typeof(FilteredParameterDescriptorEditor), typeof(System.Drawing.Design.UITypeEditor))]
            public Sid.Descriptors.ParameterName ParameterName
            {
                get { return _lookupTable3D.ParameterName; }
                set { _lookupTable3D.ParameterName = value; }
            }

            /// <summary>
            /// The names passed to DesignerActionPropertyItem above must match these property
            /// names, because the designer resolves items by property name on this list.
            /// </summary>
            public bool UpdateOutputContinuously
            {
                get { return _lookupTable3D.UpdateOutputContinuously; }
                set { _lookupTable3D.UpdateOutputContinuously = value; }
            }
            public bool UpdateHorizontalIndexContinuously
            {
                get { return _lookupTable3D.UpdateHorizontalIndexContinuously; }
                set { _lookupTable3D.UpdateHorizontalIndexContinuously = value; }
            }
            public bool UpdateVerticalIndexContinuously
            {
                get { return _lookupTable3D.UpdateVerticalIndexContinuously; }
                set { _lookupTable3D.UpdateVerticalIndexContinuously = value; }
            }

            public string OutputLabel
            {
                get
                {
                    // Editing replaces the whole label: the getter shows its ToString text and the
                    // setter builds a new LocalizedString from the typed text.
                    return _lookupTable3D.OutputLabel.ToString();
                }
                set
                {
                    _lookupTable3D.OutputLabel = new LocalizedString(value);
                }
            }

            public string HorizontalIndexLabel
            {
                get
                {
                    return _lookupTable3D.HorizontalIndexLabel.ToString();
                }
                set
                {
                    _lookupTable3D.HorizontalIndexLabel = new LocalizedString(value);
                }
            }

            public string VerticalIndexLabel
            {
                get
                {
                    return _lookupTable3D.VerticalIndexLabel.ToString();
                }
                set
                {
                    _lookupTable3D.VerticalIndexLabel = new LocalizedString(value);
                }
            }
        }
    }
}
