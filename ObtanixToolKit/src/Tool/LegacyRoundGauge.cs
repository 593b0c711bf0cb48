/*
 * Builds a round dial from separate DrawingVisual layers: a face, tick marks, tick labels, a units
 * caption, a colored sweep band with optional reference-line bands, and a needle. Each layer is
 * built from the current property values and is never changed afterwards. When a property it
 * depends on changes, the layer is removed and a new one is created, and the property callbacks
 * choose which Update methods run. _drawingVisuals holds the live layers and is what
 * VisualChildrenCount and GetVisualChild expose, so list order is drawing order and a rebuilt
 * layer moves to the top. While the control is disabled, system colors replace the configured
 * colors and reference lines are hidden.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Obtanix.ToolKit.Tool
{
    // Represents the legacy round gauge.
    internal class LegacyRoundGauge : FrameworkElement
    {
        /// <summary>
        /// The layers nest radially by these constants. With Radius 100, ticks span 100 to 92, the
        /// sweep band 92 to 88, labels sit inside 86 after the 2-unit TickValueBuffer, and the
        /// needle reaches 88. TickCount 10 gives 11 ticks and 11 labels.
        /// </summary>
        private const double TickCount = 10.0;
        private const double TickWidth = 1.0;
        private const double TickLength = 8.0;
        private const double SweepWidth = 4.0;
        private const double BezelWidth = 1.0;
        private const double TickValueBuffer = 2.0;
        /// <summary>
        /// This is a fraction multiplied by Height: Height 120 puts the units caption at y 99.96.
        /// </summary>
        private const double UnitsLocationOffsetPercentage = 0.833; // Percentage to Height of control

        #region Dependency Properties

        /// <summary>
        /// Each property below has a change callback that rebuilds only the layers reading it.
        /// Center, Radius, ReferenceLines, ForegroundColor and FaceFill rebuild every layer.
        /// </summary>
        public static readonly DependencyProperty CenterProperty = DependencyProperty.Register("Center",typeof (Point),typeof (LegacyRoundGauge)
            , new FrameworkPropertyMetadata(new Point(0, 0), OnCenterPropertyChanged));
        public static readonly DependencyProperty FontFamilyProperty
            = DependencyProperty.Register("FontFamily",typeof (FontFamily),typeof (LegacyRoundGauge)
            , new FrameworkPropertyMetadata(new FontFamily("Microsoft Sans Serif"), OnFontFamilyPropertyChanged));
        public static readonly DependencyProperty RadiusProperty
            = DependencyProperty.Register("Radius",typeof (double),typeof (LegacyRoundGauge)
            , new FrameworkPropertyMetadata(0.0, OnRadiusPropertyChanged));
        public static readonly DependencyProperty StartAngleProperty
            = DependencyProperty.Register("StartAngle",typeof (double),typeof (LegacyRoundGauge)
            , new FrameworkPropertyMetadata(0.0, OnStartAnglePropertyChanged));
        public static readonly DependencyProperty DegreesProperty
            = DependencyProperty.Register("Degrees",typeof (double),typeof (LegacyRoundGauge)
            , new FrameworkPropertyMetadata(0.0, OnDegreesPropertyChanged));
        /// <summary>
        /// MinValue and MaxValue are floats but reach the layers as doubles; the defaults give a 0
        /// to 10 scale.
        /// </summary>
        public static readonly DependencyProperty MinValueProperty
            = DependencyProperty.Register("MinValue",typeof (float),typeof (LegacyRoundGauge)
            , new FrameworkPropertyMetadata(0.0f, OnMinValuePropertyChanged));
        public static readonly DependencyProperty MaxValueProperty
            = DependencyProperty.Register("MaxValue",typeof (float),typeof (LegacyRoundGauge)
            , new FrameworkPropertyMetadata(10.0f, OnMaxValuePropertyChanged));
        public static readonly DependencyProperty NeedleColorProperty
            = DependencyProperty.Register("NeedleColor",typeof (Color),typeof (LegacyRoundGauge)
            , new FrameworkPropertyMetadata(Colors.Red, OnNeeldeColorPropertyChanged));
        public static readonly DependencyProperty SweepColorProperty
            = DependencyProperty.Register("SweepColor",typeof (Color) ,typeof (LegacyRoundGauge)
            , new FrameworkPropertyMetadata(Colors.SteelBlue, OnSweepColorPropertyChanged));
        /// <summary>
        /// Only assigning a new sequence raises the callback. Adding or removing items in the same
        /// collection doesn't rebuild the bands.
        /// </summary>
        public static readonly DependencyProperty ReferenceLinesProperty
            = DependencyProperty.Register("ReferenceLines", typeof(IEnumerable<ReferenceLineViewModel>), typeof(LegacyRoundGauge)
            , new FrameworkPropertyMetadata(null, OnReferenceLinesPropertyChanged));
        public static readonly DependencyProperty ForegroundColorProperty = DependencyProperty.Register("ForegroundColor"
            , typeof (Color), typeof (LegacyRoundGauge), new FrameworkPropertyMetadata(Colors.Black, OnForegroundColorPropertyChanged));
        public static readonly DependencyProperty FaceFillProperty = DependencyProperty.Register("FaceFill"
            , typeof (Brush), typeof (LegacyRoundGauge), new FrameworkPropertyMetadata(null, OnFaceFillPropertyChanged));
        /// <summary>
        /// Value is held as text so that an empty or unparsable value can hide the needle;
        /// UpdateNeedleDrawingVisual does the parsing.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value"
            , typeof (string), typeof (LegacyRoundGauge), new FrameworkPropertyMetadata(null, OnValuePropertyChanged));
        public static readonly DependencyProperty NumberFormatProperty = DependencyProperty.Register("NumberFormat"
            , typeof (NumberFormat), typeof (LegacyRoundGauge), new FrameworkPropertyMetadata(new NumberFormat(), OnNumberFormatPropertyChanged));
        /// <summary>
        /// Multiplier affects only the printed tick labels, dividing each unless it is exactly 1.
        /// </summary>
        public static readonly DependencyProperty MultiplierProperty = DependencyProperty.Register("Multiplier", typeof (float)
            , typeof (LegacyRoundGauge), new FrameworkPropertyMetadata((float) 0.0, OnMultiplierPropertyChanged));
        public static readonly DependencyProperty UnitsTextProperty = DependencyProperty.Register("UnitsText"
            , typeof (string), typeof (LegacyRoundGauge), new PropertyMetadata(OnUnitsPropertyChanged));

        #region Properties

        public Point Center
        {
            get
            {
                return (Point) GetValue(CenterProperty);
            }
            set
            {
                SetValue(CenterProperty, value);
            }
        }

        /// <summary>
        /// Every layer is positioned from Center, so all of them are rebuilt.
        /// </summary>
        private static void OnCenterPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((LegacyRoundGauge)d).UpdateAllDrawingVisuals();
        }

        public FontFamily FontFamily
        {
            get
            {
                return (FontFamily)GetValue(FontFamilyProperty);
            }
            set
            {
                SetValue(FontFamilyProperty, value);
            }
        }

        /// <summary>
        /// Only the text layers use the font, so ticks, sweep, face and needle keep their current
        /// instances.
        /// </summary>
        private static void OnFontFamilyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((LegacyRoundGauge)d).UpdateTickValuesDrawingVisual();
            ((LegacyRoundGauge)d).UpdateUnitsDrawingVisual();
        }

        public double Radius
        {
            get
            {
                return (double) GetValue(RadiusProperty);
            }
            set
            {
                SetValue(RadiusProperty, value);
            }
        }

        private static void OnRadiusPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((LegacyRoundGauge)d).UpdateAllDrawingVisuals();
        }

        public double StartAngle
        {
            get
            {
                return (double) GetValue(StartAngleProperty);
            }
            set
            {
                SetValue(StartAngleProperty, value);
            }
        }

        private static void OnStartAnglePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((LegacyRoundGauge)d).UpdateStartAngle();
        }

        /// <summary>
        /// Face and units don't depend on the angle, so they stay where they are. The four rebuilt
        /// layers move to the top in this order, with the needle last.
        /// </summary>
        private void UpdateStartAngle()
        {
            UpdateTicksDrawingVisual();
            UpdateTickValuesDrawingVisual();
            UpdateSweep();
            UpdateNeedleDrawingVisual();
        }

        public double Degrees
        {
            get
            {
                return (double) GetValue(DegreesProperty);
            }
            set
            {
                SetValue(DegreesProperty, value);
            }
        }

        private static void OnDegreesPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((LegacyRoundGauge)d).UpdateDegrees();
        }

        private void UpdateDegrees()
        {
            UpdateTicksDrawingVisual();
            UpdateTickValuesDrawingVisual();
            UpdateSweep();
            UpdateNeedleDrawingVisual();
        }

        public float MinValue
        {
            get
            {
                return (float) GetValue(MinValueProperty);
            }
            set
            {
                SetValue(MinValueProperty, value);
            }
        }

        private static void OnMinValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((LegacyRoundGauge)d).UpdateMinMaxValue();
        }

        public float MaxValue
        {
            get
            {
                return (float) GetValue(MaxValueProperty);
            }
            set
            {
                SetValue(MaxValueProperty, value);
            }
        }

        private static void OnMaxValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((LegacyRoundGauge)d).UpdateMinMaxValue();
        }

        /// <summary>
        /// Ticks depend only on angle and count, not on the value range, so they are not rebuilt
        /// here.
        /// </summary>
        private void UpdateMinMaxValue()
        {
            UpdateTickValuesDrawingVisual();
            UpdateSweep();
            UpdateNeedleDrawingVisual();
        }
            

        public Color NeedleColor
        {
            get
            {
                return (Color) GetValue(NeedleColorProperty);
            }
            set
            {
                SetValue(NeedleColorProperty, value);
            }
        }

        private static void OnNeeldeColorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((LegacyRoundGauge)d).UpdateNeedleDrawingVisual();
        }

        public Color SweepColor
        {
            get
            {
                return (Color) GetValue(SweepColorProperty);
            }
            set
            {
                SetValue(SweepColorProperty, value);
            }
        }

        /// <summary>
        /// Rebuilding the sweep also replaces every reference-line band, because UpdateSweep always
        /// handles both.
        /// </summary>
        private static void OnSweepColorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((LegacyRoundGauge)d).UpdateSweep();
        }

        public IEnumerable<ReferenceLineViewModel> ReferenceLines
        {
            get
            {
                return (IEnumerable<ReferenceLineViewModel>)GetValue(ReferenceLinesProperty);
            }
            set
            {
                SetValue(ReferenceLinesProperty, value);
            }
        }

        private static void OnReferenceLinesPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((LegacyRoundGauge)d).UpdateAllDrawingVisuals();
        }

        public Color ForegroundColor
        {
            get
            {
                return (Color)GetValue(ForegroundColorProperty);
            }
            set
            {
                SetValue(ForegroundColorProperty, value);
            }
        }

        /// <summary>
        /// The foreground color feeds the bezel, ticks, labels and units, hence the full rebuild.
        /// </summary>
        private static void OnForegroundColorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((LegacyRoundGauge)d).UpdateAllDrawingVisuals();
        }

        public Brush FaceFill
        {
            get
            {
                return (Brush)GetValue(FaceFillProperty);
            }
            set
            {
                SetValue(FaceFillProperty, value);
            }
        }

        private static void OnFaceFillPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((LegacyRoundGauge)d).UpdateAllDrawingVisuals();
        }

        public string Value
        {
            set
            {
                SetValue(ValueProperty, value);
            }
            get
            {
                return (string)GetValue(ValueProperty);
            }
        }

        /// <summary>
        /// Only the needle reads Value, so a new reading never rebuilds the other layers.
        /// </summary>
        private static void OnValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((LegacyRoundGauge)d).UpdateNeedleDrawingVisual();
        }

        public NumberFormat NumberFormat
        {
            get
            {
                return (NumberFormat)GetValue(NumberFormatProperty);
            }
            set
            {
                SetValue(NumberFormatProperty, value);
            }
        }

        private static void OnNumberFormatPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((LegacyRoundGauge)d).UpdateTickValuesDrawingVisual();
        }

        public float Multiplier
        {
            get
            {
                return (float)GetValue(MultiplierProperty);
            }
            set
            {
                SetValue(MultiplierProperty, value);
            }
        }

        private static void OnMultiplierPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((LegacyRoundGauge)d).UpdateMultiplier();
        }

        private void UpdateMultiplier()
        {
            UpdateTickValuesDrawingVisual();
            UpdateUnitsDrawingVisual();
            UpdateSweep();
            UpdateNeedleDrawingVisual();
        }

        public string UnitsText
        {
            get
            {
                return (string)GetValue(UnitsTextProperty);
            }
            set
            {
                SetValue(UnitsTextProperty, value);
            }
        }

        private static void OnUnitsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((LegacyRoundGauge)d).UpdateUnitsDrawingVisual();
        }

        #endregion
        #endregion
        #region Visual Children

        /// <summary>
        /// One field per layer keeps the current instance so that the next rebuild can remove it
        /// before adding its replacement.
        /// </summary>
        private RoundGaugeFaceDrawingVisual _faceDrawingVisual;
        private AngularTickMarksDrawingVisual _ticksDrawingVisual;
        private ArcSegmentDrawingVisual _sweepDrawingVisual;
        private AngularValuesDrawingVisual _tickValuesDrawingVisual;
        private TextDrawingVisual _unitsDrawingVisual;
        private LegacyNeedleDrawingVisual _needleDrawingVisual;

        private ReferenceLinesVisualFactory _referenceLinesFactory;
        /// <summary>
        /// Reference-line bands are tracked as a group; null means none are currently added.
        /// </summary>
        private DrawingVisual[] _referenceLineDrawingVisuals;

        /// <summary>
        /// These are the live children in drawing order: index 0 is painted first and later entries
        /// go on top.
        /// </summary>
        private List<DrawingVisual> _drawingVisuals = new List<DrawingVisual>();

        // Provide a required override for the VisualChildrenCount property.
        protected override int VisualChildrenCount
        {
            get { return _drawingVisuals.Count; }
        }

        // Provide a required override for the GetVisualChild method.
        protected override Visual GetVisualChild(int index)
        {
            // WPF walks children by index up to VisualChildrenCount; any index outside that range
            // is rejected.
            if (index < 0 || index >= _drawingVisuals.Count)
            {
                throw new ArgumentOutOfRangeException("index");
            }
            return _drawingVisuals[index];
        }

        private void UpdateGaugeFaceDrawingVisual()
        {
            RemoveDrawingVisual(_faceDrawingVisual);
            // The bezel brush comes from ForegroundColor. FaceFill goes through GetBrush, so a
            // disabled gauge shows the system light fill instead.
            _faceDrawingVisual = new RoundGaugeFaceDrawingVisual(Radius, Center, new SolidColorBrush(GetColor(ForegroundColor)), GetBrush(FaceFill), BezelWidth);
            AddDrawingVisual(_faceDrawingVisual);
        }

        private void UpdateTicksDrawingVisual()
        {
            RemoveDrawingVisual(_ticksDrawingVisual);
            _ticksDrawingVisual = new AngularTickMarksDrawingVisual(TickCount, Radius, TickLength, TickWidth, Center, StartAngle, Degrees, GetColor(ForegroundColor));
            AddDrawingVisual(_ticksDrawingVisual);
        }

        private void UpdateSweep()
        {
            RemoveDrawingVisual(_sweepDrawingVisual);

            // Old reference-line bands are removed along with the sweep so they never stay on top
            // of a rebuilt sweep. Clearing the array keeps a later call from trying to remove them
            // again.
            if (_referenceLineDrawingVisuals != null)
            {
                foreach (DrawingVisual drawingVisual in _referenceLineDrawingVisuals)
                {
                    RemoveDrawingVisual(drawingVisual);
                }
                _referenceLineDrawingVisuals = null;
            }

            // The band sits just inside the ticks. Radius must exceed TickLength + SweepWidth,
            // which is 12; otherwise ArcSegmentDrawingVisual gets a negative inner radius and
            // draws nothing.
            _sweepDrawingVisual = new ArcSegmentDrawingVisual(Radius - TickLength, SweepWidth, Center, StartAngle, Degrees, GetColor(SweepColor));
            AddDrawingVisual(_sweepDrawingVisual);

            // Disabled gauges, and gauges without reference lines, stop after the plain sweep.
            // Otherwise the bands are added after the sweep, so they paint over it in the same
            // ring.
            if (!IsEnabled || ReferenceLines == null) return;
            _referenceLinesFactory = new ReferenceLinesVisualFactory(ReferenceLines, Radius - TickLength, SweepWidth, Center, StartAngle, Degrees, MaxValue, MinValue);
            _referenceLineDrawingVisuals = _referenceLinesFactory.ArcDrawingVisuals;
            foreach(DrawingVisual drawingVisual in _referenceLineDrawingVisuals)
            {
                AddDrawingVisual(drawingVisual);
            }
        }

        private void UpdateTickValuesDrawingVisual()
        {
            RemoveDrawingVisual(_tickValuesDrawingVisual);
            // The labels' radius is the inner edge of the sweep band minus TickValueBuffer; Radius
            // 100 gives 86.
            _tickValuesDrawingVisual = new AngularValuesDrawingVisual(TickCount, MinValue, MaxValue, Multiplier, NumberFormat, FontFamily,
                Radius - TickLength - SweepWidth - TickValueBuffer, Center, StartAngle, Degrees, GetColor(ForegroundColor));
            AddDrawingVisual(_tickValuesDrawingVisual);
        }

        private void UpdateUnitsDrawingVisual()
        {
            RemoveDrawingVisual(_unitsDrawingVisual);
            // Uses the assigned Width and Height, not the laid-out size. The caption's position
            // therefore depends on both being set.
            _unitsDrawingVisual = new TextDrawingVisual(new Point(Width / 2, Height * UnitsLocationOffsetPercentage), 
                GetColor(ForegroundColor), FontFamily, UnitsText);
            AddDrawingVisual(_unitsDrawingVisual);
        }

        private void UpdateNeedleDrawingVisual()
        {
            RemoveDrawingVisual(_needleDrawingVisual);
            // isValued stays true only when Value parses. An empty, null or unparsable string
            // hides the needle, while the center dot is still drawn.
            bool isValued = true;
            double doubleValue = 0.0;
            if (String.IsNullOrEmpty(Value))
            {
                isValued = false;
            }
            else
            {
                try
                {
                    // Double.Parse uses the current culture, unlike the tick labels, and accepts
                    // that culture's NaN and infinity symbols; LegacyNeedleDrawingVisual treats
                    // those like a missing value.
                    doubleValue = Double.Parse(Value);
                }
                catch
                {
                    isValued = false;
                }
            }

            // The needle's length equals the inner edge of the sweep band, Radius - 12.
            _needleDrawingVisual = new LegacyNeedleDrawingVisual(Radius - TickLength - SweepWidth, Center, GetColor(NeedleColor), doubleValue, Degrees, StartAngle, MaxValue, MinValue, isValued);
            AddDrawingVisual(_needleDrawingVisual);
        }

        /// <summary>
        /// Undoes all three registrations that AddDrawingVisual makes. List.Remove simply returns
        /// false for an instance that isn't in the list.
        /// </summary>
        private void RemoveDrawingVisual(DrawingVisual drawingVisual)
        {
            _drawingVisuals.Remove(drawingVisual);
            RemoveVisualChild(drawingVisual);
            RemoveLogicalChild(drawingVisual);
        }

        /// <summary>
        /// Appending puts the new layer above every existing one, which is why rebuild order
        /// decides stacking.
        /// </summary>
        private void AddDrawingVisual(DrawingVisual drawingVisual)
        {
            _drawingVisuals.Add(drawingVisual);
            AddVisualChild(drawingVisual);
            AddLogicalChild(drawingVisual);
        }

        /// <summary>
        /// This order sets the full stack: face at the bottom, then ticks, labels, units, sweep
        /// with reference lines, and the needle on top. A partial rebuild later moves only its own
        /// layers to the top.
        /// </summary>
        private void UpdateAllDrawingVisuals()
        {
            UpdateGaugeFaceDrawingVisual();
            UpdateTicksDrawingVisual();
            UpdateTickValuesDrawingVisual();
            UpdateUnitsDrawingVisual();
            UpdateSweep();
            UpdateNeedleDrawingVisual();
        }

        /// <summary>
        /// A disabled gauge draws every colored part in the system dark control color, whatever the
        /// property values are.
        /// </summary>
        private Color GetColor(Color enabledColor)
        {
            if (!IsEnabled)
            {
                return SystemColors.ControlDarkColor;
            }
            else
            {
                return enabledColor;
            }
        }

        private Brush GetBrush(Brush enabledBrush)
        {
            if (!IsEnabled)
            {
                return SystemColors.ControlLightBrush;
            }
            else
            {
                return enabledBrush;
            }
        }

        /// <summary>
        /// Every render pass recreates all layers, in addition to the rebuilds from property
        /// callbacks. The content lives in the child visuals, not in drawingContext.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            UpdateAllDrawingVisuals();
            base.OnRender(drawingContext);
        }

        #endregion Visual Children

        public LegacyRoundGauge()
        {
            // No property callback covers IsEnabled here, so this handler is what swaps the colors
            // and shows or hides reference lines when it changes.
            IsEnabledChanged += LegacyGauge_IsEnabledChanged;
        }

        private void LegacyGauge_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UpdateAllDrawingVisuals();
        }
    }                                            
}
