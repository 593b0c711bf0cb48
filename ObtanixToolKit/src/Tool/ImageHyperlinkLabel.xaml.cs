/*
 * A WPF user control that exposes four dependency properties: link text, an image source, a
 * command and an orientation. Because they are dependency properties, callers can set them through
 * bindings, styles or XAML. The constructor only loads the control's markup, and each CLR property
 * simply forwards to the property system.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Interaction logic for ImageHyperlinkLabel.xaml
    /// </summary>
    public partial class ImageHyperlinkLabel : UserControl
    {
        /// <summary>
        /// Registered with no metadata, so the default is the type's default value: null for the
        /// string, image and command properties.
        /// </summary>
        public static readonly DependencyProperty LinkTextProperty =
            DependencyProperty.Register("LinkText", typeof(string), typeof(ImageHyperlinkLabel));

        public static readonly DependencyProperty ImageSourceProperty =
            DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(ImageHyperlinkLabel));

        public static readonly DependencyProperty ComponentCommandProperty =
            DependencyProperty.Register("ComponentCommand", typeof(ICommand), typeof(ImageHyperlinkLabel));
        
        /// <summary>
        /// With no metadata the default is Orientation.Horizontal, the enum's zero value.
        /// </summary>
        public static readonly DependencyProperty ComponentOrientationProperty =
            DependencyProperty.Register("ComponentOrientation", typeof(Orientation), typeof(ImageHyperlinkLabel));


        public ImageHyperlinkLabel()
        {
            // Loads the associated markup; named elements from the XAML exist only after this
            // call.
            InitializeComponent();
        }


        /// <summary>
        /// Bindings and XAML set the dependency property directly and bypass this wrapper, so logic
        /// added to any of these setters would not run in those cases.
        /// </summary>
        public string LinkText
        {
            get { return (string)GetValue(LinkTextProperty); }
            set { SetValue(LinkTextProperty, value); }
        }

        public ImageSource ImageSource
        {
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        public ICommand ComponentCommand
        {
            get { return (ICommand)GetValue(ComponentCommandProperty); }
            set { SetValue(ComponentCommandProperty, value); }
        }

        public Orientation ComponentOrientation
        {
            get { return (Orientation)GetValue(ComponentOrientationProperty); }
            set { SetValue(ComponentOrientationProperty, value); }
        }
    }
}
