/*
 * Integration tests of the model layer against the application database and a real temporary
 * directory tree. xUnit builds a new ModelTests for each test, so each test gets a fresh
 * CataloguedVolume. That fixture supplies a directory, volume and folder records, and a catalogue
 * entry for its "cat" subfolder, and it removes the directory on Dispose. Database rows are left
 * behind, so names come from Data.Unique to keep tests apart. Tests write files, drive FileSaver,
 * the scanners and the static model classes, then read the results back through data contexts.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Misarel.DataAccess.Dal;
using Misarel.Entities;
using Misarel.Entities.Filters;
using Misarel.Model;
using Misarel.Model.Classes;
using Misarel.Model.Scanner;
using Xunit;

namespace Misarel.Tests
{
    /// <summary>
    /// A volume whose root is a temporary folder, with its subfolder "cat" catalogued.
    /// </summary>
    public class CataloguedVolume : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor, so Root is ready when the constructor
        /// builds on it.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), Data.Unique("vol-"));
        public readonly string Catalogued;
        public readonly Volume Volume;
        public readonly Folder Folder;
        public readonly CatalogizWrapper Catalogiz;

        public CataloguedVolume()
        {
            // The full path returned by CreateDirectory is kept so paths built on it start with
            // the volume name Root.
            Catalogued = Directory.CreateDirectory(Path.Combine(Root, "cat")).FullName;
            // The folder is added through the stored volume, and the catalogue entry uses the
            // folder's Id, so these steps must run in this order; the unique UniqName gives each
            // instance its own volume record.
            Volume = VolumeModel.GetOrAddVolume(new Volume { Name = Root, UniqName = Data.Unique("T:") });
            Folder = Volume.GetOrAddFolder(Catalogued);
            Catalogiz = CatalogizWrapper.CreateCatalogizWrapper(Folder.Id, FileSystemType.Folder);
        }

        /// <summary>
        /// Unique content unless given: FileSaver takes over a deleted record of the same hash.
        /// </summary>
        public string Write(string relative, string text = null)
        {
            var path = Path.Combine(Catalogued, relative);
            // Creates any missing directories named in the relative path before writing.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text ?? Data.Unique());
            return path;
        }

        public static string[] Tags(FileInformation file)
        {
            using (var dc = new File2TagDataContext())
                return dc.GetTags(new[] { file }).Select(t => t.Name).OrderBy(n => n).ToArray();
        }

        public void Dispose()
        {
            // Recursive delete removes every written file and folder; database records stay.
            Directory.Delete(Root, true);
        }
    }

    public class ModelTests : IDisposable
    {
        private readonly CataloguedVolume _disk = new CataloguedVolume();

        public void Dispose()
        {
            _disk.Dispose();
        }

        [Fact]
        public void FileSaver_SavesNewUnchangedAndChangedFiles()
        {
            // Fixed content gives a known hash, and the "sub" folder shows how folder names become
            // tags.
            var path = _disk.Write(Path.Combine("sub", "a.txt"), "abc");
            var saver = new FileSaver(_disk.Volume, true);
            var file = saver.SaveOneFile(path);
            Assert.Equal("A9993E364706816ABA3E25717850C26C9CD0D89D", file.Hash);
            // Tags are expected to be the folder names between the volume root and the file, here
            // cat and sub.
            Assert.Equal(new[] { "cat", "sub" }, CataloguedVolume.Tags(file));
            using (var dc = new File2PropertyDataContext())
                Assert.Equal("3", dc.GetProperties(file).Single(p => p.PropertyDescription.CanonicalName == "System.Size").StringValue);
            // Saving already filled the system properties, so an update is expected to change
            // none.
            Assert.Equal(0, new FilesSystemPropertiesManipulator(file).UpdateSystemProperties());

            // Saving an unchanged file again returns the same record.
            Assert.Equal(file.Id, saver.SaveOneFile(path).Id);
            File.WriteAllText(path, "abcd");
            // The write time is moved a minute ahead so the saver sees a newer time than the
            // stored one; the record keeps its Id and gets the new hash.
            File.SetLastWriteTime(path, DateTime.Now.AddMinutes(1));
            var changed = saver.SaveOneFile(path);
            Assert.Equal(file.Id, changed.Id);
            Assert.NotEqual(file.Hash, changed.Hash);

            var hidden = _disk.Write(".hidden.txt");
            // A file whose name starts with a dot and a path that does not exist both give null,
            // and a saver for a volume that was never stored throws.
            Assert.Null(saver.SaveOneFile(hidden));
            Assert.Null(saver.SaveOneFile(Path.Combine(_disk.Catalogued, "missing.txt")));
            Assert.Throws<ArgumentException>(() => new FileSaver(new Volume(), true));
        }

        [Fact]
        public void FolderScan_RecordsScanAndMarksRemovedFilesDeleted()
        {
            var kept = _disk.Write("a.txt");
            var removed = _disk.Write(Path.Combine("sub", "b.pdf"));
            _disk.Write(Path.Combine(".hidden", "c.txt"));
            _disk.Write("d.exe");
            // 31 nested "d" folders: too-deep.txt sits 31 levels below cat, and deep.txt, one
            // level up, sits 30 levels below.
            var deep = string.Join(Path.DirectorySeparatorChar.ToString(), Enumerable.Repeat("d", 31));
            _disk.Write(Path.Combine(deep, "too-deep.txt"));
            _disk.Write(Path.Combine(Path.GetDirectoryName(deep), "deep.txt"));

            AbstractScanner.CreateScanner(_disk.Catalogiz.Entity).StartScan();
            Scan scan;
            using (var dc = new CatalogizDataContext())
                scan = dc.GetLastScan(_disk.Catalogiz.Entity);
            // Three files are counted: a.txt, sub/b.pdf and deep.txt; the hidden folder, the .exe
            // file and too-deep.txt are skipped.
            Assert.Equal(3, scan.FileCount);
            // The scan clears NeedScan on the entity object it was given, and Finish is recorded
            // after Start.
            Assert.False(_disk.Catalogiz.Entity.NeedScan);
            Assert.True(scan.Finish > scan.Start);

            File.Delete(removed);
            AbstractScanner.CreateScanner(_disk.Catalogiz.Entity).StartScan();
            // After b.pdf is removed and the folder rescanned, its record remains, marked Deleted,
            // but GetFiles is expected to list only the actual files.
            var files = FileModel.GetFiles(new FileFilter { Volums = new[] { _disk.Volume } }).Select(f => f.Name).OrderBy(n => n);
            Assert.Equal(new[] { "a.txt", "deep.txt" }, files);
            Assert.Equal(FileState.Deleted, _disk.Volume.FindFile(removed).State);
            Assert.Equal(FileState.Actual, _disk.Volume.FindFile(kept).State);
        }

        [Fact]
        public void ScanModel_FindsCoveringEntry()
        {
            var inNewFolder = Path.Combine(_disk.Catalogued, "new", "x.docx");
            // A file in a subfolder that has no record yet still resolves to the entry for cat,
            // and cat itself resolves with the flag false.
            Assert.Equal(_disk.Catalogiz.Entity.Id, ScanModel.GetCatalogizForPath(inNewFolder, true).Entity.Id);
            Assert.Equal(_disk.Catalogiz.Entity.Id, ScanModel.GetCatalogizForPath(_disk.Catalogued, false).Entity.Id);
            // An .exe under cat, a file beside cat on the same volume, and a path on no known
            // volume all resolve to nothing.
            Assert.Null(ScanModel.GetCatalogizForPath(Path.Combine(_disk.Catalogued, "x.exe"), true));
            Assert.Null(ScanModel.GetCatalogizForPath(Path.Combine(_disk.Root, "outside.txt"), true));
            Assert.Null(ScanModel.GetCatalogizForPath("/elsewhere-" + Data.Unique() + "/x.txt", true));

            var file = new FileSaver(_disk.Volume, false).SaveOneFile(_disk.Write("own.txt"));
            // An entry for the single file is expected to win over the folder entry that also
            // covers its path.
            var own = CatalogizWrapper.CreateCatalogizWrapper(file.Id, FileSystemType.File);
            Assert.Equal(own.Entity.Id, ScanModel.GetCatalogizForPath(Path.Combine(_disk.Catalogued, "own.txt"), true).Entity.Id);
            ScanModel.SetNeedScan(own.Entity);
            // The row is read back through a new context so the flag is checked in storage.
            Assert.True(new CatalogizDataContext().GetById(own.Entity.Id).NeedScan);
        }

        [Fact]
        public void CatalogizWrapper_ScanOkAndIsValid()
        {
            // A new entry that needs scanning is valid and ready to scan; once it is scanned and
            // reloaded from the database, ScanOk turns false.
            Assert.True(_disk.Catalogiz.IsValid());
            Assert.True(_disk.Catalogiz.ScanOk());
            AbstractScanner.CreateScanner(_disk.Catalogiz.Entity).StartScan();
            var scanned = new CatalogizWrapper(new CatalogizDataContext().GetById(_disk.Catalogiz.Entity.Id));
            Assert.False(scanned.ScanOk());
            // No folder has Id int.MaxValue, so this entry is invalid, and NeedScan being true
            // does not make ScanOk true.
            var orphan = new CatalogizWrapper(new Catalogiz { FileSystemItem = int.MaxValue, FileSystemType = FileSystemType.Folder, NeedScan = true });
            Assert.False(orphan.IsValid());
            Assert.False(orphan.ScanOk());
        }

        [Fact]
        public void FolderModel_RenamesWithSubfoldersAndFindsParents()
        {
            var sep = Path.DirectorySeparatorChar;
            var sub = _disk.Volume.GetOrAddFolder(Path.Combine(_disk.Catalogued, "old", "inner"));
            _disk.Volume.GetOrAddFolder(Path.Combine(_disk.Catalogued, "old"));
            // The deeper folder is created first; renaming old moves both old and old/inner, so 2
            // records change and inner's name gets the new prefix.
            Assert.Equal(2, _disk.Volume.RenameFolder(Path.Combine(_disk.Catalogued, "old"), Path.Combine(_disk.Catalogued, "new")));
            Assert.Equal("cat" + sep + "new" + sep + "inner", FolderModel.GetById(sub.Id).Name);
            Assert.Null(_disk.Volume.FindFolder(Path.Combine(_disk.Catalogued, "old")));
            // Parents are listed nearest first, without the folder itself.
            Assert.Equal(new[] { "cat" + sep + "new", "cat" }, FolderModel.GetParents(FolderModel.GetById(sub.Id).Name, _disk.Volume.Id, false).Select(f => f.Name));

            // A second volume is built from the catalogued path itself; GetFolderForPath is
            // expected to pick the folder on that volume, not the one on the test volume.
            var machine = VolumeModel.GetOrAddVolume(new Volume(_disk.Catalogued));
            var onMachine = machine.GetOrAddFolder(_disk.Catalogued);
            Assert.Equal(onMachine.Id, FolderModel.GetFolderForPath(_disk.Catalogued).Id);
            Assert.Null(FolderModel.GetFolderForPath(Path.Combine(_disk.Root, "unknown")));
        }

        [Fact]
        public void FileModel_FindsDeletesAndFilters()
        {
            var saver = new FileSaver(_disk.Volume, false);
            var a = saver.SaveOneFile(_disk.Write("a.txt"));
            var b = saver.SaveOneFile(_disk.Write("b.jpg"));
            // File lookup by path ignores the case of the name, and an unsupported extension finds
            // nothing.
            Assert.Equal(a.Id, _disk.Volume.FindFile(Path.Combine(_disk.Catalogued, "A.TXT")).Id);
            Assert.Null(_disk.Volume.FindFile(Path.Combine(_disk.Catalogued, "a.exe")));
            // Only b has a stored record, so marking the two files deleted changes one row.
            Assert.Equal(1, FileModel.MakeDeletedFiles(b, new FileInformation()));
            Assert.Equal(FileState.Deleted, FileModel.GetFileById(b.Id).State);
            Assert.Equal(new[] { "a.txt" }, FileModel.GetFiles(new FileFilter { Volums = new[] { _disk.Volume } }).Select(f => f.Name));
            // DeleteFile removes the record outright, unlike MakeDeletedFiles, so a second call
            // deletes nothing.
            Assert.Equal(1, _disk.Volume.DeleteFile(Path.Combine(_disk.Catalogued, "a.txt")));
            Assert.Null(FileModel.GetFileById(a.Id));
            Assert.Equal(0, _disk.Volume.DeleteFile(Path.Combine(_disk.Catalogued, "a.txt")));
        }

        [Fact]
        public void FileTagsManinulator_AddsTagsAndCopiesThem()
        {
            var saver = new FileSaver(_disk.Volume, false);
            var a = saver.SaveOneFile(_disk.Write("a.txt"));
            var b = saver.SaveOneFile(_disk.Write("b.txt"));
            var tag = Data.Unique("tag");
            var tm = new FileTagsManinulator();
            Assert.True(tm.AddFile(a));
            // Adding the same file twice is refused, and the doubled tag name counts once.
            Assert.False(tm.AddFile(a));
            Assert.Equal(1, tm.AddTags(tag, tag));
            var copier = new FileTagsManinulator();
            copier.AddFile(b);
            // Copying tags from a makes b's tags equal to a's, including the folder tag cat they
            // share.
            Assert.Equal(1, copier.AddTagsFromFile(a));
            Assert.Equal(CataloguedVolume.Tags(a), CataloguedVolume.Tags(b));
            Assert.Throws<ArgumentException>(() => tm.AddFile(new FileInformation()));
        }

        [Fact]
        public void EventModel_AddsGetsAndRemoves()
        {
            var saver = new FileSaver(_disk.Volume, false);
            var files = new[] { saver.SaveOneFile(_disk.Write("a.txt")), saver.SaveOneFile(_disk.Write("b.txt")) };
            var model = new EventModel();
            var e = new EventInformation { Name = Data.Unique("party"), Date = DateTime.Today };
            // AddEvent is not public, so reflection reaches it; with two files it is expected to
            // return 3.
            var addEvent = typeof(EventModel).GetMethod("AddEvent", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.Equal(3, addEvent.Invoke(model, new object[] { e, files }));
            // The name is copied into a local so the query predicate captures a plain string.
            var name = e.NameUpper;
            Assert.Equal(e.Id, model.GetEvents(x => x.NameUpper == name).Single().Id);
            Assert.Equal(2, FileModel.GetFiles(new FileFilter { Events = new[] { e } }).Count());
            Assert.Equal(1, model.RemoveFilesFromEvent(e, files[0]));
            Assert.Equal(new[] { "b.txt" }, FileModel.GetFiles(new FileFilter { Events = new[] { e } }).Select(f => f.Name));
            // With no files named, nothing is removed; RemoveEvent then deletes the event row.
            Assert.Equal(0, model.RemoveFilesFromEvent(e));
            Assert.Equal(1, model.RemoveEvent(e));
            Assert.Empty(model.GetEvents(x => x.NameUpper == name));
        }

        [Fact]
        public void DbCleaner_DeletesOldUndefinedRecords()
        {
            var folder = _disk.Folder;
            var old = Data.AddFile(folder, "old.txt", FileState.Undefined);
            var recent = Data.AddFile(folder, "recent.txt", FileState.Undefined);
            using (var raw = new RawContext())
                raw.Db.Execute("update FileInformation set SaveDate = ? where Id = ?", DateTime.Now.AddDays(-40), old.Id);
            // At least one row is expected, since rows left by other tests can also qualify; only
            // the backdated record of this pair disappears.
            Assert.True(new DbCleaner().Run() >= 1);
            Assert.Null(FileModel.GetFileById(old.Id));
            Assert.NotNull(FileModel.GetFileById(recent.Id));
        }

        [Fact]
        public void FileWrappers_ShowStoredPropertiesAndPaths()
        {
            var path = _disk.Write("a.txt", "12345");
            var file = new FileSaver(_disk.Volume, true).SaveOneFile(path);
            var wrapper = new FileWrapper(file, null);
            // FullName rebuilds the disk path, and the tooltip text names the volume root and that
            // path.
            Assert.Equal(path, wrapper.FullName);
            Assert.Equal("Файл доступен на диске " + _disk.Root + Environment.NewLine + "Путь: " + path, wrapper.ToolTip);
            PropertyDescriptorCollection properties = wrapper.TypeDescriptor.GetProperties();
            // Size comes back as the ulong 5, the length of "12345", and is read-only;
            // ItemNameDisplay is read with a null component, so its value does not come from that
            // argument.
            Assert.Equal(5UL, properties["Size"].GetValue(wrapper.TypeDescriptor));
            Assert.Equal("a.txt", properties["ItemNameDisplay"].GetValue(null));
            Assert.True(properties["Size"].IsReadOnly);
            Assert.Equal("a.txt", wrapper.TypeDescriptor.GetComponentName());
        }

        [Fact]
        public void VolumeReader_RaisesWithMachineVolumes()
        {
            using (var container = new Container())
            {
                var reader = new VolumeReader(container);
                var raised = 0;
                reader.VolumsChanged += (s, e) => raised++;
                // Start then Stop is expected to raise VolumsChanged once, leaving one volume per
                // ready drive, each already stored.
                reader.Start(true);
                reader.Stop();
                Assert.Equal(1, raised);
                var roots = DriveInfo.GetDrives().Where(d => d.IsReady).Select(d => d.RootDirectory.FullName).OrderBy(r => r);
                Assert.Equal(roots, reader.Volums.Select(v => v.Name).OrderBy(r => r));
                Assert.True(reader.Volums.All(v => !v.IsNew));
            }
        }
    }
}
