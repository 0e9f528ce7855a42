using System.Collections;
using System.Collections.Generic;
using Misarel.Entities.Base;
using Misarel.Entities.Filters;

namespace Misarel.DataAccess.Dal.Finders
{
    /// <summary>
    /// Base class for finders of entities by filter.
    /// </summary>
    /// <typeparam name="T">Type of found entity.</typeparam>
    /// <typeparam name="F">Type of filter.</typeparam>
    public abstract partial class Finder<T, F> : BaseDataContext, IFinder<T, F>, IFinder, IEnumerable<T>
        where T : KeyIntEntity
        where F : class, IFilter<T>
    {
        /// <summary>
        /// Finds entities by filter.
        /// </summary>
        /// <returns>Found entities.</returns>
        public abstract IEnumerable<T> Find();

        protected Finder(F filter)
        {
            Filter = filter;
        }

        /// <summary>
        /// Filter of the search.
        /// </summary>
        public F Filter { get; private set; }

        /// <summary>
        /// Non-generic interface calls run the same search as the typed Find.
        /// </summary>
        IEnumerable IFinder.Find()
        {
            return Find();
        }

        public IEnumerator<T> GetEnumerator()
        {
            // Each enumeration runs Find again, so enumerating twice queries twice.
            return Find().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
