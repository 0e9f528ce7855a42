/*
 * Marks one property with an expression string, kept unchanged as given; it cannot repeat or be
 * inherited.
 */
using System;

namespace SQLite
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
    public class DbExpressionAttribute : DbIgnoreAttribute
    {
        public string Expression { get; private set; }
        public DbExpressionAttribute(string expr)
        {
            this.Expression = expr;
        }
    }
}
