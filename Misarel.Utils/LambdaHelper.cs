/*
 * Returns the member name from a lambda such as () => obj.Prop; any other body makes the cast
 * throw.
 */
using System;
using System.Linq.Expressions;

namespace Misarel.Utils
{
    public static class LambdaHelper
    {
        public static string GetPropertyName<T>(this Expression<Func<T>> action)
        {
            var expr = (MemberExpression) action.Body;
            return expr.Member.Name;
        }
    }
}
