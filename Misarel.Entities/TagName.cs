/*
 * Stores a tag name whose upper-cased, trimmed form serves as its unique name. UseFiles is filled
 * by an SQL subquery that counts the tag's File2Tag links. A shortened name is offered for
 * display.
 */
using Misarel.Entities.Base;
using SQLite;
using System;
using System.Linq;

namespace Misarel.Entities
{
    [Cache(10000000)]
    public class TagName : KeyIntEntity, IData
    {
        /// <summary>
        /// Counts File2Tag rows whose TagId equals this tag's Id; attached to UseFiles through
        /// DbExpression.
        /// </summary>
        private const String UseFilesQuery =
            "select count(*) from File2Tag _et01 where _et01.TagId = Id";

        #region Sql properties
        [DbCollation(DbCollationAttribute.Collation.NoCase), DbMaxLength(50)]
        public String Name { get; set; }

        [DbCollation(DbCollationAttribute.Collation.RTrim), DbMaxLength(50), DbIndex("UX_TagName")]
        public virtual String NameUpper
        {
            get
            {
                // Reading NameUpper also trims Name in place; Name must not be null here.
                Name = Name.Trim();
                return Name.ToUpper();
            }
            // The stored value is derived from Name, so anything assigned here is discarded.
            protected set { }
        }

        [DbExpression(UseFilesQuery)]
        public int UseFiles { get; private set; }

        String IData.UniqName { get { return NameUpper; } }

        #endregion Sql properties

        #region Lat properties
        public Lovely Lovely { get; set; }

        public String DisplayName
        {
            get
            {
                // Names over 10 characters keep 9 plus "..": "Photography" (11) becomes
                // "Photograp..".
                if (Name.Length > 10)
                    return Name.Substring(0, 9) + "..";
                else
                    return Name;
            }
        }
        #endregion Lat properties
    }
}
