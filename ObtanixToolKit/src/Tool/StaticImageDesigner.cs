/*
 * Gives a StaticImage its Windows Forms design-time behaviour. Drag-drop is turned off, the
 * Properties window is cut down to position, size and image, and a smart-tag panel offers the
 * image plus a sharing command. Initialize subscribes to the control's ImageNameChanged event and
 * Dispose unsubscribes. Each firing of that event refreshes the smart tag so the panel shows the
 * current image.
 */
using System.Collections;
using System.ComponentModel;
using System.Drawing.Design;
using Obtanix.ToolKit.Design;
using DesignerActionItemCollection = System.ComponentModel.Design.DesignerActionItemCollection;
using DesignerActionListCollection = System.ComponentModel.Design.DesignerActionListCollection;
using DesignerActionMethodItem = System.ComponentModel.Design.DesignerActionMethodItem;
using DesignerActionPropertyItem = System.ComponentModel.Design.DesignerActionPropertyItem;
using DesignerActionTextItem = System.ComponentModel.Design.DesignerActionTextItem;

namespace Obtanix.ToolKit.Tool
{
    internal class StaticImageDesigner : ShareableControlDesigner
    {
        /// <summary>
        /// Built on the first read of ActionLists and then reused for the rest of the designer's
        /// life.
        /// </summary>
        private DesignerActionListCollection _actionLists;
        /// <summary>
        /// Kept so Dispose can unhook the same instance that Initialize hooked.
        /// </summary>
        private IComponent _component;

        public override void Initialize(IComponent component)
        {
            base.Initialize(component);
            // Turns off the designer's drag-and-drop handling for this control.
            EnableDragDrop(false);
            _component = component;
            (component as StaticImage).ImageNameChanged += StaticImageDesigner_ImageNameChanged;
        }

        protected override void Dispose(bool disposing)
        {
            (_component as StaticImage).ImageNameChanged -= StaticImageDesigner_ImageNameChanged;
            base.Dispose(disposing);
        }

        /// <summary>
        /// Keeps only the seven named properties. Each descriptor is looked up first, then the
        /// dictionary is emptied, then the saved descriptors are written back. Location through
        /// Image survive and every other property disappears from the Properties window. The
        /// lookups must come before Clear, which would otherwise discard the descriptors.
        /// </summary>
        protected override void PostFilterProperties(IDictionary properties)
        {
            string[] names = { "Location", "Size", "Height", "Width", "Top", "Left", "Image" };

            PropertyDescriptor[] descriptors = new PropertyDescriptor[names.Length];
            for (int i = 0; i < names.Length; ++i)
            {
                descriptors[i] = (PropertyDescriptor)properties[names[i]];
            }

            properties.Clear();

            for (int i = 0; i < names.Length; ++i)
            {
                properties[names[i]] = descriptors[i];
            }

            base.PostFilterProperties(properties);
        }

        public override DesignerActionListCollection ActionLists
        {
            get
            {
                if (_actionLists == null)
                {
                    _actionLists = new DesignerActionListCollection
                    {
                        new StaticImageActionList(Component)
                    };
                }
                return _actionLists;
            }
        }

        /// <summary>
        /// The smart-tag panel binds to this object's properties. So the Image property below, not
        /// the control's, decides which editor and converter the panel uses.
        /// </summary>
        private class StaticImageActionList : ShareableDesignerActionList
        {
            private StaticImage _staticImage;

            public StaticImageActionList(IComponent component)
                : base(component)
            {
                _staticImage = component as StaticImage;
            }

            /// <summary>
            /// Items appear in this order. The method item names a method on this list, which the
            /// designer action service looks up and calls by that name.
            /// </summary>
            public override DesignerActionItemCollection GetSortedActionItems()
            {
                return new DesignerActionItemCollection
                {
                    new DesignerActionPropertyItem("Image", "Image", "Appearance"),
                    new DesignerActionMethodItem(this, "ShareControl", "Sharing...")
                };
            }

            [Editor(typeof(ImagePropertyEditor), typeof(UITypeEditor))]
            [TypeConverter(typeof(StaticImageDisplayedValueConverter))]
            public System.Drawing.Image Image
            {
                // Reads and writes go straight through to the designed control.
                get { return _staticImage.Image; }
                set { _staticImage.Image = value; }
            }
        }

        private void StaticImageDesigner_ImageNameChanged()
        {
            // Cause designer to refresh the smart-tag action list so the new value of the Image.ImageName property shows up.
            ((System.ComponentModel.Design.DesignerActionUIService)GetService(typeof(System.ComponentModel.Design.DesignerActionUIService))).Refresh(_component);
        }
    }
}
