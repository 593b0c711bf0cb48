using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Obtanix.ToolKit
{
	public static class PropertyChangedNotification
	{
		/// <summary>
		/// Raises the handler (when there is one) for the property the lambda reads, e.g. () => Status,
		/// with the lambda's owning object as sender.
		/// </summary>
		public static void Notify(this PropertyChangedEventHandler handler, Expression<Func<object>> property)
		{
			if (handler == null)
				return;

			var body = property.Body is UnaryExpression ? ((UnaryExpression)property.Body).Operand : property.Body;
			var member = (MemberExpression)body;
			var sender = member.Expression == null ? null : Expression.Lambda(member.Expression).Compile().DynamicInvoke();
			handler(sender, new PropertyChangedEventArgs(member.Member.Name));
		}
	}
}
