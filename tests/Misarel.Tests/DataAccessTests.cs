/*
 * xunit tests of the data-access contexts against the program's single database, where rows from
 * other tests remain. Each test therefore keeps to its own volume and to names from Data.Unique,
 * and it adds volumes, folders and files through the same contexts the program uses. The asserts
 * pin down what the contexts guarantee: trimming and case folding of names, duplicate handling,
 * counts returned by writes, the order of parents and children, how filters combine, caching and
 * save stamping.
 */
using System;
using System.IO;
using System.Linq;
using Misarel.DataAccess.Dal;
using Misarel.Entities;
using Misarel.Entities.Filters;
using SQLite;
using Xunit;

namespace Misarel.Tests
{
    /// <summary>
    /// A context that hands out its connection to the program's database.
    /// </summary>
    internal class RawContext : BaseDataContext
    {
        /// <summary>
        /// Exposes the protected Connection so tests can run raw SQL and table queries beside the
        /// contexts.
        /// </summary>
        public SQLiteConnection Db { get { return Connection; } }
    }

    internal static class Data
    {
        public static string Unique(string prefix = "")
        {
            // The first 12 hex digits of a new GUID: Unique("t") gives t followed by 12 hex
            // characters, so repeated runs do not collide on unique names.
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 12);
        }

        public static Volume AddVolume(string name = "/nowhere")
        {
            // UniqName must be unique, as the conflict test shows, so each call draws a new one.
            var volume = new Volume { Name = name, UniqName = Unique("V:") };
            using (var dc = new VolumeDataContext())
                dc.Save(volume);
            return volume;
        }

        public static Folder AddFolder(Volume volume, string name)
        {
            using (var dc = new FolderDataContext())
                return dc.GetOrAddFolder(new Folder { VolumeId = volume.Id, Name = name });
        }

        public static FileInformation AddFile(Folder folder, string name, FileState state = FileState.Actual, string hash = null)
        {
            // The FileInfo is built from a bare name and the file need not exist; VolumeId, State
            // and Hash are then set directly.
            var file = new FileInformation(new Volume(), folder, new FileInfo(name)) { VolumeId = folder.VolumeId, State = state, Hash = hash };
            using (var dc = new FileInformationDataContext())
                dc.Save(file);
            return file;
        }
    }

    public class DataAccessTests
    {
        [Fact]
        public void ConnectionHelper_MakesTablesAndView()
        {
            using (var raw = new RawContext())
            {
                var sql = raw.Db.Table<SqliteMaster>().Where(m => m.name == "Vw_Ext2Property").FirstOrDefault();
                Assert.Equal("view", sql.type);
                // Eleven tables besides sqlite_sequence, which SQLite creates itself for
                // autoincrement keys.
                Assert.Equal(11, raw.Db.Table<SqliteMaster>().Where(m => m.type == "table" && m.name != "sqlite_sequence").Count());
            }
        }

        [Fact]
        public void TagName_GetOrAddName()
        {
            var name = Data.Unique("Tag");
            using (var dc = new TagNameDataContext())
            {
                // GetOrAddName trims the name, returns the stored tag for a name that differs only
                // in case, and gives null for a blank name. A tag it returns is already saved.
                var tag = dc.GetOrAddName(" " + name + " ");
                Assert.False(tag.IsNew);
                Assert.Equal(name, tag.Name);
                Assert.Equal(tag.Id, dc.GetOrAddName(name.ToLower()).Id);
                Assert.Null(dc.GetOrAddName("  "));
            }
        }

        [Fact]
        public void File2Tag_AddRemoveAndGetTags()
        {
            var folder = Data.AddFolder(Data.AddVolume(), "f");
            var file = Data.AddFile(folder, "a.txt");
            var t1 = Data.Unique("t1");
            var t2 = Data.Unique("t2");
            using (var dc = new File2TagDataContext())
            {
                // AddTag reports rows added: 1 for a new link, 0 for a link that already exists.
                Assert.Equal(1, dc.AddTag(file, t1));
                Assert.Equal(1, dc.AddTag(file, t2));
                Assert.Equal(0, dc.AddTag(file, t1));
                Assert.Equal(new[] { t1, t2 }.OrderBy(t => t), dc.GetTags(new[] { file }).Select(t => t.Name).OrderBy(t => t));
                // UseFiles counts the files that carry a tag; both tags here are on this one file.
                Assert.Equal(new[] { 1, 1 }, dc.GetTagNames(new[] { file }).Select(t => t.UseFiles));
                // Removal matches the tag name regardless of case, and an unknown name removes
                // nothing.
                Assert.Equal(1, dc.RemoveTag(file, t1.ToUpper()));
                Assert.Equal(0, dc.RemoveTag(file, Data.Unique()));
                Assert.Equal(new[] { t2 }, dc.GetTagNames(new[] { file }).Select(t => t.Name));
            }
        }

        [Fact]
        public void Finders_FilterFilesAndTags()
        {
            var volume = Data.AddVolume();
            var folder = Data.AddFolder(volume, "f");
            var a = Data.AddFile(folder, "a.txt");
            var b = Data.AddFile(folder, "bee.docx");
            var c = Data.AddFile(folder, "c.jpg");
            Data.AddFile(folder, "d.txt", FileState.Deleted);
            var t1 = Data.Unique("t1");
            var t2 = Data.Unique("t2");
            TagName[] tags;
            using (var dc = new File2TagDataContext())
            {
                dc.AddTag(a, t1);
                dc.AddTag(b, t1);
                dc.AddTag(a, t2);
                tags = dc.GetTags(new[] { a }).OrderBy(t => t.Name).ToArray();
            }
            var e = new EventInformation { Name = Data.Unique("e") };
            using (var dc = new EventDataContext())
            {
                dc.Save(e);
                dc.File2EventContext.Save(e, c);
            }
            // Every filter is limited to this test's volume so that other tests' files stay out.
            Func<FileFilter, string[]> find = filter =>
            {
                filter.Volums = new[] { volume };
                using (var finder = new FilesFinder(filter))
                    return finder.Select(f => f.Name).OrderBy(n => n).ToArray();
            };
            // With no filter set, the deleted file d.txt is still left out.
            Assert.Equal(new[] { "a.txt", "bee.docx", "c.jpg" }, find(new FileFilter()));
            // Several tags select files that carry all of them: only a.txt has both t1 and t2,
            // while t1 alone gives a.txt and bee.docx.
            Assert.Equal(new[] { "a.txt" }, find(new FileFilter { Tags = tags }));
            Assert.Equal(new[] { "a.txt", "bee.docx" }, find(new FileFilter { Tags = tags.Take(1).ToArray() }));
            // When extensions are given, the document types add nothing: TXT matches a.txt
            // regardless of case, and c.jpg is not added.
            Assert.Equal(new[] { "a.txt" }, find(new FileFilter { Extensions = new[] { "TXT" }, DocumentTypes = new[] { DocumentType.Image } }));
            Assert.Equal(new[] { "c.jpg" }, find(new FileFilter { DocumentTypes = new[] { DocumentType.Image } }));
            // FileLike matches part of the name regardless of case: EE. finds bee.docx.
            Assert.Equal(new[] { "bee.docx" }, find(new FileFilter { FileLike = "EE." }));
            Assert.Equal(new[] { "c.jpg" }, find(new FileFilter { Events = new[] { e } }));

            using (var finder = new Misarel.DataAccess.Dal.Finders.TagFinder(new TagFilter { Volums = new[] { volume } }))
                Assert.Equal(new[] { t1, t2 }, finder.Select(t => t.Name));
            using (var finder = new Misarel.DataAccess.Dal.Finders.TagFinder(new TagFilter()))
            {
                var all = finder.ToArray();
                Assert.Contains(all, t => t.Name == t1);
                // Each adjacent pair must be in descending use count with the later count above
                // zero, so the unfiltered list is ordered by use and holds only tags in use.
                Assert.True(all.Zip(all.Skip(1), (x, y) => x.UseFiles >= y.UseFiles && y.UseFiles > 0).All(ok => ok));
            }
        }

        [Fact]
        public void Folder_GetOrAddParentsAndChilds()
        {
            var sep = Path.DirectorySeparatorChar;
            var volume = Data.AddVolume();
            var a = Data.AddFolder(volume, "a");
            var ab = Data.AddFolder(volume, "a" + sep + "b");
            var abc = Data.AddFolder(volume, "a" + sep + "b" + sep + "c");
            Data.AddFolder(volume, "a" + sep + "bc");
            using (var dc = new FolderDataContext())
            {
                Assert.Equal(ab.Id, dc.GetOrAddFolder(new Folder { VolumeId = volume.Id, Name = "a" + sep + "b" }).Id);
                // Lookup by path ignores case. With false, the folder itself is left out and the
                // nearest parent comes first.
                Assert.Equal(new[] { ab.Id, a.Id }, dc.GetParents("A" + sep + "B" + sep + "C", volume.Id, false).Select(f => f.Id));
                Assert.Equal(new[] { abc.Id, ab.Id, a.Id }, dc.GetParents(abc, true).Select(f => f.Id));
                // a/bc begins with the same characters as a/b but is not its child, so children
                // are matched by whole path segments. With true, the folder itself comes first.
                Assert.Equal(new[] { ab.Id, abc.Id }, dc.GetChilds(ab, true).Select(f => f.Id));
            }
        }

        [Fact]
        public void Event_SavesAndDeletesFileLinks()
        {
            var folder = Data.AddFolder(Data.AddVolume(), "f");
            var files = new[] { Data.AddFile(folder, "a.txt"), Data.AddFile(folder, "b.txt") };
            var e = new EventInformation { Name = Data.Unique("e") };
            using (var dc = new EventDataContext())
            {
                dc.RunInTransaction(() => dc.Save(e));
                Assert.Equal(2, dc.File2EventContext.Save(e, files));
                // With neither events nor files given, nothing is deleted.
                Assert.Equal(0, dc.File2EventContext.Delete(null, null));
                // One link for this event and file is removed, then the remaining link for the
                // event with files left null.
                Assert.Equal(1, dc.File2EventContext.Delete(new[] { e }, files.Take(1).ToArray()));
                Assert.Equal(1, dc.File2EventContext.Delete(new[] { e }, null));
                // Event names are unique regardless of case.
                Assert.Throws<UniqueConstraintException>(() => dc.Save(new EventInformation { Name = e.Name.ToLower() }));
            }
        }

        [Fact]
        public void File2Property_InsertsAndReadsProperties()
        {
            var file = Data.AddFile(Data.AddFolder(Data.AddVolume(), "f"), "a.txt");
            var description = new PropertyDescription { CanonicalName = Data.Unique("Test.") + ".Words", ValueType = typeof(string[]) };
            using (var dc = new File2PropertyDataContext())
            {
                // An array value is stored and read back as an equal string array. The text after
                // the last dot of the canonical name becomes PropertyName.
                Assert.Equal(1, dc.InsertNewSystemProperty(new[] { new ShellProperty { PropertyDescription = description, FileInformation = file, Value = new[] { "x", "y" } } }));
                var property = dc.GetProperties(file).Single();
                Assert.Equal(new[] { "x", "y" }, property.Value);
                Assert.Equal("Words", property.PropertyDescription.PropertyName);
                Assert.False(property.PropertyDescription.IsNew);
            }
        }

        [Fact]
        public void Catalogiz_NextScanOrderAndScans()
        {
            using (var dc = new CatalogizDataContext())
            {
                // A random negative item id, shared by a file entry and a folder entry, keeps
                // these two rows apart from rows of other runs.
                var idle = new Catalogiz { FileSystemItem = -new Random().Next(1, int.MaxValue), FileSystemType = FileSystemType.File };
                var flagged = new Catalogiz { FileSystemItem = idle.FileSystemItem, FileSystemType = FileSystemType.Folder, NeedScan = true };
                dc.SaveAll(idle, flagged);
                // GetNextScan picks the entry flagged for scanning over the idle one.
                Assert.True(dc.GetNextScan().NeedScan);

                var scan = flagged.CreateNewScan();
                // The first SaveScan inserts the scan and the second updates the same one; each
                // reports one row.
                Assert.Equal(1, dc.SaveScan(scan));
                scan.Finish = scan.Start.AddSeconds(3);
                scan.FileCount = 4;
                Assert.Equal(1, dc.SaveScan(scan));
                var last = dc.GetLastScan(flagged);
                Assert.Equal(4, last.FileCount);
                // An entry's LastScan is the finish time of its latest scan, and an entry never
                // scanned keeps DateTime.MinValue.
                Assert.Equal(scan.Finish, dc.GetById(flagged.Id).LastScan);
                Assert.Equal(DateTime.MinValue, dc.GetById(idle.Id).LastScan);
                Assert.Equal(flagged.Id, dc.GetCatalogizByScan(last).Id);
            }
        }

        [Fact]
        public void FileInformation_FindsAndMarksDeleted()
        {
            var volume = Data.AddVolume();
            var folder = Data.AddFolder(volume, "f");
            var hash = Data.Unique();
            var a = Data.AddFile(folder, "a.txt", FileState.Actual, hash);
            var b = Data.AddFile(folder, "b.txt", FileState.Deleted, hash);
            using (var dc = new FileInformationDataContext())
            {
                // FindByPath matches only the file name part of the path, regardless of case; true
                // limits it to files not marked deleted.
                Assert.Equal(a.Id, dc.FindByPath(volume.Id, folder.Id, "/x/A.TXT", true).Id);
                Assert.Null(dc.FindByPath(volume.Id, folder.Id, "b.txt", true));
                Assert.Equal(b.Id, dc.FindByPath(volume.Id, folder.Id, "b.txt", false).Id);
                // FindByHash includes the file itself and deleted files that share its hash; a
                // file with no hash matches nothing.
                Assert.Equal(new[] { a.Id, b.Id }, dc.FindByHash(a).Select(f => f.Id).OrderBy(i => i));
                Assert.Empty(dc.FindByHash(new FileInformation()));
                // Only a is still actual in the folder, so one file is marked deleted; b already
                // was.
                Assert.Equal(1, dc.SetDeletedFiles(volume, folder, folder));
                Assert.Equal(FileState.Deleted, dc.GetById(a.Id).State);
            }
        }

        [Fact]
        public void DeleteByIds_OverMoreThanAHundred()
        {
            // 130 ids, more than a hundred, go in one call; all are deleted and none can be read
            // back.
            var ids = Enumerable.Range(0, 130).Select(i => Data.AddVolume().Id).ToArray();
            using (var dc = new VolumeDataContext())
            {
                Assert.Equal(130, dc.DeleteByIds(ids));
                Assert.Empty(dc.GetByIds(ids));
            }
        }

        [Fact]
        public void Cache_ServesByIdAndEvictsOnDelete()
        {
            using (var dc = new TagNameDataContext())
            using (var raw = new RawContext())
            {
                var tag = dc.GetOrAddName(Data.Unique("c"));
                // The row is changed past the context, so getting back the same object shows that
                // GetById serves its cache.
                raw.Db.Execute("update TagName set Name = ? where Id = ?", "changed", tag.Id);
                Assert.Same(tag, dc.GetById(tag.Id));
                var copy = new TagName { Name = Data.Unique("c") };
                // SetId gives the copy the tag's id, so Save updates that row and the copy
                // replaces the cached object.
                copy.SetId(tag);
                dc.Save(copy);
                Assert.Same(copy, dc.GetById(tag.Id));
                // Deleting by expression removes the cached entry, so GetById then finds nothing,
                // and a second delete affects no rows.
                Assert.Equal(1, dc.DeleteByExpression(t => t.Id == tag.Id));
                Assert.Null(dc.GetById(tag.Id));
                Assert.Equal(0, dc.DeleteByExpression(t => t.Id == tag.Id));
            }
        }

        [Fact]
        public void Save_StampsSaveDate_AndAbortsOnConflict()
        {
            var before = DateTime.Now;
            var volume = Data.AddVolume();
            // Save stamps SaveDate with the current time, and the stamp survives a round trip.
            Assert.InRange(volume.SaveDate, before, DateTime.Now);
            using (var dc = new VolumeDataContext())
            {
                Assert.Equal(volume.SaveDate, dc.GetById(volume.Id).SaveDate);
                var twin = new Volume { UniqName = volume.UniqName };
                // A second volume with the same UniqName is rejected, and the failed save leaves
                // its SaveDate unset.
                Assert.Throws<UniqueConstraintException>(() => dc.Save(twin));
                Assert.Equal(default(DateTime), twin.SaveDate);
            }
        }

        [Fact]
        public void TemporaryId_InsertAll()
        {
            using (var dc = new TemporaryIdDataContext())
            {
                // Duplicates are inserted once: four numbers with 6 twice give three rows.
                Assert.Equal(3, dc.InsertAll(new[] { 5, 6, 6, 7 }));
                Assert.Equal(3, dc.GetTotalCount());
            }
        }
    }

    /// <summary>
    /// Maps this class onto SQLite's catalogue table so Table&lt;SqliteMaster&gt; can query it; the
    /// lower-case property names match its columns.
    /// </summary>
    [DbTable(null, "sqlite_master")]
    internal class SqliteMaster
    {
        public string type { get; set; }
        public string name { get; set; }
    }
}
