using System;
using System.Collections.Generic;
using System.Windows;

namespace Obtanix.ToolDesigner.Designers
{
    /// <summary>
    /// A view that holds component views and reports visual children added or removed.
    /// </summary>
    public interface IContainerView
    {
        IEnumerable<FrameworkElement> ChildElements { get; }
        event Action<FrameworkElement> VisualChildAdded;
        event Action<FrameworkElement> VisualChildRemoved;
    }
}
