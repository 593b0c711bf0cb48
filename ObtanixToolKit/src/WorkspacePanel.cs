/*
 * A panel that resolves services by answering user-interaction requests itself, then deferring to
 * an injected provider, and otherwise to the nearest ancestor control that is itself a service
 * provider.
 */
using System;
using System.Windows.Forms;

namespace Obtanix.ToolKit
{
public class WorkspacePanel : Panel, IServiceProvider
{
    readonly IServiceProvider _serviceProvider;
    readonly WinFormsUserInteraction _userInteraction;

    public WorkspacePanel()
    {
    }

    public WorkspacePanel(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
        _userInteraction = new WinFormsUserInteraction(this, @"ToolKit");
    }

    public object GetService(Type serviceType)
    {
        // With the parameterless constructor this field is null, so such a request gets null
        // instead of falling through.
        if (typeof (IUserInteraction)==serviceType)
        {
            return _userInteraction;
        }

        // An injected provider takes every other request, so ancestors are never consulted, even
        // when it returns null.
        if (null != _serviceProvider)
        {
            return _serviceProvider.GetService(serviceType);
        }

        // ReSharper disable SuspiciousTypeConversion.Global
        // try finding one amongst our containing controls.
        IServiceProvider provider = GetServiceProvider(Parent);
        if (null == provider)
        {
            return null;
        }

        return provider.GetService(serviceType);
        // ReSharper restore SuspiciousTypeConversion.Global
    }

    /// <summary>
    /// Walks upward from the given control, not from this panel, returning null when no ancestor
    /// provides services.
    /// </summary>
    IServiceProvider GetServiceProvider(System.Windows.Forms.Control parent)
    {
        if (null == parent)
        {
            return null;
        }

        if (parent is IServiceProvider)
        {
            return parent as IServiceProvider;
        }

        if (null != parent.Parent)
        {
            return GetServiceProvider(parent.Parent);
        }

        return null;
    }
}
}
