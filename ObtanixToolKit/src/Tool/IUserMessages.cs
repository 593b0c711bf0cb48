/*
 * Service provider that also collects messages for the user.
 */
using System;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool
{
	public interface IUserMessages : System.IServiceProvider
	{
		#region Methods

		void AddMessage(string message);

		#endregion
	}
}
