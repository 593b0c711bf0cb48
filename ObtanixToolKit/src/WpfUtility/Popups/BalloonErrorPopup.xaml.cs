/*
 * A popup with two bindable dependency properties, error text and image. The constructor loads the
 * popup's markup through InitializeComponent, and that markup can bind to these values.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Obtanix.ToolKit.WpfUtility.Popups
{
    /// <summary>
    /// Interaction-logic for BalloonErrorPopup.xaml
    /// </summary>
    public partial class BalloonErrorPopup : Popup
    {
        /// <summary>
        /// Registered without metadata, so both properties default to null and a change runs no
        /// callback in this class.
        /// </summary>
        public static readonly DependencyProperty ErrorTextProperty = DependencyProperty.Register("ErrorText", typeof(string), typeof(BalloonErrorPopup));
        public static readonly DependencyProperty ImageSourceProperty = DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(BalloonErrorPopup));
        public BalloonErrorPopup()
        {
            InitializeComponent();
        }

        public string ErrorText
        {
            get { return (string)GetValue(ErrorTextProperty); }
            set { SetValue(ErrorTextProperty, value); }
        }

        public ImageSource ImageSource
        {
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }
    }
}
