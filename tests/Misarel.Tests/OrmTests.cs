/*
 * Tests of the ORM layer, driven through SQLiteConnection on a throwaway database file that xUnit
 * creates afresh for each test. The constructor creates every entity table, the helpers insert
 * minimal linked rows, and Dispose closes the connection before deleting the directory. The tests
 * cover schema and indexes, single-row and bulk changes, composite keys, query translation and
 * loaded computed values. They also cover cascading deletes, unique conflicts, nested transactions
 * and the order in which a command builder binds its values.
 */
using System;
using System.IO;
using System.Linq;
using Misarel.Entities;
using Misarel.Orm;
using SQLite;
using Xunit;

namespace Misarel.Tests
{
    public class OrmTests : IDisposable
    {
        /// <summary>
        /// A Guid-named directory per instance keeps every test on its own empty database.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "orm-" + Guid.NewGuid());
        private readonly SQLiteConnection _conn;

        public OrmTests()
        {
            Directory.CreateDirectory(_dir);
            _conn = new SQLiteConnection(Path.Combine(_dir, "test.db"));
            _conn.CreateTable<Volume>();
            _conn.CreateTable<Folder>();
            _conn.CreateTable<FileInformation>();
            _conn.CreateTable<EventInformation>();
            _conn.CreateTable<File2Event>();
            _conn.CreateTable<TagName>();
            _conn.CreateTable<File2Tag>();
            _conn.CreateTable<PropertyDescription>();
            _conn.CreateTable<File2Property>();
            _conn.CreateTable<Catalogiz>();
            _conn.CreateTable<Scan>();
        }

        public void Dispose()
        {
            // The connection is closed first so the database file is no longer held open when the
            // directory is deleted.
            _conn.Dispose();
            Directory.Delete(_dir, true);
        }

        private FileInformation AddFile(string name, FileState state = FileState.Actual)
        {
            // Each file gets its own volume with a Guid UniqName, because a repeated UniqName is
            // rejected as the conflict test shows.
            var volume = new Volume { Name = "/v", UniqName = Guid.NewGuid().ToString() };
            _conn.Insert(volume, "");
            var folder = new Folder { VolumeId = volume.Id, Name = "f" };
            _conn.Insert(folder, "");
            var file = new FileInformation { VolumeId = volume.Id, FolderId = folder.Id, Name = name, State = state, LastWriteTime = DateTime.Now };
            _conn.Insert(file, "");
            return file;
        }

        private TagName AddTag(string name)
        {
            var tag = new TagName { Name = name };
            _conn.Insert(tag, "");
            return tag;
        }

        [Fact]
        public void CreateTable_MakesEveryTableAndIndex()
        {
            // SqliteMaster rows hold the names of tables and indexes alike, so one list serves
            // both checks.
            var names = _conn.Table<SqliteMaster>().Select(m => m.name).ToArray();
            foreach (var table in new[] { "Volume", "Folder", "FileInformation", "EventInformation", "File2Event", "TagName", "File2Tag", "PropertyDescription", "File2Property", "Catalogiz", "Scan" })
                Assert.Contains(table, names);
            foreach (var index in new[] { "UX_SysItem", "UX_TagName", "UX_EventName", "UX_CanonicalName", "UX_VolumeUniqName", "UX_FolderName" })
                Assert.Contains(index, names);
        }

        [Fact]
        public void AutoKeyEntity_InsertFindUpdateDelete()
        {
            var volume = new Volume { Name = "/a", UniqName = "A:1", DriveType = DriveType.Removable };
            // A successful insert reports one row and assigns the key, so IsNew turns false; the
            // enum DriveType survives the round trip.
            Assert.Equal(1, _conn.Insert(volume, ""));
            Assert.False(volume.IsNew);
            var found = _conn.Find<Volume>(volume.Id);
            Assert.Equal("/a", found.Name);
            Assert.Equal(DriveType.Removable, found.DriveType);
            found.Name = "/b";
            Assert.Equal(1, _conn.Update(found, ""));
            Assert.Equal("/b", _conn.Find<Volume>(v => v.UniqName == "A:1").Name);
            Assert.Equal(1, _conn.Delete(found));
            Assert.Null(_conn.Find<Volume>(volume.Id));
        }

        [Fact]
        public void CompositeKeyEntity_UpdateAndDeleteByBothColumns_TimeRoundTrips()
        {
            var catalogiz = new Catalogiz { FileSystemItem = 1 };
            _conn.Insert(catalogiz, "");
            // Start is taken from a real file time, and the two scans differ only by one tick in
            // Start, so updates and deletes must match on both key columns to touch a single row.
            var start = new FileInfo(typeof(OrmTests).Assembly.Location).LastWriteTime;
            var scan = new Scan { CatalogizId = catalogiz.Id, Start = start, Finish = start };
            var other = new Scan { CatalogizId = catalogiz.Id, Start = start.AddTicks(1), Finish = start };
            _conn.Insert(scan, "");
            _conn.Insert(other, "");
            scan.FileCount = 5;
            Assert.Equal(1, _conn.Update(scan, ""));
            var stored = _conn.Table<Scan>().Where(s => s.Start == start).FirstOrDefault();
            // Exact equality shows Start is stored without losing ticks; the other scan keeps
            // FileCount 0.
            Assert.Equal(start, stored.Start);
            Assert.Equal(5, stored.FileCount);
            Assert.Equal(0, _conn.Table<Scan>().Where(s => s.Start != start).FirstOrDefault().FileCount);
            Assert.Equal(1, _conn.Delete(scan));
            // Deleting by both key columns leaves the other scan.
            Assert.Equal(1, _conn.Table<Scan>().Count());
        }

        [Fact]
        public void Where_TranslatesContainsStartsWithEnumsNullAndCapturedValues()
        {
            var a = AddFile("alpha.txt");
            var b = AddFile("beta.txt", FileState.Deleted);
            AddFile("alps.txt");
            var ids = new[] { a.Id, b.Id };
            var prefix = "AL";
            // alps.txt is not in ids and beta.txt lacks the prefix, so only alpha.txt passes; both
            // the captured array and the captured string are translated.
            Assert.Equal(new[] { "alpha.txt" }, _conn.Table<FileInformation>().Where(f => ids.Contains(f.Id)).Where(f => f.NameUpper.StartsWith(prefix)).Select(f => f.Name));
            // A cast on the enum column is accepted in the translation.
            Assert.Equal(new[] { "beta.txt" }, _conn.Table<FileInformation>().Where(f => (FileState)f.State == FileState.Deleted).Select(f => f.Name));
            // Files a and alps are not deleted and have no hash, giving 2; comparing with null
            // must act as IS NULL.
            Assert.Equal(2, _conn.Table<FileInformation>().Where(f => f.State != FileState.Deleted && f.Hash == null).Count());
            // An empty id list matches no rows.
            Assert.Empty(_conn.Table<FileInformation>().Where(f => new int[0].Contains(f.Id)));
            // All three names are non-null, so the negated null test holds for every row.
            Assert.Equal(3, _conn.Table<FileInformation>().Where(f => !(f.Name == null) || f.Id < 0).Count());
        }

        [Fact]
        public void TableQuery_UpdateAndDelete()
        {
            var a = AddFile("a.txt");
            AddFile("b.txt");
            var now = DateTime.Now;
            // Update takes assignments written as equalities: State and SaveDate are set only on
            // the filtered row, and one row is reported.
            Assert.Equal(1, _conn.Table<FileInformation>().Where(f => f.Id == a.Id).Update(f => f.State == FileState.Deleted, f => f.SaveDate == now));
            var stored = _conn.Find<FileInformation>(a.Id);
            Assert.Equal(FileState.Deleted, stored.State);
            Assert.Equal(now, stored.SaveDate);
            // Deleting by predicate removes only a, now marked Deleted.
            Assert.Equal(1, _conn.Table<FileInformation>().Delete(f => f.State == FileState.Deleted));
            Assert.Equal(1, _conn.Table<FileInformation>().Count());
        }

        [Fact]
        public void DbExpression_IsLoaded_AndForeignKeyCascades()
        {
            var file = AddFile("a.txt");
            var tag = AddTag("t");
            AddTag("unused");
            _conn.Insert(File2Tag.CreateFile2Tag(file, tag), "");
            // UseFiles is computed when a tag is loaded: 1 for the linked tag, 0 for the unused
            // one.
            Assert.Equal(1, _conn.Find<TagName>(tag.Id).UseFiles);
            Assert.Equal(new[] { 1, 0 }, _conn.Table<TagName>().Select(t => t.UseFiles));
            // Deleting the file is expected to remove its File2Tag link through the foreign key.
            _conn.Delete(file);
            Assert.Equal(0, _conn.Table<File2Tag>().Count());
        }

        [Fact]
        public void UniqueConflict_ThrowsOrIsIgnored()
        {
            _conn.Insert(new Volume { UniqName = "same" }, "");
            // A plain duplicate insert raises the unique-constraint exception; with "or Ignore" it
            // reports 0 rows and the object stays new, without a key.
            Assert.Throws<UniqueConstraintSQLiteException>(() => _conn.Insert(new Volume { UniqName = "same" }, ""));
            var ignored = new Volume { UniqName = "same" };
            Assert.Equal(0, _conn.Insert(ignored, "or Ignore"));
            Assert.True(ignored.IsNew);
            // Other SQL errors surface as the general SQLiteException.
            Assert.Throws<SQLiteException>(() => _conn.Execute("select * from NoSuchTable"));
        }

        [Fact]
        public void NestedTransaction_RollsBackItsOwnLevelOnly()
        {
            _conn.RunInTransaction(() =>
            {
                AddTag("outer");
                // The inner failure rolls back only the inner level and rethrows to the caller, so
                // the outer level still commits "outer".
                Assert.Throws<InvalidOperationException>(() => _conn.RunInTransaction(() =>
                {
                    AddTag("inner");
                    throw new InvalidOperationException();
                }));
            });
            Assert.Equal(new[] { "outer" }, _conn.Table<TagName>().Select(t => t.Name));
            // A failure at the outermost level rolls back its insert, leaving the single "outer"
            // tag.
            Assert.Throws<InvalidOperationException>(() => _conn.RunInTransaction(() =>
            {
                AddTag("lost");
                throw new InvalidOperationException();
            }));
            Assert.Equal(1, _conn.Table<TagName>().Count());
        }

        [Fact]
        public void CommandBuilder_BindsValuesInOrder()
        {
            var a = AddFile("a.txt");
            var b = AddFile("b.txt");
            AddFile("c.txt");
            // The subquery selects f2.Id from rows other than c.txt, and its value is bound after
            // all of the outer builder's values.
            var inner = new SQLiteCommandBuilder("f2.Id", "FileInformation f2");
            inner.AddWhere("f2.Name <> ?", new object[] { "c.txt" });
            var builder = new SQLiteCommandBuilder(typeof(FileInformation), null, "f");
            builder.AddWhere("f.NameUpper like ?", new object[] { "%.TXT" });
            builder.AddIn("f.Id", new[] { a.Id, b.Id });
            // Together the clauses leave a and b; c.txt matches the pattern but not the id list.
            builder.AddBetween("f.Id", a.Id, b.Id + 1);
            Assert.True(builder.AddIn("f.Id", "in", inner));
            var names = builder.CreateCommand(_conn).ExecuteQuery<FileInformation>().Select(f => f.Name);
            Assert.Equal(new[] { "a.txt", "b.txt" }, names);
            // BindParams follows the order of the calls: the pattern, the two ids, the range
            // bounds, then the subquery's value.
            Assert.Equal(new object[] { "%.TXT", a.Id, b.Id, a.Id, b.Id + 1, "c.txt" }, builder.BindParams);
        }

    }
}
