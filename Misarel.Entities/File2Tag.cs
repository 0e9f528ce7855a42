/*
 * Links a file to a tag as a persisted row whose key is both ids, each a foreign key declared with
 * Cascade and No_Action actions. The ids have protected setters, so outside code builds links
 * through CreateFile2Tag.
 */
using System;
using SQLite;

namespace Misarel.Entities
{
    public class File2Tag : Base.FiscalEntity
    {
        #region Creation
        
        public static File2Tag CreateFile2Tag(FileInformation fInfo, TagName tag)
        {
            if (fInfo == null)
                throw new ArgumentNullException("fInfo");
            // Both entities must already have positive ids; for example, a FileInformation with Id
            // 0 throws ArgumentException.
            if (fInfo.Id <= 0)
                throw new ArgumentException("Id must be >0", "fInfo");
            if (tag == null)
                throw new ArgumentNullException("tag");
            if (tag.Id <= 0)
                throw new ArgumentException("Id must be >0", "tag");
            return new File2Tag {
                FileId = fInfo.Id,
                TagId = tag.Id
            };
        }
        #endregion
        #region Properties
        
        [PrimaryKey, ForeignKey("FK_file", typeof(FileInformation), SQLite.ForeignKeyAttribute.Action.Cascade, SQLite.ForeignKeyAttribute.Action.No_Action)]
        public int FileId { get; protected set; }
        
        [PrimaryKey, ForeignKey("FK_tag", typeof(TagName), SQLite.ForeignKeyAttribute.Action.Cascade, SQLite.ForeignKeyAttribute.Action.No_Action)]
        public int TagId { get; protected set; }
        #endregion
    }
}
