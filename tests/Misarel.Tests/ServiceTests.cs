/*
 * These tests run a DriveComponent over a temporary catalogued volume and check what it records in
 * the store as files and folders change on disk. Disk changes are seen asynchronously, so each
 * check polls the store through WaitFor until the expected value shows up or fifteen seconds pass.
 * Each test gets its own volume and component, because xUnit creates a new instance of the class
 * per test and disposes it afterwards.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Misarel.DataAccess.Dal;
using Misarel.Entities;
using Misarel.Model;
using Misarel.Service;
using Xunit;

namespace Misarel.Tests
{
    public class ServiceTests : IDisposable
    {
        /// <summary>
        /// Test volume created per test; Catalogued is the watched folder, Write places a file in
        /// it and returns its full path, and Volume is the record the component saves against.
        /// </summary>
        private readonly CataloguedVolume _disk = new CataloguedVolume();
        private readonly DriveComponent _component;

        public ServiceTests()
        {
            _component = new DriveComponent(null, _disk.Volume);
        }

        /// <summary>
        /// The component is disposed before the volume it was given, so it stops before that volume
        /// is disposed.
        /// </summary>
        public void Dispose()
        {
            _component.Dispose();
            _disk.Dispose();
        }

        /// <summary>
        /// Polls every 100 ms until done accepts the value or 15 seconds pass. It returns the last
        /// value even when the wait times out, so the following assert fails and reports what was
        /// actually stored.
        /// </summary>
        private static T WaitFor<T>(Func<T> get, Func<T, bool> done)
        {
            var watch = Stopwatch.StartNew();
            var value = get();
            while (!done(value) && watch.ElapsedMilliseconds < 15000)
            {
                Thread.Sleep(100);
                value = get();
            }
            return value;
        }

        /// <summary>
        /// Yields null while no record exists for the path; the tests wait on that null as "not
        /// saved yet".
        /// </summary>
        private FileInformation Find(string path)
        {
            return _disk.Volume.FindFile(path);
        }

        [Fact]
        public void DriveComponent_SavesCreatedFileWithTags_AndMarksDeleted()
        {
            // The watcher takes a new folder in a moment after it is made.
            Directory.CreateDirectory(Path.Combine(_disk.Catalogued, "trip"));
            Thread.Sleep(500);
            var path = _disk.Write(Path.Combine("trip", "photo.jpg"));
            var file = WaitFor(() => Find(path), f => f != null);
            Assert.NotNull(file.Hash);
            // Tags are read again on each poll, because they may still be attached after the file
            // record itself has appeared.
            Assert.Equal(new[] { "cat", "trip" }, WaitFor(() => CataloguedVolume.Tags(file), t => t.Length == 2));

            File.Delete(path);
            // The record is kept after deletion and only its state changes, so Find still returns
            // it.
            Assert.Equal(FileState.Deleted, WaitFor(() => Find(path).State, s => s == FileState.Deleted));
        }

        [Fact]
        public void DriveComponent_RenameDeletesOldAndSavesNew()
        {
            var path = _disk.Write("old.txt");
            Assert.NotNull(WaitFor(() => Find(path), f => f != null));
            var renamed = Path.Combine(_disk.Catalogued, "new.txt");
            // mv renames in place, as a user does; Mono's File.Move links and unlinks, which the
            // watcher reports as a create and a delete.
            Process.Start("mv", string.Format("\"{0}\" \"{1}\"", path, renamed)).WaitForExit();
            Assert.Equal(FileState.Actual, WaitFor(() => Find(renamed), f => f != null)?.State);
            // The old record is left Deleted, or taken over by the new name as a file of the same hash.
            var old = WaitFor(() => Find(path), f => f == null || f.State == FileState.Deleted);
            Assert.True(old == null || old.State == FileState.Deleted);
        }

        [Fact]
        public void DriveComponent_FlagsEntryWhenFolderCreated()
        {
            // NeedScan is cleared and saved first, so a true value read later can only come from
            // the folder being created.
            var catalogiz = _disk.Catalogiz.Entity;
            catalogiz.NeedScan = false;
            using (var dc = new CatalogizDataContext())
                dc.Save(catalogiz);
            Directory.CreateDirectory(Path.Combine(_disk.Catalogued, "newfolder"));
            // Each poll reads the record back through a new context instead of the entity object
            // whose flag the test set itself.
            Assert.True(WaitFor(() => new CatalogizDataContext().GetById(catalogiz.Id).NeedScan, n => n));
        }
    }
}
