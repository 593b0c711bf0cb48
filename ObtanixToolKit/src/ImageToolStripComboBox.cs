/*
 * A tool-strip version of ImageComboBox. It switches the hosted ComboBox to owner drawing and
 * paints each row from its DrawItem event. Each row gets an optional image, taken from the
 * attached ImageList by the item's ImageKey, followed by the item text.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Design;


namespace Obtanix.ToolKit
{
    public class ImageToolStripComboBox : ToolStripComboBox
    {
        private ImageList _imageList;

        public ImageToolStripComboBox()
        {
            // Fix the style at construction so we can't damage ourselves later
            ComboBox.DrawMode = DrawMode.OwnerDrawFixed;
            // Owner drawing only raises DrawItem; without this handler the rows would paint empty.
            ComboBox.DrawItem += new DrawItemEventHandler(ComboBox_DrawItem);
        }

        public ImageList ImageList
        {
            get { return _imageList; }
            set { _imageList = value; }
        }

        /// <summary>
        /// Does the same row layout as ImageComboBox.OnDrawItem: background, focus box, an image at
        /// the row's top-left when a key and list exist, then the text offset by 4 plus the image
        /// width.
        /// </summary>
        void ComboBox_DrawItem(object sender, DrawItemEventArgs e)
        {
            e.DrawBackground();
            e.DrawFocusRectangle();
            if (e.Index >= 0)
            {
                ImageComboBoxItem item = Items[e.Index] as ImageComboBoxItem;
                int leftOffset = 4;
                // Rows whose item has no key, or a combo with no ImageList, keep the text at x =
                // 4.
                if (_imageList != null && item.ImageKey != null)
                {
                    leftOffset += _imageList.ImageSize.Width;
                    e.Graphics.DrawImage(_imageList.Images[item.ImageKey], new Point(e.Bounds.X, e.Bounds.Y));
                }

                SolidBrush brush = new SolidBrush(e.ForeColor);
                e.Graphics.DrawString(item.ToString(), e.Font, brush, leftOffset, e.Bounds.Top + 1);
            }
        }

        /// <summary>
        /// Only hands off to the base class; this class frees nothing of its own.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

    } //End of class ImageToolStripComboBox
}
