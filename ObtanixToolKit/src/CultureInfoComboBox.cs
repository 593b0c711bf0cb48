/*
 * A WPF combo box that lists the cultures in Cultures by native name and keeps its selected item
 * and SelectedCulture matched in both directions. Setting Cultures rebuilds Items with one wrapper
 * per culture. Setting SelectedCulture selects the wrapper holding an equal culture, and picking
 * an item writes its culture back. The two properties can be set in either order, because each
 * change handler looks for a match in the other's data.
 */
using System.Windows;
using System.Windows.Controls;
using System.Globalization;

namespace Obtanix.ToolKit
{
    internal class CultureInfoComboBox : ComboBox
    {
        public static readonly DependencyProperty CulturesProperty =
            DependencyProperty.Register("Cultures", typeof(CultureInfo[]), typeof(CultureInfoComboBox), new PropertyMetadata(null, OnCulturesChanged));

        public static readonly DependencyProperty SelectedCultureProperty =
            DependencyProperty.Register("SelectedCulture", typeof(CultureInfo), typeof(CultureInfoComboBox), new PropertyMetadata(null, OnSelectedCultureChanged));

        public CultureInfo[] Cultures
        {
            get { return (CultureInfo[])GetValue(CulturesProperty); }
            set { SetValue(CulturesProperty, value); }
        }

        private static void OnCulturesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as CultureInfoComboBox;
            if (control != null)
            {
                control.Items.Clear();
                foreach (var culture in (CultureInfo[]) e.NewValue)
                {
                    var cultureInfoWrapper = new CultureInfoWrapper(culture);
                    control.Items.Add(cultureInfoWrapper);
                    // This covers SelectedCulture being set before Cultures: the matching entry is
                    // selected as soon as it is added.
                    if (culture.Equals(control.SelectedCulture))
                    {
                        control.SelectedItem = cultureInfoWrapper;
                    }
                }
            }
        }

        public CultureInfo SelectedCulture
        {
            get { return (CultureInfo)GetValue(SelectedCultureProperty); }
            set { SetValue(SelectedCultureProperty, value); }
        }

        private static void OnSelectedCultureChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as CultureInfoComboBox;
            if (control != null)
            {
                foreach (CultureInfoWrapper cultureInfoWrapper in control.Items)
                {
                    // CultureInfo.Equals compares cultures by value, so an equal instance matches.
                    // A culture with no matching wrapper leaves the current selection unchanged.
                    if (cultureInfoWrapper.CultureInfo.Equals(e.NewValue))
                    {
                        control.SelectedItem = cultureInfoWrapper;
                    }
                }
            }
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            var cultureInfoWrapper = (CultureInfoWrapper)SelectedItem;
            // SelectedItem is null when the selection is cleared, as Items.Clear() does during a
            // rebuild. Skipping that case keeps SelectedCulture, so the rebuild can reselect it.
            // Writing a culture triggers a handler that selects the wrapper already selected,
            // which ends the round trip.
            if (cultureInfoWrapper != null)
            {
                SelectedCulture = cultureInfoWrapper.CultureInfo;
            }
        }

        private class CultureInfoWrapper
        {
            private readonly CultureInfo _cultureInfo;

            public CultureInfoWrapper(CultureInfo cultureInfo)
            {
                _cultureInfo = cultureInfo;
            }

            public CultureInfo CultureInfo
            {
                get { return _cultureInfo; }
            }

            /// <summary>
            /// The native name is what each entry shows when no item template is set.
            /// </summary>
            public override string ToString()
            {
                return _cultureInfo.NativeName;
            }

            public override int GetHashCode()
            {
                return _cultureInfo.GetHashCode();
            }
        }
    }
}
