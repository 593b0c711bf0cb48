using System;
using System.Linq.Expressions;
using System.ComponentModel;
using System.Diagnostics;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Extensions for triggering events for consumption in XAML. This
    /// allows for binding to an event.
    /// </summary>
    public static class NotificationExtensions
    {
        /// <summary>
        /// Notifies the listeners of a property change for the specified expression.
        /// </summary>
        /// <param name="eventHandler">The event handler that will receive the notification.</param>
        /// <param name="expression">The lambda expression that captures the object instance and its property.</param>
        public static void Notify(this PropertyChangedEventHandler eventHandler, Expression<Func<object>> expression)
        {
            if (null == eventHandler)
                return;

            // The member expression must wrap a closure field or constant so the sender instance
            // can be recovered from it; a lambda like () => Name yields a ConstantExpression
            // holding the captured object.
            var memberExpression = BindingHelper.GetMemberExpression(expression);
            var constantExpression = memberExpression.Expression as ConstantExpression;

            // Can happen if the property of the last object in an expression chain got accessed.
            if (null == constantExpression)
            {
                Trace.WriteLine("ConstantExpression was null during property notification. Some properties may not work correctly.");
                return;
            }

            // Handlers run on the UI dispatcher so bound controls are touched only from their own
            // thread; off that thread the call is queued and returns before any handler runs.
            UIContext.Run(() =>
            {
                // Each handler is invoked on its own so that one throwing subscriber does not stop
                // the rest from being notified; exceptions are swallowed.
                foreach (var handler in eventHandler.GetInvocationList())
                {
                    try
                    {
                        // DynamicInvoke is used because the invocation list holds plain delegates;
                        // the sender is the captured object, not the caller.
                        handler.DynamicInvoke(constantExpression.Value, new PropertyChangedEventArgs(memberExpression.Member.Name));
                    }
                    catch { }
                }
            });
        }

        /// <summary>
        /// Raised when this viewmodel property changes.
        /// </summary>
        /// <typeparam name="T">The type of the ViewModel.</typeparam>
        /// <param name="objectThatNotifies">The ViewModel object.</param>
        /// <param name="expression">A lambda expression that gets the property getter.</param>
        /// <param name="handler">The handler to be invoked when changed.</param>
        public static void SubscribeToChange<T>(this T objectThatNotifies, Expression<Func<object>> expression, PropertyChangedHandler<T> handler)
            where T : INotifyPropertyChanged
        {
            objectThatNotifies.PropertyChanged += (s, e) =>
            {
                // The expression is re-evaluated for its name on every change notice, and the
                // handler runs only for that one property. A null PropertyName, which means every
                // property changed, is skipped.
                if (string.Equals(e.PropertyName, BindingHelper.Name(expression)))
                {
                    handler(objectThatNotifies);
                }
            };
        }

        public static void SubscribeToChange(this INotifyPropertyChanged objectThatNotifies, Expression<Func<object>> expression, PropertyChangedHandler<INotifyPropertyChanged> handler)
        {
            // Forwards to the generic overload with T fixed to the interface, so the handler
            // receives the object typed as INotifyPropertyChanged.
            objectThatNotifies.SubscribeToChange<INotifyPropertyChanged>(expression, handler);
        }

        /// <summary>
        /// Raised when this viewmodel property changes.
        /// </summary>
        /// <param name="objectThatNotifies">The ViewModel object.</param>
        /// <param name="propertyName">The name of the property.</param>
        /// <param name="handler">The handler to be invoked when changed.</param>
        public static void SubscribeToChange(this INotifyPropertyChanged objectThatNotifies, string propertyName, PropertyChangedHandler<INotifyPropertyChanged> handler)
        {
            objectThatNotifies.PropertyChanged += (s, e) =>
            {
                // A null PropertyName is skipped; the comparison is case-sensitive and
                // ordinal.
                if (string.Equals(e.PropertyName, propertyName))
                {
                    handler(objectThatNotifies);
                }
            };
        }
    }
}
