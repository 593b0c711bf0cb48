/*
 * Disposable login view model with a LogIn call, a CanLogin flag, and events for login attempts,
 * credential changes and state changes.
 */
using System;

namespace Obtanix.ToolKit.Security
{
   public interface ISecurityLoginViewModel : IDisposable
   {
      event Action<bool> LogInAttemptCompleted;
      event Action<bool> CredentialsChanging;
      event Action<SecurityLoginViewModelBase.LoginState> StateChanged;
      void LogIn();
      bool CanLogin { get; }
   }
}
