/*
 * Event data operations, each opening its own EventDataContext in a using block that disposes it
 * when the call returns. Events are read with a predicate, removed by id, or unlinked from files,
 * and adding an event saves it and its file links in one transaction.
 */
using System;
using Misarel.Entities;
using Misarel.DataAccess.Dal;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Linq;

namespace Misarel.Model
{
    public class EventModel
    {
        public ICollection<EventInformation> GetEvents(Expression<Func<EventInformation, bool>> predicate)
        {
            using (var dc = new EventDataContext())
                return dc.GetByExpression(predicate);
        }

        /// <summary>
        /// Throws when the event is null. A null or empty file list returns 0 without opening a
        /// context; otherwise it returns the count from deleting the links between this event and
        /// the given files.
        /// </summary>
        public Int32 RemoveFilesFromEvent(EventInformation e, params FileInformation[] files)
        {
            if (e == null) throw new ArgumentNullException();
            if (files != null && files.Any())
            {
                using (var edc = new EventDataContext())
                    return edc.File2EventContext.Delete(new[] { e }, files);
            }
            return 0;
        }


        internal Int32 AddEvent(EventInformation e, params FileInformation[] files)
        {
            if (e == null) throw new ArgumentNullException("event");
            using (var edc = new EventDataContext())
            {
                // Both saves share one transaction, so the result is the event's count plus the
                // link count. A null file list saves only the event.
                return edc.RunInTransaction(() =>
                {
                    int result = edc.Save(e);
                    if (files != null)
                        result += edc.File2EventContext.Save(e, files);
                    return result;
                });
            }
        }

        public Int32 RemoveEvent(params EventInformation[] events)
        {
            if (events == null) throw new ArgumentNullException();
            if (!events.Any()) return 0;
            using (var edc = new EventDataContext())
            {
                return edc.DeleteByIds(events.Select(e => e.Id).ToArray());
            }
        }
    }
}
