// The property name of a `() => Property` expression, for OnPropertyChanged.
using System;
using System.Linq.Expressions;

namespace Obtanix.Update
{
    public static class PropertySupport
    {
        public static string ExtractPropertyName<T>(Expression<Func<T>> propertyExpression)
        {
            var member = propertyExpression.Body as MemberExpression;
            if (member == null)
                throw new ArgumentException("The expression is not a member access expression.", "propertyExpression");
            return member.Member.Name;
        }
    }
}
