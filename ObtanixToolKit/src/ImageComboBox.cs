/*
 * A Windows Forms combo box that draws each entry itself, putting an image from an attached
 * ImageList at the left of the row and the entry's text after it. The image is looked up by the
 * ImageKey of an ImageComboBoxItem. The constructor fixes the draw mode and drop-down style, and
 * the public DrawMode and DropDownStyle properties hide the base ones so nothing can change them
 * afterwards.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Design;
using System.ComponentModel;


namespace Obtanix.ToolKit
{
    public class ImageComboBox : ComboBox
    {
        private ImageList _imageList;

        public ImageComboBox()
        {
            // Fix the style at construction so we can't damage ourselves later
            base.DrawMode = DrawMode.OwnerDrawVariable;
            // DropDownList stops the user from typing free text, so every shown value is an item
            // that OnDrawItem can paint.
            base.DropDownStyle = ComboBoxStyle.DropDownList;
        }

        [DefaultValue(null)]
        public ImageList ImageList
        {
            get { return _imageList; }
            set { _imageList = value; }
        }

        [Browsable(false)]
        public new DrawMode DrawMode
        {
            get { return base.DrawMode; }
            // Assignments are ignored on purpose: owner drawing only works while the mode set in
            // the constructor stays in place.
            set { }
        }

        [Browsable(false)]
        public new ComboBoxStyle DropDownStyle
        {
            get { return base.DropDownStyle; }
            set { }
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            e.DrawBackground();
            e.DrawFocusRectangle();
            if (e.Index >= 0)
            {
                // Entries are read as ImageComboBoxItem; the text drawn is the item's ToString().
                ImageComboBoxItem item = Items[e.Index] as ImageComboBoxItem;
                int leftOffset = 4;
                if (_imageList != null && item.ImageKey != null)
                {
                    // The text is pushed right by the image width: with 16-pixel images the text
                    // starts at 4 + 16 = 20.
                    leftOffset += _imageList.ImageSize.Width;
                    e.Graphics.DrawImage(_imageList.Images[item.ImageKey], new Point(e.Bounds.X, e.Bounds.Y));
                }

                SolidBrush brush = new SolidBrush(e.ForeColor);
                e.Graphics.DrawString(item.ToString(), e.Font, brush, leftOffset, e.Bounds.Top + 1);
            }
            base.OnDrawItem(e);
        }

    }
}
