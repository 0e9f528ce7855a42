/*
 * Builds one SQL query over FileInformation from a FileFilter and streams the matching files.
 * CreateCommand starts from files whose State is below 2 and adds a condition for each filter part
 * that is set: volumes, tags, extensions or document types, a name substring, and events. Find
 * runs that command as a deferred query and stops yielding once the finder is disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;
using Misarel.Entities;
using Misarel.Entities.Filters;
using Misarel.Orm;
using Misarel.Utils;
using Misarel.DataAccess.Dal.Finders;

namespace Misarel.DataAccess.Dal
{
    public class FilesFinder : Finder<FileInformation, FileFilter>
    {
        public FilesFinder(FileFilter filter) : base(filter)
        {
        }

        private SQLiteCommand CreateCommand()
        {
            SQLiteCommandBuilder builder = new SQLiteCommandBuilder("f.*", "FileInformation f", "f.State<2");

            if (!Filter.Volums.IsNullOrEmpty())
            {
                builder.AddIn("f.VolumeId", Filter.Volums.Select(v => v.Id).ToArray());
            }

            if (!Filter.Tags.IsNullOrEmpty())
            {
                SQLiteCommandBuilder tagFilter = new SQLiteCommandBuilder("count(*)", "TagName tn join File2Tag et on tn.Id=et.TagId");
                tagFilter.AddIn("tn.Id", Filter.Tags.Select(t => t.Id).ToArray());
                tagFilter.AddWhere("et.FileId = f.id");

                // The subquery counts how many of the chosen tags the file carries; equality with
                // the tag count keeps only files that have every tag, so with tags 3 and 7 a file
                // tagged 3, 7 and 9 counts 2 and passes.
                builder.AddIn(Filter.Tags.Length.ToString(), "=", tagFilter);
            }

            // Extensions take precedence, so document types are ignored whenever extensions are
            // given.
            if (!Filter.Extensions.IsNullOrEmpty())
            {
                builder.AddIn("f.FileExt", Filter.Extensions);
            }
            else if (!Filter.DocumentTypes.IsNullOrEmpty())
            {
                builder.AddIn("f.DocumentType", Filter.DocumentTypes);
            }

            if (!string.IsNullOrWhiteSpace(Filter.FileLike))
            {
                // Both sides are upper-cased and the text is wrapped in % signs, giving a
                // case-insensitive substring match.
                builder.AddWhere("f.NameUpper like ?", new object[] { "%" + Filter.FileLike.ToUpper() + "%" });
            }

            if (!Filter.Events.IsNullOrEmpty())
            {
                SQLiteCommandBuilder events2file = new SQLiteCommandBuilder("f2e.FileId", "File2Event f2e");
                events2file.AddIn("f2e.EventId", Filter.Events.Select(e => e.Id).ToArray());
                builder.AddIn("f.Id", "in", events2file);
            }
            return builder.CreateCommand(Connection);
        }

        public override IEnumerable<FileInformation> Find()
        {
            var files = CreateCommand().ExecuteDeferredQuery<FileInformation>();
            foreach (var file in files)
            {
                // Checked per row so that disposing the finder ends an enumeration in progress.
                if (IsDisposed)
                    break;
                yield return file;
            }
        }
    }
}
