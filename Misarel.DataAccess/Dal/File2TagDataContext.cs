/*
 * Keeps tags on files as File2Tag link rows over a TagNameDataContext that it creates and
 * disposes. Adding a tag first finds or creates the TagName by name, then saves the link. Removing
 * a tag deletes only that file's links to it. Tags can be read either in two steps through the
 * link table or in one composed SQL query.
 */
using System;
using Misarel.Entities;
using System.Collections.Generic;
using System.Linq;
using SQLite;
using Misarel.Orm;

namespace Misarel.DataAccess.Dal
{
    public sealed class File2TagDataContext : AnctorDataContext<File2Tag>
    {
        /// <summary>
        /// Owned by this context and disposed with it.
        /// </summary>
        private TagNameDataContext _tagNameDataContext;

        public File2TagDataContext()
            : base()
        {
            _tagNameDataContext = new TagNameDataContext();
        }


        /// <summary>
        /// A link is identified by its FileId and TagId pair; returns the matching stored row or
        /// null.
        /// </summary>
        protected override File2Tag GetAnctor(File2Tag anctor)
        {
            return GetTable().Where(a => a.FileId == anctor.FileId).Where(a => a.TagId == anctor.TagId).FirstOrDefault();
        }


        /// <summary>
        /// Links have nothing to change in place, so an update writes nothing and reports zero
        /// rows.
        /// </summary>
        protected override int Update(File2Tag entity)
        {
            return 0;
        }

        protected override void Dispose(bool disposing)
        {
            if (_tagNameDataContext != null)
                _tagNameDataContext.Dispose();
            _tagNameDataContext = null;

            base.Dispose(disposing);
        }


        /// <summary>
        /// Null input returns null; duplicate file Ids are removed before the IN filter.
        /// </summary>
        protected TableQuery<File2Tag> GetItems(IEnumerable<FileInformation> files)
        {
            if (files == null)
                return null;

            var fileIds = files.Select(e => e.Id).Distinct().ToArray();
            return GetTable().Where(i => fileIds.Contains(i.FileId));
        }

        /// <summary>
        /// Collects the distinct TagIds linked to the files, then loads those TagName rows by Id in
        /// a second query.
        /// </summary>
        public ICollection<TagName> GetTags(IEnumerable<FileInformation> files)
        {
            var tagIds = GetItems(files).Select(ft => ft.TagId).Distinct().ToArray();
            return _tagNameDataContext.GetByIds(tagIds);
        }

        /// <summary>
        /// Builds one query: TagName rows aliased tn whose Id is in a subquery selecting tg.TagId
        /// from the file table joined to the link table, restricted to the given file Ids.
        /// </summary>
        public ICollection<TagName> GetTagNames(IEnumerable<FileInformation> files)
        {
            var tagsCommand = new SQLiteCommandBuilder(typeof(TagName), null, "tn");
            var tagIdsCommand = new SQLiteCommandBuilder("tg.TagId", string.Format("{0} fi join {1} tg on fi.Id=tg.FileId",
                SQLiteCommandBuilder.GetTableName<FileInformation>(), SQLiteCommandBuilder.GetTableName<File2Tag>()), null);

            tagIdsCommand.AddIn<int>("fi.Id", files.Select(e => e.Id).ToArray());
            tagsCommand.AddIn("tn.Id", "in", tagIdsCommand);

            return tagsCommand.CreateCommand(Connection).ExecuteQuery<TagName>();
        }

        /// <summary>
        /// Blank names return 0; otherwise the tag is created if missing before the link is saved.
        /// </summary>
        public int AddTag(FileInformation file, string tagName)
        {
            if (string.IsNullOrWhiteSpace(tagName))
                return 0;

            var tag = _tagNameDataContext.GetOrAddName(tagName);
            var link = File2Tag.CreateFile2Tag(file, tag);

            return Save(link);
        }

        public int RemoveTag(FileInformation file, string tagName)
        {
            if (string.IsNullOrWhiteSpace(tagName))
                return 0;

            // An unknown tag means there is nothing to remove, so 0 is returned without a delete.
            var tag = _tagNameDataContext.GetByName(tagName);
            if (tag == null)
                return 0;

            return GetItems(file.ToEnumerable()).Delete(i => i.TagId == tag.Id);
        }

    }
}
