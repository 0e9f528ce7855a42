/*
 * Attaches index settings to a property: a name held by the base class, plus order, uniqueness and
 * descending flags.
 */
using System;

namespace SQLite
{
    /// <summary>
    /// A property may carry several of these, and they are inherited.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true, Inherited = true)]
    public class DbIndexAttribute : DbNameAttribute
    {
        public int Order { get; private set; }
        public bool Unique { get; private set; }
        public bool Desc { get; private set; }

        /// <summary>
        /// Omitted arguments give order 0, non-unique and ascending.
        /// </summary>
        public DbIndexAttribute(string name, int order = 0, bool unique = false, bool desc = false) :
            base(name)
        {
            this.Order = order;
            this.Unique = unique;
            this.Desc = desc;
        }
    }
}
