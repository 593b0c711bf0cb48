namespace Obtanix.ToolKit.WpfUtility.GradientSelector {
    using Obtanix.ToolKit.Gradients;
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Shapes;
    
    [ValueConversion(typeof(Color), typeof(SerializableLinearGradient))]
    public class BrushToSerializableGradientConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            // Throws InvalidCastException unless value is a SerializableGradient.
            return ((SerializableGradient)value).WpfBrush;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            if (value is LinearGradientBrush) {
                return new SerializableLinearGradient((LinearGradientBrush)value);
            }
            else if (value is RadialGradientBrush) {
                return new SerializableRadialGradient((RadialGradientBrush)value);
            }
            else {
                // Only linear and radial gradient brushes can be converted back.
                throw new ArgumentException("Unsupported brush", "value");
            }
        }
    }
    
    public partial class PresetGradientPicker : UserControl {
        public event Action<Brush> GradientSelected;
        public event Action<Brush> CurrentGradientChanged;
        public event Action ValueCommitted;
        public static DependencyProperty PrimaryColorProperty = DependencyProperty.Register("PrimaryColor", typeof(Color), typeof(PresetGradientPicker), new PropertyMetadata(new Color()));
        public static DependencyProperty SecondaryColorProperty = DependencyProperty.Register("SecondaryColor", typeof(Color), typeof(PresetGradientPicker), new PropertyMetadata(new Color()));
        public static DependencyProperty CurrentGradientProperty = DependencyProperty.Register("CurrentGradient", typeof(Brush), typeof(PresetGradientPicker), new PropertyMetadata(new LinearGradientBrush()));
        private Brush _selectedGradient;
        public PresetGradientPicker() {
            this.DataContext = this;
            InitializeComponent();
            // Runs after InitializeComponent so _listBox exists; with nothing selected yet this is
            // null.
            this._selectedGradient = this.ListBoxSelectedGradient;
        }
        public Color PrimaryColor {
            get {
                return (Color)this.GetValue(PrimaryColorProperty);
            }
            set {
                this.SetValue(PrimaryColorProperty, value);
            }
        }
        public Color SecondaryColor {
            get {
                return (Color)this.GetValue(SecondaryColorProperty);
            }
            set {
                this.SetValue(SecondaryColorProperty, value);
            }
        }
        public Brush CurrentGradient {
            get {
                return (Brush)this.GetValue(CurrentGradientProperty);
            }
            set {
                this.SetValue(CurrentGradientProperty, value);
                // The event is raised only through this setter, not when the dependency property
                // is set by binding or SetValue.
                if (this.CurrentGradientChanged != null) {
                    this.CurrentGradientChanged(value);
                }
            }
        }
        private Brush ListBoxSelectedGradient {
            get {
                var grid = this._listBox.SelectedItem as Grid;
                if (grid == null) {
                    return null;
                }
                // Each list entry is assumed to be a Grid whose first child is the swatch shape.
                var shape = grid.Children[0] as Shape;
                if (shape == null) {
                    return null;
                }
                return shape.Fill;
            }
        }
        public Brush SelectedGradient {
            get {
                return this._selectedGradient;
            }
            set {
                this._selectedGradient = value;
                this.SelectMatchingListBoxGradient(value);
            }
        }
        private void SelectMatchingListBoxGradient(Brush brush) {
            foreach (Grid grid in this._listBox.Items) {
                var shape = grid.Children[0] as Shape;
                if (shape == null) {
                    continue;
                }
                // Matching compares brush type, geometry and stop offsets but not colours, since
                // every preset is built from the same two colours; SelectedGradient must not be
                // set to null, as GetType would throw.
                if (shape.Fill.GetType() != brush.GetType()) {
                    continue;
                }
                if (shape.Fill is LinearGradientBrush) {
                    this.SelectLinearGradientBrush(grid, brush);
                }
                else if (shape.Fill is RadialGradientBrush) {
                    this.SelectRadialGradientBrush(grid, brush);
                }
                else {
                    this.SelectListBoxItem(grid);
                }
            }
        }
        private void SelectLinearGradientBrush(Grid grid, Brush brush) {
            var gridBrush = ((Shape)grid.Children[0]).Fill as LinearGradientBrush;
            var linearBrush = brush as LinearGradientBrush;
            if (!gridBrush.EndPoint.Equals(linearBrush.EndPoint)) {
                return;
            }
            if (!gridBrush.StartPoint.Equals(linearBrush.StartPoint)) {
                return;
            }
            if (!this.AreGradientStopsEqual(gridBrush.GradientStops, linearBrush.GradientStops)) {
                return;
            }
            this.SelectListBoxItem(grid);
        }
        private void SelectRadialGradientBrush(Grid grid, Brush brush) {
            var gridBrush = ((Shape)grid.Children[0]).Fill as RadialGradientBrush;
            var radialBrush = brush as RadialGradientBrush;
            if (!gridBrush.Center.Equals(radialBrush.Center)) {
                return;
            }
            if (!gridBrush.GradientOrigin.Equals(radialBrush.GradientOrigin)) {
                return;
            }
            if (!gridBrush.RadiusX.Equals(radialBrush.RadiusX)) {
                return;
            }
            if (!gridBrush.RadiusY.Equals(radialBrush.RadiusY)) {
                return;
            }
            if (!this.AreGradientStopsEqual(gridBrush.GradientStops, radialBrush.GradientStops)) {
                return;
            }
            this.SelectListBoxItem(grid);
        }
        private bool AreGradientStopsEqual(GradientStopCollection gradientStopCollection1, GradientStopCollection gradientStopCollection2) {
            if (gradientStopCollection1.Count != gradientStopCollection2.Count) {
                return false;
            }
            for (int i = 0; i < gradientStopCollection1.Count; i++) {
                if (gradientStopCollection1[i].Offset != gradientStopCollection2[i].Offset) {
                    return false;
                }
            }
            return true;
        }
        private void SelectListBoxItem(Grid grid) {
            // Detached so selecting programmatically does not raise GradientSelected back to the
            // caller.
            this._listBox.SelectionChanged -= this.ListBoxSelectionChanged;
            this._listBox.SelectedItem = grid;
            this._listBox.SelectionChanged += this.ListBoxSelectionChanged;
        }
        private void GradientSwatch_MouseEnter(object sender, MouseEventArgs e) {
            var shape = sender as Shape;
            if (shape == null) {
                return;
            }
            this.CurrentGradient = shape.Fill;
        }
        private void GradientSwatch_MouseLeave(object sender, MouseEventArgs e) {
            // Hover only previews; leaving a swatch restores the committed selection.
            this.CurrentGradient = this.SelectedGradient;
        }
        private void ListBoxSelectionChanged(object sender, SelectionChangedEventArgs e) {
            this._selectedGradient = this.ListBoxSelectedGradient;
            if (this.GradientSelected != null) {
                this.GradientSelected(this.ListBoxSelectedGradient);
            }
        }
        private void GradientStop_Changed(object sender, EventArgs e) {
            // Raised when a bound colour changes any stop, so the preview follows the listbox
            // selection with the new colours.
            this.CurrentGradient = this.ListBoxSelectedGradient;
        }
        private void OnPrimaryColorSelected(Color color) {
            this._selectedGradient = this.ListBoxSelectedGradient;
            if (this.GradientSelected != null) {
                this.GradientSelected(this.SelectedGradient);
            }
        }
        private void OnSecondaryColorSelected(Color color) {
            this._selectedGradient = this.ListBoxSelectedGradient;
            if (this.GradientSelected != null) {
                this.GradientSelected(this.SelectedGradient);
            }
        }
        private void _closeButton_Click(object sender, RoutedEventArgs e) {
            if (this.ValueCommitted != null) {
                this.ValueCommitted();
            }
        }
    }
}
