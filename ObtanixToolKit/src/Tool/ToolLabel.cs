/*
 * A Windows Forms label for tool layouts that exposes its text, colour, alignment and font through
 * localized and serializable wrapper types, raising events when the text or colour change. Its
 * designer removes every property except a fixed list, turns off drag and drop, and supplies a
 * smart-tag action list whose properties forward to the label. The plain Text action item is
 * offered only when the label's text has no localization index.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Windows.Forms;
using Obtanix.Localize;
using Obtanix.ToolKit.Alignment;
using Obtanix.ToolKit.Tool.Serialization;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Fonts;

namespace Obtanix.ToolKit.Tool
{
    [Designer(typeof(ToolLabelDesigner))]
    public class ToolLabel : OrientableLabel
    {
        /// <summary>
        /// Holds designer-created components and is disposed with the label.
        /// </summary>
        private Container _components;
        private LocalizedString _text;

        /// <summary>
        /// Captured once from Control.DefaultForeColor when the class is initialised.
        /// </summary>
        public static readonly SerializableColor TextColorDefault = new SerializableColor(Control.DefaultForeColor);

        public event EventHandler LocalizedTextChanged;
        public event EventHandler TextColorChanged;

        public ToolLabel()
        {
            InitializeComponent();
            // Set after InitializeComponent; gives 3 pixels on each side.
            Margin = new Padding(3);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _components != null)
            {
                _components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Code to create object

        /// <summary>
        /// Method required to support the Windows Forms Designer
        /// </summary>
        private void InitializeComponent()
        {
            _components = new Container();
        }

        #endregion

        #region New Properties

        [DisplayName("Text")]
        [Category("Appearance")]
        public LocalizedString LocalizedText
        {
            get { return _text; }
            // The value must be non-null, because its ToString becomes the displayed base Text.
            // The event fires on every assignment, even when the text is the same.
            set
            {
                _text = value;
                base.Text = value.ToString();
                if(LocalizedTextChanged != null)
                {
                    LocalizedTextChanged(this, new EventArgs());
                }
            }
        }

        [Category("Appearance")]
        [Description("Color of the label text.")]
        [DisplayName("Text Color")]
        [SystemColorName(KnownColor.ControlText)]
        public SerializableColor TextColor
        {
            // Each read makes a new wrapper from ForeColor, so ForeColor is the only stored
            // colour; the setter raises TextColorChanged on every assignment.
            get { return new SerializableColor(ForeColor); }
            set
            {
                ForeColor = value.DrawingColor;

                if (TextColorChanged != null)
                {
                    TextColorChanged(this, new EventArgs());
                }
            }
        }

        [Category("Appearance")]
        [Description("Determines the position of the text within the label.")]
        [DisplayName("Text Alignment")]
        public SerializableContentAlignment TextAlign
        {
            // Hides the base TextAlign and converts between the serializable wrapper and
            // ContentAlignment in both directions.
            get { return new SerializableContentAlignment(base.TextAlign); }
            set { base.TextAlign = value.DrawingContentAlignment; }
        }

        [Category("Appearance")]
        [Description("The font used to display text in the label.")]
        public SerializableFont Font
        {
            // Hides the base Font; each read wraps the current font in a new SerializableFont.
            get { return new SerializableFont(base.Font); }
            set
            {
                base.Font = value.WinFormsFont;
            }
        }

        #endregion
    }

    /// <summary>
    /// Designer that limits the label's editable surface in the form designer.
    /// </summary>
    internal class ToolLabelDesigner : ShareableControlDesigner
    {
        public ToolLabelDesigner() :
            base()
        {
        }

        public override void Initialize(IComponent component)
        {
            base.Initialize(component);

            // Runs after base initialization, so drag and drop stays turned off.
            this.EnableDragDrop(false);
        }

        /// <summary>
        /// Keeps only the listed properties. Their descriptors are captured before Clear, because
        /// Clear would remove them, and are then put back in the listed order.
        /// </summary>
        protected override void PostFilterProperties(System.Collections.IDictionary properties)
        {
            string[] reducedProperties = {"LocalizedText", "TextDirection", "Location", "Size", "Height", "Width", "Top", "Left", "TextAlign", "Font", "TextColor"};
            PropertyDescriptor[] currentProperties = new PropertyDescriptor[reducedProperties.Length];
            for (int i = 0; i < reducedProperties.Length; i++)
            {
                currentProperties[i] = ((PropertyDescriptor)(properties[reducedProperties[i]]));
            }

            properties.Clear();

            for (int i = 0; i < reducedProperties.Length; i++)
            {
                properties[reducedProperties[i]] = currentProperties[i];
            }

            base.PostFilterProperties(properties);
        }

        private DesignerActionListCollection _actionLists;
        /// <summary>
        /// Built on first request and cached, so every later call returns the same collection.
        /// </summary>
        public override DesignerActionListCollection ActionLists
        {
            get
            {
                if (_actionLists == null)
                {
                    _actionLists = new DesignerActionListCollection();
                    _actionLists.Add(new ToolLabelActionList(Component));
                }
                return _actionLists;
            }
        }

        private class ToolLabelActionList : ShareableDesignerActionList
        {
            private readonly ToolLabel _toolLabel;

            public ToolLabelActionList(IComponent component) : base(component) { _toolLabel = component as ToolLabel; }

            /// <summary>
            /// Hiding Text when a localization index exists keeps the smart tag from replacing
            /// localized text with a plain string. The "ShareControl" method item names a method
            /// that the designer resolves by reflection on this list.
            /// </summary>
            public override DesignerActionItemCollection GetSortedActionItems()
            {
                var designerAction = new DesignerActionItemCollection();
                // Check whether or not a localized text exists
                if (string.IsNullOrEmpty(_toolLabel.LocalizedText.LocalizationIndex))
                {
                    designerAction.Add(new DesignerActionPropertyItem("Text", "Text", "Appearance"));                    
                }
                designerAction.Add(new DesignerActionPropertyItem("Font", "Font", "Appearance"));
                designerAction.Add(new DesignerActionPropertyItem("TextColor", "Text Color", "Appearance"));
                designerAction.Add(new DesignerActionPropertyItem("TextDirection", "Text Direction", "Appearance"));
                designerAction.Add(new DesignerActionPropertyItem("TextAlign", "Text Alignment", "Appearance"));
                designerAction.Add(new DesignerActionMethodItem(this, "ShareControl", "Sharing..."));

                return designerAction;
            }

            [Editor(typeof(MultilineStringEditor), typeof(System.Drawing.Design.UITypeEditor))]
            public string Text
            {
                get { return _toolLabel.LocalizedText.ToString(); }
                // Replaces the label's localized text with a new LocalizedString built from the
                // typed text, which also raises LocalizedTextChanged.
                set { _toolLabel.LocalizedText = new LocalizedString(value); }
            }

            public SerializableFont Font
            {
                get { return _toolLabel.Font; }
                set { _toolLabel.Font = value; }
            }

            [SystemColorName(KnownColor.ControlText)]
            public SerializableColor TextColor
            {
                get { return _toolLabel.TextColor; }
                set { _toolLabel.TextColor = value; }
            }
            public ToolLabelDescriptor.TextDir TextDirection
            {
                // Forwards to the text direction inherited from OrientableLabel.
                get { return _toolLabel.TextDirection; }
                set { _toolLabel.TextDirection = value; }
            }

            public SerializableContentAlignment TextAlign
            {
                get { return _toolLabel.TextAlign; }
                set { _toolLabel.TextAlign = value; }
            }
        }
    }
}
