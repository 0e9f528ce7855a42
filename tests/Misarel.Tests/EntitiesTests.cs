/*
 * Unit tests for entity helpers that need no database. They cover choosing a document executer by
 * file extension, splitting folder paths relative to their volume, building file records from a
 * real temporary file, and converting property values to and from text. They also cover key
 * equality, attribute-driven cache expiry, argument checks, filter helpers and volume display
 * text. The thread culture and the temporary file are the only outside state, and both are
 * restored or removed in finally blocks.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using Misarel.Entities;
using Misarel.Entities.Base;
using Misarel.Entities.Documents;
using Misarel.Entities.Filters;
using Xunit;

namespace Misarel.Tests
{
    public class EntitiesTests
    {
        private class Entity : KeyIntEntity
        {
            public Entity(int id) { Id = id; }
        }

        private class OtherEntity : KeyIntEntity
        {
            public OtherEntity(int id) { Id = id; }
        }

        [Fact]
        public void DocumentExecuter_FindsExecuterByExtension()
        {
            // The mixed-case extension "Docx" is expected back as "DOCX", so lookup ignores case;
            // an unknown extension and a name with no extension both give null instead of
            // throwing.
            var executer = DocumentExecuter.CreateExecuter(new FileInfo("/tmp/report.Docx"));
            Assert.IsType<OfficeDocumentExecuter>(executer);
            Assert.Equal("DOCX", executer.FileExt);
            Assert.Equal(DocumentType.Text, executer.GetDocumentType());
            Assert.IsType<TxtDocumentExecuter>(DocumentExecuter.CreateExecuter(new FileInfo("a.txt")));
            Assert.Equal(DocumentType.Video, DocumentExecuter.CreateExecuter(new FileInfo("a.mkv")).GetDocumentType());
            Assert.Null(DocumentExecuter.CreateExecuter(new FileInfo("a.exe")));
            Assert.Null(DocumentExecuter.CreateExecuter(new FileInfo("noext")));
            // Both sides are sorted so the check does not depend on the order in which extensions
            // or types are enumerated.
            Assert.Equal(new[] { "DOC", "DOCX", "PDF", "TXT", "XLS", "XLSX" }, DocumentExecuter.GetExtensionsForDocumentType(DocumentType.Text).OrderBy(e => e));
            Assert.Empty(DocumentExecuter.GetExtensionsForDocumentType(DocumentType.Unknow));
            Assert.Equal(new[] { DocumentType.Text, DocumentType.Image, DocumentType.Music, DocumentType.Video }.OrderBy(t => t), DocumentExecuter.GetActualDocumentTypes().OrderBy(t => t));
        }

        [Fact]
        public void Folder_PathRules()
        {
            var sep = Path.DirectorySeparatorChar;
            var volume = new Volume { Name = "/srv/disk" };
            // The volume name "/srv/disk" is stripped from the front and the trailing separator
            // dropped, so "/srv/disk/a/b/" yields the name "a/b", the parts a and b, and b as the
            // last part.
            var folder = new Folder(volume, "/srv/disk/a/b/");
            Assert.Equal("a" + sep + "b", folder.Name);
            Assert.Equal("A" + sep + "B", folder.NameUpper);
            Assert.Equal(new[] { "a", "b" }, folder.Paths);
            Assert.Equal("b", folder.LastPart);
            Assert.Equal("", new Folder(volume, "/srv/disk").Name);
            // This path shares the text "/srv/disk" but not a whole segment, and its expected name
            // keeps every segment, so the volume prefix is removed only on a segment boundary.
            Assert.Equal("srv" + sep + "disk2" + sep + "x", new Folder(volume, "/srv/disk2/x").Name);
            Assert.Equal("x" + sep + "y", Folder.GetPurePath("x" + sep + "y"));
            // A leading separator and a doubled separator produce no empty parts.
            Assert.Equal(new[] { "x", "y" }, Folder.GetNameParts(sep + "x" + sep + sep + "y"));
        }

        [Fact]
        public void FileInformation_MadeFromRealFile()
        {
            // The mixed-case ".Jpeg" extension checks that FileExt is upper-cased and still maps
            // to the image type.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".Jpeg");
            File.WriteAllText(path, "x");
            try
            {
                var info = new FileInfo(path);
                var file = new FileInformation(new Volume(), new Folder(), info);
                Assert.Equal("JPEG", file.FileExt);
                Assert.Equal(DocumentType.Image, file.DocumentType);
                Assert.Equal(info.LastWriteTime, file.LastWriteTime);
                Assert.Equal(FileState.Actual, file.State);
                Assert.Equal(info.Name.ToUpper(), file.NameUpper);
                // Marking the record deleted and then refreshing it from the same file is expected
                // to put it back to Actual.
                file.State = FileState.Deleted;
                file.UpdateTimeInfo(info);
                Assert.Equal(FileState.Actual, file.State);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void PropertyDescription_ValueRoundTripUnderAnotherCulture()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            // ru-RU writes decimals with a comma, so getting "1.5" back shows the conversion does
            // not follow the current culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("ru-RU");
            try
            {
                var strings = new PropertyDescription { ValueType = typeof(string[]) };
                var text = strings.ValueToString(new[] { "a", "b" });
                Assert.Equal(new[] { "a", "b" }, strings.StringToValue(text));
                var number = new PropertyDescription { ValueType = typeof(double?) };
                Assert.Equal(typeof(double), number.ValueType);
                Assert.Equal("1.5", number.ValueToString(1.5));
                Assert.Equal(1.5, number.StringToValue("1.5"));
                // A whitespace-only string converts to null rather than failing to parse.
                Assert.Null(number.StringToValue(" "));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void KeyEntity_Equality()
        {
            // Id 0 does not make two instances equal, while a shared nonzero Id does, through both
            // Equals and ==.
            Assert.NotEqual(new Entity(0), new Entity(0));
            Assert.Equal(new Entity(5), new Entity(5));
            Assert.True(new Entity(5) == new Entity(5));
            // Entity and OtherEntity differ only in type, so a shared Id alone is not enough for
            // equality.
            Assert.False(new Entity(5).Equals(new OtherEntity(5)));
            var copy = new Entity(0);
            // SetId takes the Id from another entity, after which the copy equals an entity with
            // Id 7.
            copy.SetId(new Entity(7));
            Assert.Equal(new Entity(7), copy);
        }

        [Cache(10)]
        private class ShortLived : KeyIntEntity
        {
        }

        [Fact]
        public void CacheHelper_ExpiresByCacheAttribute()
        {
            // The 50 ms sleep must outlast the lifetime set by Cache(10), while TagName is
            // expected to stay unexpired after the same wait.
            ICacheData shortLived = new ShortLived();
            ICacheData tag = new TagName();
            Thread.Sleep(50);
            Assert.True(shortLived.IsExpired());
            Assert.False(tag.IsExpired());
        }

        [Fact]
        public void File2Tag_ChecksItsArguments()
        {
            var file = new FileInformation();
            var tag = new TagName();
            Assert.Throws<ArgumentNullException>(() => File2Tag.CreateFile2Tag(null, tag));
            Assert.Throws<ArgumentException>(() => File2Tag.CreateFile2Tag(file, tag));
        }

        [Fact]
        public void FileFilter_OrderByColumn()
        {
            Assert.Equal("Name", new FileFilter().GetOrderByColumn());
            Assert.Equal("Hash", new FileFilter { OrderBy = f => f.Hash }.GetOrderByColumn());
            // A lambda typed to return object wraps the enum State in a conversion node, so
            // GetOrderByColumn must look through it to find the member name; Hash, a string, needs
            // no conversion.
            Expression<Func<FileInformation, object>> byState = f => f.State;
            Assert.Equal("State", new FileFilter { OrderBy = byState }.GetOrderByColumn());
        }

        [Fact]
        public void TagFilter_IsEmpty()
        {
            Assert.True(new TagFilter { Extensions = new string[0] }.IsEmpty);
            Assert.False(new TagFilter { Tags = new[] { new TagName() } }.IsEmpty);
        }

        [Fact]
        public void Volume_ToStringNamesDriveType()
        {
            // ToString puts the drive-type label for DriveType.Fixed in parentheses after the
            // name.
            Assert.Equal("/srv/disk (Неизменный диск)", new Volume { Name = "/srv/disk", DriveType = DriveType.Fixed }.ToString());
        }
    }
}
