/*
 * A ComboBox that draws its own items: it draws each item's text, except the UnaryOperator.None
 * entry, which it draws as a horizontal line across the row. When disabled, the colours depend on
 * DisabledColor and AutoColorScheme. Both setters invalidate the control so the change is
 * repainted.
 */
using System.Drawing;
using System.Windows.Forms;
using Obtanix.DataAccess;

namespace Obtanix.ToolKit.Tool.LogicManager
{
    public class LogicManagerComboBox : ComboBox
    {
        private System.ComponentModel.Container _components = null;

        private Color _disabledColor = SystemColors.Control;
        private bool _autoColorScheme = true;

        public LogicManagerComboBox()
        {
            InitializeComponent();

            // OwnerDrawFixed routes every item through OnDrawItem at a single fixed item height.
            DrawMode = DrawMode.OwnerDrawFixed;
        }

        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if(_components != null)
                {
                    _components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        private void InitializeComponent()
        {
        }

        public Color DisabledColor
        {
            get { return _disabledColor; }
            set
            {
                _disabledColor = value;
                Invalidate();
            }
        }

        public bool AutoColorScheme
        {
            get { return _autoColorScheme; }
            set
            {
                _autoColorScheme = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Chooses the colours, fills the item background, then draws a line or text. When disabled
        /// with AutoColorScheme off, the background becomes DisabledColor. With AutoColorScheme on
        /// and DisabledColor left at SystemColors.Control, it draws grey text on the control
        /// colour. Any other combination keeps the colours passed in.
        /// </summary>
        protected override void OnDrawItem( DrawItemEventArgs e )
        {
            var foreColor = e.ForeColor;
            var backColor = e.BackColor;

            //on disable, draw grayed out text
            if( ( e.State & DrawItemState.Disabled ) == DrawItemState.Disabled )
            {
                if( AutoColorScheme == false )
                {
                    backColor = _disabledColor;
                }

                //if using window default colors then we need to set grayed out text
                else if( _disabledColor.Equals( SystemColors.Control ) )
                {
                    backColor = SystemColors.Control;
                    foreColor = SystemColors.GrayText;
                }
            }

            //fill in item background area
            e.Graphics.FillRectangle( new SolidBrush( backColor ), e.Bounds );

            //on empty items, exit for speed optimization
            if( e.Index < 0 )
            {
                // A negative index means there is no item to draw (for example an empty
                // selection), so only the background is painted.
                base.OnDrawItem( e );
                return;
            }

            //draw horizontal delimeter
            if( Items[e.Index] is LogicManagerValue.UnaryOperator && (LogicManagerValue.UnaryOperator)Items[e.Index] == LogicManagerValue.UnaryOperator.None)
            {
                // The line runs through the vertical middle of the row. With bounds Y = 30 and
                // Height = 15, integer division gives 7, so the line is drawn at y = 37.
                e.Graphics.DrawLine( new Pen( foreColor ), new PointF( e.Bounds.Left, e.Bounds.Height / 2 + e.Bounds.Y ),
                                     new PointF( e.Bounds.Right, e.Bounds.Height / 2 + e.Bounds.Y ) );
            }
            //draw item string
            else
            {
                // The text is drawn one pixel below the top of the item bounds.
                e.Graphics.DrawString( Items[e.Index].ToString(), Font, new SolidBrush( foreColor ),
                                       e.Bounds.X, e.Bounds.Y + 1 );
            }

            base.OnDrawItem( e );
        }
    }
}
