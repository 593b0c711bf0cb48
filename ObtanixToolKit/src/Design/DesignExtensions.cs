using System;
using System.Linq.Expressions;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.Design
{
	/// <summary>Small helpers of the design environment: raising optional callbacks and naming a property by a lambda.</summary>
	public static class DesignExtensions
	{
		public static void InvokeIfNotNull(this Action action)
		{
			if (action != null)
				action();
		}

		public static void InvokeIfNotNull<T1, T2>(this Action<T1, T2> action, T1 argument1, T2 argument2)
		{
			if (action != null)
				action(argument1, argument2);
		}

		/// <summary>The name of the property the lambda reads, e.g. "Location" for () => Location.</summary>
		public static string Name(this Expression<Func<object>> property)
		{
			return BindingHelper.GetMemberExpression(property).Member.Name;
		}
	}
}
