/*
 * Popup control used by a property-grid slider editor. SliderValue and TickValue are bindable
 * double dependency properties, and ValueCommitted tells the host when the user is finished.
 */
namespace Obtanix.ToolKit.Tool.XYChart
{
    using System;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for SliderView.xaml
    /// </summary>
    public partial class SliderView : UserControl
    {
        public static readonly DependencyProperty SliderValueProperty = DependencyProperty.Register("SliderValue", typeof(double), typeof(SliderView));
        public static readonly DependencyProperty TickValueProperty = DependencyProperty.Register("TickValue", typeof(double), typeof(SliderView));

        /// <summary>
        /// Raised with EventArgs.Empty and no value; listeners read SliderValue themselves or rely
        /// on its binding.
        /// </summary>
        public event EventHandler ValueCommitted;

        public SliderView()
        {
            InitializeComponent();
        }

        public Double SliderValue
        {
            get { return (Double)GetValue(SliderValueProperty); }
            set { SetValue(SliderValueProperty, value); }
        }

        public Double TickValue
        {
            get { return (Double)GetValue(TickValueProperty); }
            set { SetValue(TickValueProperty, value); }
        }

        /// <summary>
        /// The null check means a click with no subscriber does nothing instead of throwing.
        /// </summary>
        void SignalValueCommitted()
        {
            if (ValueCommitted != null)
                this.ValueCommitted(this, EventArgs.Empty);
        }

        void _closeButton_Click(object sender, RoutedEventArgs e)
        {
            SignalValueCommitted();
        }
    }
}
