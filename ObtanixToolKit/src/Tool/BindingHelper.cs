using System;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.DigitalValue.ItemsControlDigitalValue;
using Obtanix.ToolKit.ImageRepresentations;
using Obtanix.ToolKit.WpfUtility;

namespace Obtanix.ToolKit.Tool
{
    #region BindingHelper

    /// <summary>Provides helper methods to create data bindings with PropertyPath.Path strings.</summary>
    public static class BindingHelper
    {
        /// <summary>
        /// Gets the parameter name in string.
        /// </summary>
        /// <typeparam name="T">Type of the expression.</typeparam>
        /// <param name="expression">Expression that represents a property.</param>
        /// <returns>Name of the parameter.</returns>
        public static string Name<T>(Expression<Func<T>> expression)
        {
            //get memberexpression
            MemberExpression memberExpression = GetMemberExpression<T>(expression);

            //return member name
            return memberExpression.Member.Name;
        }

        /// <summary>
        /// Gets the memberexpression for the parameter.
        /// </summary>
        /// <typeparam name="T">Type of the expression.</typeparam>
        /// <param name="expression">Expression that represents a property.</param>
        /// <returns>Memberexpression for the parameter.</returns>
        public static MemberExpression GetMemberExpression<T>(Expression<Func<T>> expression)
        {
            // The body is either a member access or a conversion wrapping one. A value-type
            // property read through Func<object> is boxed by a Convert node, so () =>
            // IsValueSelected still yields "IsValueSelected".
            LambdaExpression lambdaExpression = expression as LambdaExpression;
            MemberExpression memberExpression;
            if (lambdaExpression.Body is UnaryExpression)
            {
                UnaryExpression unaryExpression = lambdaExpression.Body as UnaryExpression;
                memberExpression = unaryExpression.Operand as MemberExpression;
            }
            else
            {
                memberExpression = lambdaExpression.Body as MemberExpression;
            }

            // Null when the body is neither form. Name then fails when it reads Member.
            return memberExpression;
        }
    }
    #endregion BindingHelper
}
