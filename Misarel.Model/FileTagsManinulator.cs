/*
 * Gathers saved files into an in-memory set and then tags all of them in a single database
 * context. Files are registered first through AddFile. AddTags then applies every given tag name
 * to every registered file. AddTagsFromFile instead reads one file's tags and links each of them
 * to every registered file. Both tagging methods run their work through RunInTransaction and
 * return the resulting count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Misarel.DataAccess.Dal;
using Misarel.Entities;

namespace Misarel.Model
{
    public class FileTagsManinulator
    {
        /// <summary>
        /// Holds the target files, kept unique by Id. The tagging methods use only the files that
        /// were added before they are called.
        /// </summary>
        private readonly List<FileInformation> _files = new List<FileInformation>();
        public bool AddFile(FileInformation file)
        {
            if (file == null) throw new ArgumentNullException("file");
            // Unsaved files are rejected, since their Id cannot yet tell them apart from other
            // files.
            if (file.IsNew) throw new ArgumentException("Not saved", "file");
            // A duplicate Id is ignored and reported as false, so a file is never tagged twice in
            // one call.
            if (!_files.Select(f => f.Id).Contains(file.Id))
            {
                _files.Add(file);
                return true;
            }
            return false;
        }

        public int AddTags(params string[] tagname)
        {
            if (tagname == null) return 0;
            // Repeated names are dropped, so "a","a","b" gives two tags per file.
            tagname = tagname.Distinct().ToArray();
            if (tagname.Any())
            {
                using (var tc = new File2TagDataContext())
                {
                    // Builds every file-tag pair and adds up AddTag's results. For example, 2
                    // files and 3 tags make 6 AddTag calls.
                    return tc.RunInTransaction(
                        () => this._files
                                  .SelectMany(f => tagname.Select(t => new { File = f, Tag = t }))
                                  .Sum(x => tc.AddTag(x.File, x.Tag)));
                }
            }
            return 0;
        }

        public int AddTagsFromFile(FileInformation file)
        {
            using (var tc = new File2TagDataContext())
            {
                return tc.RunInTransaction(() =>
                                               {
                                                   // The source file's tags are read inside the same
                                                   // transaction that saves the new links.
                                                   var tags = tc.GetTags(file.ToEnumerable());
                                                   return tc.SaveAll(from f in this._files
                                                                     from t in tags
                                                                     select File2Tag.CreateFile2Tag(f, t));
                                               });
            }
        }
    }
}
