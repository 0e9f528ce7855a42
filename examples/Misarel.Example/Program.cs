/*
 * A command-line example with two verbs that each act on one folder. Both first look up or add the
 * folder's volume. catalog then adds the folder and a catalogue entry for it. list reads the
 * stored folder tree and prints each file with its state, full name and tags. The exit code is 0
 * on success, 1 when list finds no stored folder, and 2 on bad arguments.
 */
using System;
using System.IO;
using System.Linq;
using Misarel.DataAccess.Dal;
using Misarel.Entities;
using Misarel.Model;
using Misarel.Model.Classes;

namespace Misarel.Example
{
    /// <summary>
    /// The library's example: catalogues a folder for the service, or lists the stored files under a
    /// folder with their state and tags.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2 || (args[0] != "catalog" && args[0] != "list"))
            {
                Console.Error.WriteLine("usage: Misarel.Example.exe catalog|list FOLDER");
                return 2;
            }
            // Made absolute so that a relative argument names the same stored folder as its full
            // path.
            var path = Path.GetFullPath(args[1]);
            var volume = VolumeModel.GetOrAddVolume(new Volume(path));
            if (args[0] == "catalog")
            {
                var entry = CatalogizWrapper.CreateCatalogizWrapper(volume.GetOrAddFolder(path).Id, FileSystemType.Folder);
                Console.WriteLine("Каталогизирована папка {0} (запись {1})", path, entry.Entity.Id);
                return 0;
            }
            var root = volume.FindFolder(path);
            if (root == null)
            {
                Console.WriteLine("Папка не сохранена: {0}", path);
                return 1;
            }
            // GetChilds with true includes the root folder itself, as the tests show for
            // FolderDataContext.
            using (var folders = new FolderDataContext())
            using (var files = new FileInformationDataContext())
            using (var tags = new File2TagDataContext())
            {
                // Deleted files are listed too, which FileModel.GetFiles leaves out.
                var ids = folders.GetChilds(root, true).Select(f => f.Id).ToArray();
                // Tags are fetched with a separate call for each file.
                foreach (var file in files.GetByExpression(f => ids.Contains(f.FolderId)))
                    Console.WriteLine("{0}\t{1}\t{2}", file.State, file.GetFileFullName(),
                        string.Join(", ", tags.GetTags(new[] { file }).Select(t => t.Name)));
            }
            return 0;
        }
    }
}
