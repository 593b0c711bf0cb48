/*
 * Code-behind for the settings editor window: on closing it moves keyboard focus from the focused
 * element to the next one, and when the settings tree selection changes it scrolls the parameter
 * group area back to its top.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Obtanix.ToolKit.Settings
{
    public partial class GenericSettingsEditorView : IGenericSettingsEditorView
    {
        public GenericSettingsEditorView()
        {
            InitializeComponent();
        }

        private void OnWindowClosing(object sender, CancelEventArgs e)
        {
            var element = Keyboard.FocusedElement as UIElement;

            // With nothing focused, FocusedElement is not a UIElement and no focus move is made.
            if (element != null)
                element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
        }
        private void SettingsTreeViewSelectedItemChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<object> e)
        {
            _parameterGroupScrollViewer.ScrollToTop();
        }
    }
}
