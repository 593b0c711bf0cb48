/*
 * Supplies the design-time behaviour for row controls: drag-drop is turned off when the designer
 * starts, the property grid is cut down, and a smart-tag action list is provided.
 * PostFilterProperties keeps a common set of property names, adds extra names chosen by the row's
 * exact runtime type, and rebuilds the dictionary in that order. The nested action list holds the
 * designed component as IParameterGroupRow and exposes proxy properties that read and write the
 * row directly. GetSortedActionItems adds the LED and checkbox entries only for those exact types,
 * which is what makes the casts in the proxy properties reachable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool
{
    class RowDesigner : ShareableControlDesigner
    {
        #region Constructor
        public RowDesigner()
        {
        }
        #endregion

        #region Overrides of System.ComponentModel.Design.ComponentDesigner

        /// <summary>
        ///     Initializes the ComponentDesigner. This method is called by the designer host
        ///     to setup the component for services.  Every call to
        ///     Initialize should be matched by a call to Dispose.
        /// </summary>
        public override void Initialize(IComponent component)
        {
            base.Initialize(component);
            // This runs after base initialization so the control is attached first; passing false
            // keeps the row from being dragged around on the design surface.
            EnableDragDrop(false);
        }
        #endregion

        #region Overrides of System.ComponentModel.Design.ComponentDesigner
        /// <summary>
        ///     This is done to clean up the properties we do not want the user to be able to edit.
        /// </summary>
        protected override void PostFilterProperties(IDictionary properties)
        {
            // These names are kept for every row type, and their order here becomes the order of
            // the rebuilt dictionary.
            var keepProperties = new List<string>();
            keepProperties.Add("Identifier");
            keepProperties.Add("ParameterName");
            keepProperties.Add("DeviceName");
            keepProperties.Add("UpdateContinuously");
            keepProperties.Add("Location");
            

            //mapping of row type to keep properties
            if (Control.GetType() == typeof(EnumerationRow))
            {
                // The type is compared exactly, so a subclass of EnumerationRow falls through
                // every branch and gets only the common set.
                keepProperties.Add("Units");
                keepProperties.Add("Enumeration");
            }
            else if(Control.GetType() == typeof(TextRow))
            {
                // TextRow decides its own visible names, so what it shows depends on
                // VisibleDynamicProperties at the moment filtering runs.
                keepProperties.AddRange(((TextRow)(Control)).VisibleDynamicProperties);
            }
            else if(Control.GetType() == typeof(LedRow))
            {
                keepProperties.Add("TrueColor");
                keepProperties.Add("FalseColor");
                keepProperties.Add("ReverseLogic");
            }
            else if (Control.GetType() == typeof (CheckBoxRow))
            {
                keepProperties.Add("ReverseLogic");
            }
            else if (Control.GetType() == typeof(DateTimeRow))
            {
                keepProperties.Add("TimeFormat");
                keepProperties.Add("DateFormat");
            }

            //by clearing and then reinserting, the order is deterministic
            var propertyDescriptors = new PropertyDescriptor[keepProperties.Count];
            for (int i = 0; i < keepProperties.Count; i++)
            {
                // Descriptors must be captured here because Clear below empties the dictionary
                // they come from.
                propertyDescriptors[i] = (PropertyDescriptor) properties[keepProperties[i]];                
            }
            // Clearing and re-adding drops every property not listed and fixes the order. For
            // example, an LedRow ends with Identifier, ParameterName, DeviceName,
            // UpdateContinuously, Location, TrueColor, FalseColor and ReverseLogic.
            properties.Clear();
            for (int i = 0; i < keepProperties.Count; i++)
            {
                properties[keepProperties[i]] = propertyDescriptors[i];
            }
            

            // The base runs last, so it only sees the trimmed set.
            base.PostFilterProperties(properties);
        }
        #endregion

        #region Action Lists
        /// <summary>
        /// The list is built on first access and then reused for the lifetime of this designer.
        /// </summary>
        private DesignerActionListCollection _actionLists;
        public override DesignerActionListCollection ActionLists
        {
            get
            {
                if (_actionLists == null)
                {
                    _actionLists = new DesignerActionListCollection();
                    _actionLists.Add(new RowActionList(Component));
                }
                return _actionLists;
            }
        }
        private class RowActionList : ParameterNameShareableDesignerActionList
        {
            private readonly IParameterGroupRow _row;
            public RowActionList(IComponent component)
                : base(component)
            {
                // _row is null when the component does not implement IParameterGroupRow, and every
                // member below dereferences it.
                _row = component as IParameterGroupRow;
            }

            public override DesignerActionItemCollection GetSortedActionItems()
            {
                var items = new DesignerActionItemCollection();
                // Identifier is offered in the smart tag only while it has no localization index.
                // Once it is localized, the entry is hidden.
                if (string.IsNullOrEmpty(_row.Identifier.LocalizationIndex))
                {
                    items.Add(new DesignerActionPropertyItem("Identifier", "Identifier", "Appearance"));
                }
                items.Add(new DesignerActionPropertyItem("ParameterName", "Parameter Name", "Data"));
                items.Add(new DesignerActionPropertyItem("UpdateContinuously", "Update Continuously", "Behavior"));
                //mapping of row type to keep properties
                
                if (_row.GetType() == typeof (LedRow))
                {
                   items.Add(new DesignerActionPropertyItem("TrueColor", "True Color", "Appearance"));
                   items.Add(new DesignerActionPropertyItem("FalseColor", "False Color", "Appearance"));
                   items.Add(new DesignerActionPropertyItem("ReverseLogic", "Reverse Logic", "Behavior"));
                }
                else if (_row.GetType() == typeof (CheckBoxRow))
                {
                   items.Add(new DesignerActionPropertyItem("ReverseLogic", "Reverse Logic", "Behavior"));
                }

                // The Sharing entry is always last. DesignerActionMethodItem invokes the method
                // named ShareControl on this list by name.
                items.Add( new DesignerActionMethodItem(this, "ShareControl", "Sharing..."));
                return items;
            }

            public string Identifier
            {
                get
                {
                    return _row.Identifier.DefaultText;
                }
                set
                {
                    // A new LocalizedString is built from the typed text instead of editing the
                    // existing one.
                    _row.Identifier = new LocalizedString(value);
                }
            }

            /// <summary>
            /// The smart-tag panel uses this editor to pick the parameter.
            /// </summary>
            [Editor(typeof(FilteredParameterDescriptorEditor), typeof(UITypeEditor))]
            public ParameterName ParameterName
            {
                get
                {
                    return _row.ParameterName;
                }
                set
                {
                    _row.ParameterName = value;
                }
            }

            public bool UpdateContinuously
            {
                get { return _row.UpdateContinuously; }
                set { _row.UpdateContinuously = value; }
            }

            public SerializableColor TrueColor
            {
                get
                {
                    // The direct cast works because TrueColor and FalseColor are only listed for
                    // an LedRow; any other row type would throw InvalidCastException here.
                    return ((LedRow) _row).TrueColor;
                }
                set
                {
                    ((LedRow)_row).TrueColor = value;
                }
            }

            public SerializableColor FalseColor
            {
                get
                {
                    return ((LedRow)_row).FalseColor;
                }
                set
                {
                    ((LedRow)_row).FalseColor = value;
                }
            }

            public bool ReverseLogic
            {
                get
                {
                    // The exact type checks mirror GetSortedActionItems. Other row types read
                    // false, and writes to them are silently ignored.
                    if (_row.GetType() == typeof (LedRow))
                    {
                        return ((LedRow) _row).ReverseLogic;
                    }
                    else if (_row.GetType() == typeof (CheckBoxRow))
                    {
                        return ((CheckBoxRow) _row).ReverseLogic;
                    }
                    return false;
                }
                set
                {
                    if (_row.GetType() == typeof(LedRow))
                    {
                        ((LedRow)_row).ReverseLogic = value;
                    }
                    else if (_row.GetType() == typeof(CheckBoxRow))
                    {
                        ((CheckBoxRow)_row).ReverseLogic = value;
                    }
                }
            }
        }
        #endregion
    }
}
