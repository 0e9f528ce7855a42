/*
 * Unit tests for the shared helpers: enum flag conversion, integer math, chunking, a generational
 * cache, a sorted observable list, a delayed event, a per-type disposable container, key-based
 * comparers, event and log raising, hashing, a lazy tree walker and bitmap byte conversion. Each
 * test builds its own objects, except LogHelper.WritingLog and the static Disposable counter.
 * Those are shared, so the tests detach their handler or compare the counter with its value before
 * the call.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Misarel.Utils;
using Misarel.Utils.Components;
using Misarel.Utils.Components.LohCashe;
using Xunit;

namespace Misarel.Tests
{
    public class UtilsTests
    {
        [Fact]
        public void EnumHelper_FlagsToArrayAndBack_AndLookups()
        {
            // File | Error equals the FindFileError member. FlagToArray therefore returns all
            // three members whose bits are set, while ToFlagsValue returns only File and Error,
            // which SumFlags ORs back into the same value.
            var code = LogCode.File | LogCode.Error;
            Assert.True(new[] { LogCode.File, LogCode.Error, LogCode.FindFileError }.SequenceEqual(code.FlagToArray()));
            Assert.True(new[] { LogCode.File, LogCode.Error }.SequenceEqual(code.ToFlagsValue()));
            Assert.Equal(code, code.ToFlagsValue().SumFlags());
            Assert.Equal(LogCode.FindFileError, code);
            Assert.True(typeof(LogCode).IsFlagEnum());
            Assert.False(typeof(LogLevel).IsFlagEnum());
            Assert.Equal(LogLevel.Debug, EnumHelper.GetEnumValue<LogLevel>("debug"));
            Assert.Null(EnumHelper.GetEnumValueNull<LogLevel>("none"));
            Assert.Equal(LogLevel.Normal, EnumHelper.GetEnumValueByIntValue<LogLevel>(2));
            Assert.Null(EnumHelper.GetEnumValueByIntValue<LogLevel>(7));
        }

        [Fact]
        public void MathHelper_CountsBitsAndDivisors()
        {
            Assert.Equal(4, 0xF0.GetOneCount());
            Assert.Equal(32, (-1).GetOneCount());
            Assert.Equal(6, 12.GetNOD(18));
            Assert.Equal(36, 12.GetNOK(18));
            // The product 50000 * 60000 = 3,000,000,000 exceeds int.MaxValue, yet the least common
            // multiple 300000 must come out exact. The zero case must return 0.
            Assert.Equal(300000, 50000.GetNOK(60000));
            Assert.Equal(0, 0.GetNOK(0));
        }

        [Fact]
        public void CollectionHelper_DividesInOrderAndChecksIn()
        {
            // Seven items in chunks of three give sizes 3, 3, 1, and the last chunk holds only the
            // seventh item.
            var chunks = Enumerable.Range(1, 7).DivideEnumerable(3);
            Assert.Equal(3, chunks.Count());
            var parts = chunks.Select(p => p.ToArray()).ToArray();
            Assert.Equal(new[] { 3, 3, 1 }, parts.Select(p => p.Length));
            Assert.Equal(new[] { 7 }, parts[2]);
            Assert.True(2.In(1, 2));
            Assert.False(2.In(null));
        }

        [Fact]
        public void LohCache_DropsKeysNotTouchedForAllGenerations()
        {
            // Trace: keys 1 and 2 are built (calls = 2). After two generation advances, key 1 is
            // still found and moves back to the newest generation. After a third advance key 1 is
            // still cached. Key 2, untouched for three advances, is built again, so calls = 3.
            var cache = new LohCache<int, string>();
            var calls = 0;
            Func<int, string> make = k => { calls++; return k.ToString(); };
            cache.GetOrAddValue(1, make);
            cache.GetOrAddValue(2, make);
            cache.NextGenerations();
            cache.NextGenerations();
            cache.GetOrAddValue(1, make); // promoted from the oldest generation
            cache.NextGenerations();
            cache.GetOrAddValue(1, make);
            cache.GetOrAddValue(2, make); // fell out
            Assert.Equal(3, calls);
        }

        [Fact]
        public void SortedObservableCollection_KeepsOrderAndResorts()
        {
            // Add places each item by GretterFunction. Changing the function leaves the items
            // where they are until Resort. Adding to a list with no function throws
            // ArgumentException.
            var list = new SortedObservableCollection<string> { GretterFunction = string.CompareOrdinal };
            foreach (var s in new[] { "c", "a", "d", "b" }) list.Add(s);
            Assert.Equal(new[] { "a", "b", "c", "d" }, list);
            list.GretterFunction = (x, y) => string.CompareOrdinal(y, x);
            list.Resort();
            Assert.Equal(new[] { "d", "c", "b", "a" }, list);
            Assert.Throws<ArgumentException>(() => new SortedObservableCollection<string>().Add("x"));
        }

        [Fact]
        public void DelayEventCompanent_RaisesOnceAfterStart()
        {
            var count = 0;
            // The second Start falls within the 50 ms interval, so both starts must produce one
            // StartEvent. The 400 ms sleep leaves time for a second event if one were raised.
            using (var delay = new DelayEventCompanent { Interval = 50 })
            {
                delay.StartEvent += (s, e) => Interlocked.Increment(ref count);
                delay.Start();
                delay.Start();
                Thread.Sleep(400);
            }
            Assert.Equal(1, count);
        }

        private class Disposable : IDisposable
        {
            /// <summary>
            /// Static, so it counts across every instance; the test compares it with its value
            /// before Dispose.
            /// </summary>
            public static int Disposed;
            public void Dispose() { Disposed++; }
        }

        private class Container : DisposableContainer
        {
            public Disposable Get() { return GetObject<Disposable>(); }
        }

        [Fact]
        public void DisposableContainer_KeepsOnePerTypeAndDisposesIt()
        {
            // GetObject keeps one instance per type, so both calls return the same object and
            // Dispose disposes it exactly once.
            var container = new Container();
            Assert.Same(container.Get(), container.Get());
            var before = Disposable.Disposed;
            container.Dispose();
            Assert.Equal(before + 1, Disposable.Disposed);
        }

        [Fact]
        public void FuncEqualityComparer_ComparesByKey()
        {
            // Keys go through ToUpper, so "a" and "A" count as one entry. The predicate form
            // compares parity, leaving two distinct values. Two nulls are equal to each other but
            // not to "a", and a null key still hashes, so the set holds null and "a".
            var set = new HashSet<string>(new[] { "a", "A", "b" }, new FuncEqualityComparer<string, string>(s => s.ToUpper()));
            Assert.Equal(2, set.Count);
            Assert.True(new FuncEqualityComparer<int>((x, y) => x % 2 == y % 2).Equals(1, 3));
            Assert.Equal(2, new[] { 1, 3, 2, 4 }.Distinct(new FuncEqualityComparer<int>((x, y) => x % 2 == y % 2)).Count());
            var byKey = new FuncEqualityComparer<string, string>(s => s);
            Assert.True(byKey.Equals(null, null));
            Assert.False(byKey.Equals(null, "a"));
            Assert.Equal(2, new HashSet<string>(new[] { null, "a", null }, byKey).Count);
        }

        [Fact]
        public void EventHelper_RaisesWithEmptyArgs()
        {
            EventArgs got = null;
            EventHandler handler = (s, e) => got = e;
            // Raise passes EventArgs.Empty, and raising a null handler returns without throwing.
            handler.Raise(this);
            Assert.Same(EventArgs.Empty, got);
            ((EventHandler)null).Raise(this);
        }

        [Fact]
        public void LogHelper_WritingLogReceivesMessage()
        {
            var bodies = new List<LogBody>();
            EventHandler<ObjectEventArgs<LogBody>> handler = (s, e) => bodies.Add(e.Obj);
            // WritingLog is static, so the handler is removed in finally to keep it from
            // collecting logs from other tests.
            LogHelper.WritingLog += handler;
            try
            {
                new Exception("boom").AddLog(LogCode.FindFileError);
            }
            finally
            {
                LogHelper.WritingLog -= handler;
            }
            var body = bodies.Single();
            Assert.Contains("boom", body.Message);
            Assert.Equal(LogCode.FindFileError, body.Code);
            Assert.Equal(System.Diagnostics.EventLogEntryType.Error, body.LogEntryType);
        }

        [Fact]
        public void AsyncHelper_RunsActionOnAnotherThread()
        {
            var done = new ManualResetEvent(false);
            Action act = () => done.Set();
            // The action sets the event from another thread; WaitOne gives up after five seconds
            // so the test cannot hang.
            act.StartAsync(10);
            Assert.True(done.WaitOne(5000));
        }

        [Fact]
        public void HashHelper_HashesKnownText()
        {
            using (var stream = new MemoryStream(Encoding.ASCII.GetBytes("abc")))
                Assert.Equal("A9993E364706816ABA3E25717850C26C9CD0D89D", HashHelper<SHA1CryptoServiceProvider>.ComputeHashToString(stream));
        }

        /// <summary>
        /// Branches grow by one letter until they are two letters long. Queries counts child
        /// lookups and Levels records each branch with the level it was matched at. The branch "x"
        /// returns children lazily, failing with IOException after the first one.
        /// </summary>
        private class Tree : TreePopulator<string>
        {
            public int Queries;
            public readonly List<string> Levels = new List<string>();
            protected override bool BranchPattern(string branch, int level)
            {
                Levels.Add(branch + level);
                return true;
            }
            protected override bool SheetPattern(string sheet) { return true; }
            protected override IEnumerable<string> GetBrancesTopOnly(string parentBranch)
            {
                Queries++;
                if (parentBranch == "x") return Unreadable();
                return parentBranch.Length < 2 ? new[] { parentBranch + "a", parentBranch + "c" } : new string[0];
            }
            protected override IEnumerable<string> GetSheetsTopOnly(string parentBranch)
            {
                return new[] { parentBranch + ".f" };
            }
            private static IEnumerable<string> Unreadable()
            {
                yield return "xa";
                throw new IOException("bad");
            }
        }

        [Fact]
        public void TreePopulator_PopulatesOncePerNodeByLevel_AndReportsErrors()
        {
            var tree = new Tree();
            var populated = 0;
            tree.Populate += (s, e) => populated++;
            // Branches come out level by level. Lookups: the root, a and c, then the four leaves,
            // which return nothing: 1 + 2 + 4 = 7. Populate fires once per branch found, six
            // times.
            Assert.Equal(new[] { "a", "c", "aa", "ac", "ca", "cc" }, tree.GetBrances(""));
            Assert.Equal(6, populated);
            Assert.Equal(7, tree.Queries);

            // One sheet per node including the root gives seven. The walk repeats the branch
            // pattern checks, so Levels gains the same six entries again.
            Assert.Equal(7, tree.GetSheets("").Count());
            Assert.Equal(new[] { "a0", "c0", "aa1", "ac1", "ca1", "cc1" }, tree.Levels.Skip(6));

            var failed = new List<string>();
            var throwError = false;
            // The handler records the failing node and decides through e.Throw whether to rethrow.
            // When it does not rethrow, the listing for "x" comes back empty. When it does,
            // enumerating throws PopulateException; ToList forces the lazy enumeration.
            tree.PopulateExceptionOccurred += (s, e) => { failed.Add(e.Node); e.Throw = throwError; };
            Assert.Empty(tree.GetSheets("x"));
            Assert.Equal(new[] { "x" }, failed);
            throwError = true;
            Assert.Throws<TreePopulator<string>.PopulateException>(() => tree.GetBrances("x").ToList());
        }

        [Fact]
        public void BitmapHelper_BytesAndImageRoundTrip()
        {
            byte[] png;
            using (var bitmap = new Bitmap(3, 2))
            using (var ms = new MemoryStream())
            {
                bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                // The stream position is moved off the start, so ToBytes must still return the
                // whole image for the round trip to pass.
                ms.Position = 2;
                png = ms.ToBytes();
            }
            using (var image = png.ToImage())
                Assert.Equal(new Size(3, 2), image.Size);
            Assert.Null(((byte[])null).ToImage());
        }
    }
}
