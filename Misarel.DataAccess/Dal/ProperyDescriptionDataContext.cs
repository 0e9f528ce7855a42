/*
 * Stores property descriptions, found by CanonicalName; a conflicting insert is skipped rather
 * than failing.
 */
using Misarel.Entities;
using Misarel.Utils;

namespace Misarel.DataAccess.Dal
{
    public class ProperyDescriptionDataContext : EntityDataContext<PropertyDescription>
    {
        protected override Orm.ConflictClause OnInsert
        {
            get { return Orm.ConflictClause.Ignore; }
        }

        /// <summary>
        /// Returns the stored description with the same CanonicalName; otherwise it inserts the
        /// given object and returns that same object.
        /// </summary>
        internal PropertyDescription GetOrAddProperty(PropertyDescription propertyDesc)
        {
            var property = GetByExpressionFirst(p => p.CanonicalName == propertyDesc.CanonicalName);
            if (property == null)
            {
                Insert(propertyDesc);
                property = propertyDesc;
            }
            return property;
        }
    }
}
