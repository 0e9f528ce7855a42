/*
 * Stores tag names, matching them by a trimmed, upper-cased form against NameUpper so lookups
 * ignore case and surrounding spaces. Lookups run before creation, so GetOrAddName reuses an
 * existing tag and saves a new one only when none matches. Inserts and updates replace conflicting
 * rows.
 */
using System;
using Misarel.Entities;
using System.Collections.Generic;
using System.Linq;
using SQLite;

namespace Misarel.DataAccess.Dal
{
    public class TagNameDataContext : EntityDataContext<TagName>
    {
        public TagName GetByName(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                return null;

            // Normalizes the way NameUpper is compared, e.g. " photo " becomes "PHOTO".
            name = name.Trim().ToUpper();
            return GetByExpressionFirst(t => t.NameUpper == name);
        }

        protected IEnumerable<TagName> GetItemKeyIds(params string[] names)
        {
            // Drops blanks and collapses names equal after normalizing; an empty list returns an
            // empty sequence without querying.
            names = names.Where(n => !string.IsNullOrWhiteSpace(n)).Select(n => n.Trim().ToUpper()).Distinct().ToArray();
            if (names.Any())
                return GetTable().Where(t => names.Contains(t.NameUpper));
            else
                return Enumerable.Empty<TagName>();
        }


        protected override Orm.ConflictClause OnInsert
        {
            get { return Orm.ConflictClause.Replace; }
        }

        protected override Orm.ConflictClause OnUpdate
        {
            get { return Orm.ConflictClause.Replace; }
        }

        /// <summary>
        /// Blank names give null; a name already stored, in any case, returns the existing tag.
        /// </summary>
        public TagName GetOrAddName(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                return null;

            TagName tag = GetByName(name);
            if (tag != null)
                return tag;

            tag = CreateNew(name.Trim());
            Save(tag);

            return tag;
        }

        /// <summary>
        /// Rejects blank names with an exception and stores the trimmed name.
        /// </summary>
        protected TagName CreateNew(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                throw new ArgumentException("Пустое имя", "name");

            return new TagName() { Name = name.Trim() };
        }

    }
}
