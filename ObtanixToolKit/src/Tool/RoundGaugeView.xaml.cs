using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Interaction logic for RoundGaugeView.xaml
    /// </summary>
    public partial class RoundGaugeView : UserControl
    {
        /// <summary>
        /// Defaults to "gaugeTemplate" when no template name is set.
        /// </summary>
        public static readonly DependencyProperty TemplateNameProperty =
            DependencyProperty.Register("TemplateName", typeof(string), typeof(RoundGaugeView), new PropertyMetadata("gaugeTemplate"));
        public static readonly DependencyProperty GaugeSizeProperty = DependencyProperty.Register("GaugeSize", typeof(Size), typeof(RoundGaugeView));
        public static readonly DependencyProperty RadiusProperty = DependencyProperty.Register("Radius", typeof(double), typeof(RoundGaugeView));
        public static readonly DependencyProperty SweepOuterRadiusProperty = DependencyProperty.Register("SweepOuterRadius", typeof(double), typeof(RoundGaugeView));
        public static readonly DependencyProperty SweepInnerRadiusProperty = DependencyProperty.Register("SweepInnerRadius", typeof(double), typeof(RoundGaugeView));
        public static readonly DependencyProperty CenterProperty = DependencyProperty.Register("Center", typeof(Point), typeof(RoundGaugeView));
        public static readonly DependencyProperty SweepStartAngleProperty = DependencyProperty.Register("SweepStartAngle", typeof(double), typeof(RoundGaugeView));
        public static readonly DependencyProperty SweepDegreesProperty = DependencyProperty.Register("SweepDegrees", typeof(double), typeof(RoundGaugeView));
        /// <summary>
        /// Defaults to 1, so a bezel is drawn even when no width is given.
        /// </summary>
        public static readonly DependencyProperty BezelWidthProperty = DependencyProperty.Register("BezelWidth", typeof(double), typeof(RoundGaugeView), new PropertyMetadata(1d));

        public RoundGaugeView()
        {
            this.InitializeComponent();

            // provide default values
            this.Radius = 60d;
            // Size and centre are computed from Radius only at construction; changing Radius later
            // does not update them. With the default 60 the gauge is 120 by 120 and centred at
            // (60, 60).
            this.GaugeSize = new Size(Radius * 2, Radius * 2);
            this.Center = new Point(Radius, Radius);
            // Start at 45 degrees and sweep 270, so the graduations end at 315 degrees measured
            // clockwise from 3 o'clock, leaving a 90 degree gap.
            this.SweepStartAngle = 45d;
            this.SweepDegrees = 270d;
            // Set as a local value, so it overrides any inherited font family for this control.
            this.FontFamily = new FontFamily("Microsoft Sans Serif");
        }

        /// <summary>
        /// Holds the name of the template that will be used to render the gauge visual.
        /// </summary>
        public string TemplateName
        {
            get { return (string)this.GetValue(TemplateNameProperty); }
            set { this.SetValue(TemplateNameProperty, value); }
        }

        /// <summary>
        /// Gets or set the size of the gauge.
        /// </summary>
        public Size GaugeSize
        {
            get { return (Size)this.GetValue(GaugeSizeProperty); }
            set { this.SetValue(GaugeSizeProperty, value); }
        }

        /// <summary>
        /// Gets the radius (in pixels) of the round gauge.
        /// </summary>
        public double Radius
        {
            get { return (double)this.GetValue(RadiusProperty); }
            set { this.SetValue(RadiusProperty, value); }
        }

        /// <summary>
        /// Gets or set the outer radius of the sweeper of the gauge.
        /// </summary>
        public double SweepOuterRadius
        {
            get { return (double)this.GetValue(SweepOuterRadiusProperty); }
            set { this.SetValue(SweepOuterRadiusProperty, value); }
        }

        /// <summary>
        /// Gets or sets the inner radius of the sweeper of the gauge.
        /// </summary>
        public double SweepInnerRadius
        {
            get { return (double)this.GetValue(SweepInnerRadiusProperty); }
            set { this.SetValue(SweepInnerRadiusProperty, value); }
        }

        /// <summary>
        /// Gets or sets the <see cref="Point"/> code represents the association point around which graduations are drawn.
        /// </summary>
        public Point Center
        {
            get { return (Point)this.GetValue(CenterProperty); }
            set { this.SetValue(CenterProperty, value); }
        }

        /// <summary>
        /// Gets or sets the zero reference angle for graduation lines, measured clockwise from the 3 o'clock position.
        /// </summary>
        public double SweepStartAngle
        {
            get { return (double)this.GetValue(SweepStartAngleProperty); }
            set { this.SetValue(SweepStartAngleProperty, value); }
        }

        /// <summary>
        /// Gets or sets the number of degrees through which graduation lines can be distributed clockwise from the zero reference angle.
        /// </summary>
        public double SweepDegrees
        {
            get { return (double)this.GetValue(SweepDegreesProperty); }
            set { this.SetValue(SweepDegreesProperty, value); }
        }

        /// <summary>
        /// Gets or sets the width of the border of the <see cref="RoundGaugeView"/>.
        /// </summary>
        public double BezelWidth
        {
            get { return (double)this.GetValue(BezelWidthProperty); }
            set { this.SetValue(BezelWidthProperty, value); }
        }
    }
}
