using System;
using System.Linq;
using SQLite;
using Misarel.Entities;

namespace Misarel.DataAccess.Dal
{
    /// <summary>
    /// Provides methods for access to event table.
    /// </summary>
    public class EventDataContext : EntityDataContext<EventInformation>
    {
        #region -- Context --
        /// <summary>
        /// Created on first use of File2EventContext and disposed together with this context.
        /// </summary>
        private File2EventDataContext _file2EventContext = null;

        /// <summary>
        /// Data context for access to bond between files and events.
        /// </summary>
        public File2EventDataContext File2EventContext
        {
            get
            {
                // Lazy creation; the same nested context is returned until Dispose clears the
                // field.
                return _file2EventContext != null
                    ? _file2EventContext
                    : _file2EventContext = new File2EventDataContext();
            }
        }

        /// <summary>Processes the disposition of object.</summary>
        /// <param name="disposing">
        ///   <c>true</c> if it processes from Dispose method.  <c>false</c> if it processes from object destructor.</param>
        protected override void Dispose(bool disposing)
        {
            // The nested context is disposed only on an explicit Dispose; from the finalizer the
            // reference is just dropped.
            if (disposing && _file2EventContext != null)
                _file2EventContext.Dispose();
            _file2EventContext = null;
            // Base disposal runs last, after the nested context is released.
            base.Dispose(disposing);
        }
        #endregion

        #region -- relations file 2 events --
        /// <summary>
        /// Provides methods for access to bond between files and events.
        /// </summary>
        public class File2EventDataContext : AnctorDataContext<File2Event>
        {            
            internal File2EventDataContext()
            {
            }

            /// <summary>
            /// Saves event and its files.
            /// </summary>
            /// <param name="event">Event to save.</param>
            /// <param name="files">Files relatives for event.</param>
            /// <returns>Count of saved bonds.</returns>
            public int Save(EventInformation @event, params FileInformation[] files)
            {
                // Null or empty file list saves nothing and returns 0 without touching the
                // database.
                if (files == null || !files.Any())
                    return 0;

                int[] fileIds = files.GetIds();

                // One bond per file, all carrying the same event id; with three files three bonds
                // are passed to SaveAll.
                return SaveAll(fileIds.Select(i => new File2Event { EventId = @event.Id, FileId = i }));
            }

            /// <summary>
            /// Gets bond from database.
            /// </summary>
            /// <param name="anctor">Model of the bond.</param>
            /// <returns>Bond of null if bond did not found in database.</returns>
            protected override File2Event GetAnctor(File2Event anctor)
            {
                // A bond is identified by the pair of file id and event id.
                return GetTable()
                    .Where(a => a.FileId == anctor.FileId)
                    .Where(a => a.EventId == anctor.EventId)
                    .FirstOrDefault();
            }

            /// <summary>
            /// Necessary to implement stub.
            /// </summary>
            /// <param name="entity">Nothing.</param>
            /// <returns>0</returns>
            protected override int Update(File2Event entity)
            {
                // Bonds hold only the two keys, so there is nothing to update and 0 rows are
                // reported.
                return 0;
            }

            /// <summary>
            /// Deletes bonds of the given events and files.
            /// </summary>
            /// <param name="events">Events whose bonds are deleted.</param>
            /// <param name="files">Files whose bonds are deleted.</param>
            /// <returns>Count of deleted bonds.</returns>
            public int Delete(EventInformation[] events, FileInformation[] files)
            {
                // The flag is set once either list restricts the query.
                bool byEvents = false;
                TableQuery<File2Event> query = GetTable();
                if (events != null && events.Any())
                {
                    byEvents = true;
                    int[] eIds = events.GetIds();
                    query = query.Where(l => eIds.Contains(l.EventId));
                }

                if (files != null && files.Any())
                {
                    // With both lists given, the two conditions combine, so only bonds matching an
                    // event and a file are deleted.
                    byEvents = true;
                    int[] fIds = files.GetIds();
                    query = query.Where(l => fIds.Contains(l.FileId));
                }
                // When neither list has items nothing is deleted, rather than clearing the whole
                // table.
                return byEvents ? query.Delete() : 0;
            }
        }
        #endregion
    }
}
