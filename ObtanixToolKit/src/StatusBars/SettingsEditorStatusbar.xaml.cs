/*
 * Code-behind for the settings editor status bar. It exposes two string dependency properties,
 * SettingsCount and SelectedSettingsConstraint, which the hosting view can set or bind.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Obtanix.ToolKit.StatusBars
{
    /// <summary>
    /// SettingsEditor statusbar
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    public partial class SettingsEditorStatusBar
    {
        /// <summary>
        /// Registered without metadata, so the default value is null and no change callback runs.
        /// </summary>
        public static readonly DependencyProperty SettingsCountProperty =
            DependencyProperty.Register("SettingsCount",
                                        typeof (string),
                                        typeof (SettingsEditorStatusBar));

        /// <summary>
        /// The wrapper must only call GetValue and SetValue, because WPF bindings and XAML access
        /// the dependency property directly and skip any extra logic placed here.
        /// </summary>
        public string SettingsCount
        {
            get { return (string)GetValue(SettingsCountProperty); }
            set { SetValue(SettingsCountProperty, value); }
        }

        public static readonly DependencyProperty SelectedSettingsConstraintProperty =
            DependencyProperty.Register("SelectedSettingsConstraint",
                                        typeof(string),
                                        typeof(SettingsEditorStatusBar));

        public string SelectedSettingsConstraint
        {
            get { return (string)GetValue(SelectedSettingsConstraintProperty); }
            set { SetValue(SelectedSettingsConstraintProperty, value); }
        }

        public SettingsEditorStatusBar()
        {
            InitializeComponent();
        }
    }
}
