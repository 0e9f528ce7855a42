using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;
using Misarel.Orm;
using Misarel.Orm.Common;
using Misarel.Entities.Base;

namespace Misarel.DataAccess.Dal
{
    /// <summary>
    /// Data Context for access to TemporaryId.
    /// </summary>
    public class TemporaryIdDataContext : BaseDataContext<TemporaryId>
    {
        /// <summary>
        /// The temporary table lives on the connection, so it is created with the context.
        /// </summary>
        public TemporaryIdDataContext()
        {
            Connection.CreateTable<TemporaryId>();
        }

        #region -- Insert --    
        /// <summary>
        /// Execute table query and put Ids of result entities into data base.
        /// </summary>
        /// <typeparam name="T">Type of result entity.</typeparam>
        /// <param name="query">Query to put.</param>
        protected internal void InsertFromQuery<T>(TableQuery<T> query) where T : KeyEntity<int>, new()
        {
            // The query runs in full and only the ids of its rows are stored.
            InsertAll(query.ToArray().Select(i => i.Id));
        }

        /// <summary>
        /// ConflictClause.Ignore for insert temporary id.
        /// </summary>
        protected override ConflictClause OnInsert
        {
            get
            {
                // Insert ignores conflicts, so ids already present are skipped instead of failing.
                return ConflictClause.Ignore;
            }
        }
        /// <summary>
        /// Insert all temporary ids into data base.
        /// </summary>
        /// <param name="items">Temporary id values.</param>
        /// <returns>Count of inserted ids.</returns>
        public int InsertAll(IEnumerable<int> items)
        {
            // Each int becomes a TemporaryId; the count returned leaves out ignored duplicates.
            return Connection.InsertAll(items.Select(i => new TemporaryId { Id = i }), GetExtra(OnInsert));
        }

        public override int Save(TemporaryId entity)
        {
            // Saving always inserts, since the id itself is the whole record.
            return Insert(entity);
        }
        #endregion
    }
}
