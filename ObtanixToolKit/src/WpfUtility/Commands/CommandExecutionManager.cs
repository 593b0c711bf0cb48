using System;
using System.Linq;
using System.Reflection;

namespace Obtanix.ToolKit.WpfUtility.Commands
{
	/// <summary>
	/// Runs a view model's command by method names: a can-execute method (returning bool) and a command method,
	/// each taking no argument or the one parameter.
	/// </summary>
	public static class CommandExecutionManager
	{
		/// <summary>
		/// Asks the can-execute method (none given means allowed). With execute set, the command method runs when
		/// allowed and result tells whether it ran; otherwise result is the can-execute answer. Returns false when
		/// a named method is not found on the context.
		/// </summary>
		public static bool TryExecuteCommand(object context, object parameter, bool execute, string commandMethodName, string canExecuteMethodName, out bool result)
		{
			result = false;
			bool canExecute = true;
			if (!string.IsNullOrWhiteSpace(canExecuteMethodName))
			{
				object answer;
				if (!TryInvoke(context, canExecuteMethodName, parameter, out answer))
					return false;
				canExecute = answer is bool && (bool)answer;
			}

			if (!execute)
			{
				result = canExecute;
				return true;
			}

			if (!canExecute)
				return true;
			object ignored;
			if (!TryInvoke(context, commandMethodName, parameter, out ignored))
				return false;
			result = true;
			return true;
		}

		private static bool TryInvoke(object context, string methodName, object parameter, out object returnValue)
		{
			returnValue = null;
			if (context == null || string.IsNullOrWhiteSpace(methodName))
				return false;
			MethodInfo method = context.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
				.Where(m => m.Name == methodName && m.GetParameters().Length <= 1)
				.OrderBy(m => m.GetParameters().Length).FirstOrDefault();
			if (method == null)
				return false;
			returnValue = method.Invoke(context, method.GetParameters().Length == 0 ? null : new[] { parameter });
			return true;
		}
	}
}
