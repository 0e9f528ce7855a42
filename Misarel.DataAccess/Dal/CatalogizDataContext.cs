/*
 * Stores scanned folder records (Catalogiz) and their Scan history, replacing rows on insert or
 * update conflicts. Folder scheduling is read from this context's own table. Scan rows go through
 * a private nested context that each scan method opens and disposes per call.
 */
using System.Linq;
using Misarel.Entities;
using SQLite;

namespace Misarel.DataAccess.Dal
{
    public class CatalogizDataContext : EntityDataContext<Catalogiz>
    {
        /// <summary>
        /// A conflicting insert replaces the stored row instead of failing.
        /// </summary>
        protected override Orm.ConflictClause OnInsert
        {
            get { return Orm.ConflictClause.Replace; }
        }

        protected override Orm.ConflictClause OnUpdate
        {
            get { return Orm.ConflictClause.Replace; }
        }

        public Catalogiz GetNextScan()
        {
            // Flagged entries (NeedScan true) come first, then the oldest LastScan;
            // returns null when no folders are stored.
            return GetAll().OrderByDescending(c => c.NeedScan)
                            .ThenBy(c => c.LastScan)
                            .FirstOrDefault();
        }

        /// <summary>
        /// Opens its own ScanDataContext and picks the scan with the latest Finish for this
        /// folder's Id, or null if the folder has none.
        /// </summary>
        public Scan GetLastScan(Catalogiz cat)
        {
            using (var dc = new ScanDataContext())
                return dc.GetTable().Where(s => s.CatalogizId == cat.Id).OrderByDescending(s => s.Finish).FirstOrDefault();
        }

        /// <summary>
        /// Wraps the save in a transaction on a short-lived scan context and returns the count that
        /// Save reports.
        /// </summary>
        public int SaveScan(Scan scan)
        {
            using (var dc = new ScanDataContext())
                return dc.RunInTransaction(() => dc.Save(scan));
        }

        /// <summary>
        /// A null scan yields null without touching the table.
        /// </summary>
        public Catalogiz GetCatalogizByScan(Scan scan)
        {
            if (scan == null)
                return null;

            return GetTable().FirstOrDefault(c => c.Id == scan.CatalogizId);
        }

        private class ScanDataContext : UpdatableDataContext<Scan>
        {
            /// <summary>
            /// A scan counts as new exactly when its Start equals its Finish; any scan whose Finish
            /// differs from its Start is treated as existing.
            /// </summary>
            protected override bool IsNew(Scan entity)
            {
                return entity.Start == entity.Finish;
            }
        }
    }
}
