/*
 * Finders that return search results, either untyped or typed by entity.
 */
namespace Misarel.DataAccess.Dal.Finders
{
    using System.Collections;
    using System.Collections.Generic;
    using Misarel.Entities;
    using Misarel.Entities.Base;
    using Misarel.Entities.Filters;

    public interface IFinder
    {
        IEnumerable Find();
    }

    public interface IFinder<T, F>: IFinder 
        where T : KeyIntEntity 
        where F: class, IFilter<T>
    {
        F Filter { get; }
        /// <summary>
        /// Hides the untyped Find with a typed result shaped by Filter.
        /// </summary>
        new IEnumerable<T> Find();
    }
}
