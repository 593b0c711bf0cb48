/*
 * Code-behind for a group panel user control whose border, fill, header and header text colors and
 * header title are dependency properties. Each property is registered with a default and wrapped
 * by a CLR property that reads and writes through GetValue and SetValue. Because they are
 * dependency properties, styles and bindings can set them as well as code.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Interaction logic for WPFColorizableGroupPanel.xaml
    /// </summary>
    public partial class WPFColorizableGroupPanel : UserControl
    {
        /// <summary>
        /// Defaults are system brushes, read once when these static fields are initialized.
        /// </summary>
        public static readonly DependencyProperty BorderColorProperty = DependencyProperty.Register(nameof(BorderColor),
            typeof(Brush), typeof(WPFColorizableGroupPanel), new UIPropertyMetadata(SystemColors.ActiveCaptionBrush));

        public static readonly DependencyProperty FillColorProperty = DependencyProperty.Register(nameof(FillColor),
            typeof(Brush), typeof(WPFColorizableGroupPanel), new UIPropertyMetadata(SystemColors.WindowBrush));

        /// <summary>
        /// Transparent by default, so the header shows no separate border until one is set.
        /// </summary>
        public static readonly DependencyProperty HeaderBorderColorProperty =
            DependencyProperty.Register(nameof(HeaderBorderColor), typeof(Brush), typeof(WPFColorizableGroupPanel),
                new UIPropertyMetadata(Brushes.Transparent));

        /// <summary>
        /// Vertical gradient whose end points lie outside the 0 to 1 box. The control therefore
        /// spans from 0.4/1.8, about 22%, to 1.4/1.8, about 78%, of the gradient, so neither pure
        /// end color shows at the edges. One brush instance serves as the default for every panel.
        /// </summary>
        public static readonly DependencyProperty HeaderColorProperty = DependencyProperty.Register(nameof(HeaderColor),
            typeof(Brush), typeof(WPFColorizableGroupPanel),
            new UIPropertyMetadata(new LinearGradientBrush(Colors.WhiteSmoke, SystemColors.ActiveCaptionColor,
                new Point(0, -.4), new Point(0, 1.4))));

        public static readonly DependencyProperty HeaderTextColorProperty =
            DependencyProperty.Register(nameof(HeaderTextColor), typeof(Brush), typeof(WPFColorizableGroupPanel),
                new UIPropertyMetadata(SystemColors.ActiveCaptionTextBrush));

        /// <summary>
        /// A panel with no title set shows the text Title.
        /// </summary>
        public static readonly DependencyProperty HeaderTextProperty = DependencyProperty.Register(nameof(HeaderText),
            typeof(string), typeof(WPFColorizableGroupPanel), new UIPropertyMetadata("Title"));

        /// <summary>
        /// InitializeComponent loads the XAML markup that defines the panel's layout.
        /// </summary>
        public WPFColorizableGroupPanel()
        {
            InitializeComponent();
        }

        public Brush BorderColor
        {
            get { return (Brush)GetValue(BorderColorProperty); }
            set { SetValue(BorderColorProperty, value); }
        }

        public Brush FillColor
        {
            get { return (Brush)GetValue(FillColorProperty); }
            set { SetValue(FillColorProperty, value); }
        }

        public Brush HeaderBorderColor
        {
            get { return (Brush)GetValue(HeaderBorderColorProperty); }
            set { SetValue(HeaderBorderColorProperty, value); }
        }

        public Brush HeaderColor
        {
            get { return (Brush)GetValue(HeaderColorProperty); }
            set { SetValue(HeaderColorProperty, value); }
        }

        public Brush HeaderTextColor
        {
            get { return (Brush)GetValue(HeaderTextColorProperty); }
            set { SetValue(HeaderTextColorProperty, value); }
        }

        public string HeaderText
        {
            get { return (string)GetValue(HeaderTextProperty); }
            set { SetValue(HeaderTextProperty, value); }
        }
    }
}
