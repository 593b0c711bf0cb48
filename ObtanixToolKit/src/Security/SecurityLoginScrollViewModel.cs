/*
 * Each constructor builds a login view model and a matching UserControl, then sets the control's
 * DataContext to that view model so the panel's bindings resolve against it. For a connected
 * device the pair is chosen by the session's authentication type. For a programming login it is
 * chosen by the concrete factory class. An unsupported kind throws ArgumentException from the
 * constructor before any DataContext is set. Dispose releases only the view model and leaves the
 * panel untouched.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Security;
using static Obtanix.Sid.SecurityDescriptor;
using Obtanix.Servlink;
using Obtanix.Xcp;

namespace Obtanix.ToolKit.Security
{
    /// <summary>
    /// Chooses the login panel and view model pair for a security type and keeps them bound to each
    /// other.
    /// </summary>
    public class SecurityLoginScrollViewModel : IDisposable
    {
        /// <summary>
        /// Owned here: Dispose disposes it and clears it, after which SecurityLoginPanelViewModel
        /// returns null.
        /// </summary>
        private ISecurityLoginViewModel _securityLoginPanelViewModel;

        /// <summary>
        /// Before connecting, only account login is possible, so this path always builds the
        /// account pair.
        /// </summary>
        public SecurityLoginScrollViewModel(String deviceId)
        {
            _securityLoginPanelViewModel = new AccountSecurityLoginViewModel(deviceId);
            SecurityLoginPanel = new AccountSecurityLoginView();
            SecurityLoginPanel.DataContext = _securityLoginPanelViewModel;
        }

        public SecurityLoginScrollViewModel(Device device)
        {
            _securityLoginPanelViewModel = BuildSecurityLoginPresentation(device);
            // BuildSecurityLoginPresentation sets SecurityLoginPanel itself, so it must run before
            // this line.
            SecurityLoginPanel.DataContext = _securityLoginPanelViewModel;
        }

        public SecurityLoginScrollViewModel(IProgrammingSecurityLoginOperationFactory securityLoginOperationProvider)
        {
            _securityLoginPanelViewModel = BuildViewModel(securityLoginOperationProvider);
            // The view model is built first, so an unsupported factory type throws in
            // BuildViewModel before any view is created.
            SecurityLoginPanel = BuildView(securityLoginOperationProvider);
            SecurityLoginPanel.DataContext = _securityLoginPanelViewModel;
        }

        /// <summary>
        /// Set once during construction, either directly in a constructor or as a side effect of
        /// BuildSecurityLoginPresentation.
        /// </summary>
        public UserControl SecurityLoginPanel { get; private set; }

        public ISecurityLoginViewModel SecurityLoginPanelViewModel
        {
            get { return _securityLoginPanelViewModel; }
        }

        public void Dispose()
        {
            // Clearing the field after disposal makes any later Dispose call do nothing.
            if (_securityLoginPanelViewModel != null)
            {
                _securityLoginPanelViewModel.Dispose();
                _securityLoginPanelViewModel = null;
            }
        }

        private ISecurityLoginViewModel BuildSecurityLoginPresentation(Device device)
        {
            // Each supported case sets SecurityLoginPanel and returns the matching view model; for
            // example, Password pairs PasswordSecurityLoginView with
            // PasswordSecurityLoginViewModel. None falls through to default and throws, as does
            // any unlisted value.
            switch (device.Session.Security.AuthenticationType)
            {
                case AuthenticationTypes.Password:
                    SecurityLoginPanel = new PasswordSecurityLoginView();
                    return new PasswordSecurityLoginViewModel(device);

                case AuthenticationTypes.Accounts:
                    SecurityLoginPanel = new AccountSecurityLoginView();
                    return new AccountSecurityLoginViewModel(device);

                case AuthenticationTypes.DataAccess:
                    SecurityLoginPanel = new DASecurityLoginView();
                    return new DASecurityLoginViewModel(device);

                case AuthenticationTypes.None:
                default:
                    throw new ArgumentException("Security authentication type is not supported");
            }
        }

        /// <summary>
        /// BuildViewModel and BuildView must test the same factory types in the same order, or a
        /// view would be paired with a view model of another kind.
        /// </summary>
        private ISecurityLoginViewModel BuildViewModel(IProgrammingSecurityLoginOperationFactory securityLoginOperationProvider)
        {
            // The 'is' test also matches a subclass of either factory class, and the cast that
            // follows cannot fail once the test passes.
            if (securityLoginOperationProvider is Obtanix.Servlink.ProgrammingSecurityLoginOperationFactory)
            {
                return new SeedKeySecurityLoginViewModel((Obtanix.Servlink.ProgrammingSecurityLoginOperationFactory)securityLoginOperationProvider);
            }
            else if (securityLoginOperationProvider is Obtanix.Xcp.ProgrammingSecurityLoginOperationFactory)
            {
                return new XcpProgrammingSecurityLoginViewModel((Obtanix.Xcp.ProgrammingSecurityLoginOperationFactory)securityLoginOperationProvider);
            }
            else
            {
                throw new ArgumentException("Security descriptor type is not supported");
            }
        }

        /// <summary>
        /// The view receives no reference to the factory, so all of its data reaches it through the
        /// DataContext set by the constructor.
        /// </summary>
        private UserControl BuildView(IProgrammingSecurityLoginOperationFactory securityLoginOperationProvider)
        {
            if (securityLoginOperationProvider is Obtanix.Servlink.ProgrammingSecurityLoginOperationFactory)
            {
                return new SeedKeySecurityLoginView();
            }
            else if (securityLoginOperationProvider is Obtanix.Xcp.ProgrammingSecurityLoginOperationFactory)
            {
                return new XcpProgrammingSecurityLoginView();
            }
            else
            {
                throw new ArgumentException("Security descriptor type is not supported");
            }
        }
    }
}
