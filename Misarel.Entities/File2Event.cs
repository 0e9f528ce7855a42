/*
 * Links a file to an event as a persisted row keyed by both ids, each a foreign key declared with
 * Cascade and No_Action actions. Equals counts two links as equal when both ids match.
 */
using System;
using SQLite;

namespace Misarel.Entities
{
    public class File2Event : Base.FiscalEntity, IEquatable<File2Event>
    {
        #region Properties
        
        [PrimaryKey, ForeignKey("FK_2File", typeof(FileInformation), SQLite.ForeignKeyAttribute.Action.Cascade, SQLite.ForeignKeyAttribute.Action.No_Action)]
        public int FileId { get; set; }
        
        [PrimaryKey, ForeignKey("FK_2Event", typeof(EventInformation), SQLite.ForeignKeyAttribute.Action.Cascade, SQLite.ForeignKeyAttribute.Action.No_Action)]
        public int EventId { get; set; }
        #endregion
        
        #region IEquatable implementation
        public bool Equals(File2Event other)
        {
            return other != null && other.FileId == FileId && other.EventId == EventId;
        }
        #endregion
    }
}
