/*
 * An attached MethodName property for DataGrid. Setting it on a grid creates one handler that
 * subscribes the double-click of each row as the row loads and unsubscribes it as the row unloads.
 * Double-clicking a selected row looks up a public method of that name on the grid's DataContext
 * by reflection and calls it with no arguments.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Obtanix.ToolKit.WpfUtility.DataGrids
{
    public sealed class RowDoubleClickHandler : FrameworkElement
    {
        public static readonly DependencyProperty MethodNameProperty = DependencyProperty.RegisterAttached("MethodName", typeof(string), typeof(RowDoubleClickHandler), new PropertyMetadata((o, e) =>
            {
                if (o is DataGrid dataGrid && !(bool)dataGrid.GetValue(HookedProperty))
                {
                    // Only DataGrid targets are hooked, and each grid only once. The instance stays
                    // reachable only through the row subscriptions it makes.
                    dataGrid.SetValue(HookedProperty, true);
                    new RowDoubleClickHandler(dataGrid);
                }
        }));

        /// <summary>
        /// Private marker, false by default, that records a grid has already been hooked so that a
        /// second MethodName assignment adds no second handler.
        /// </summary>
        private static readonly DependencyProperty HookedProperty = DependencyProperty.RegisterAttached("Hooked", typeof(bool), typeof(RowDoubleClickHandler), new PropertyMetadata(false));

        public static string GetMethodName(DataGrid dataGrid)
        {
            return (string)dataGrid.GetValue(MethodNameProperty);
        }

        public static void SetMethodName(DataGrid dataGrid, string value)
        {
            dataGrid.SetValue(MethodNameProperty, value);
        }

        public RowDoubleClickHandler(DataGrid dataGrid)
        {
            MouseButtonEventHandler handler = (sender, args) =>
                {
                    // A double-click on a row that is not selected does nothing.
                    if (   sender is DataGridRow row
                        && row.IsSelected)
                    {
                        // The name is read at click time, so a later change to MethodName applies
                        // without rehooking.
                        string methodName     = RowDoubleClickHandler.GetMethodName(dataGrid);
                        MethodInfo methodInfo = dataGrid.DataContext.GetType().GetMethod(methodName);

                        if (methodInfo == null)
                        {
                            // A name with no matching public method ends in MissingMethodException
                            // instead of a silent no-op.
                            throw new MissingMethodException(methodName);
                        }

                        // Passing null arguments means the target method must take no parameters.
                        methodInfo.Invoke(dataGrid.DataContext, null);
                    }
            };

            dataGrid.LoadingRow   += (s, e) => e.Row.MouseDoubleClick += handler;
            // Detaching on unload stops a recycled row from collecting a second subscription when
            // it loads again.
            dataGrid.UnloadingRow += (s, e) => e.Row.MouseDoubleClick -= handler;
        }
    }
}
