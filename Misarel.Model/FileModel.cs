/*
 * Static helpers that map paths on disk to stored FileInformation records, using FolderModel to
 * resolve folders and a short-lived FileInformationDataContext for each query or save. Path
 * lookups first resolve the folder, then search by volume id, folder id and name. Deletion either
 * removes rows by id or only marks records as Deleted and saves them. Several members are
 * extension methods on Volume and FileInformation.
 */
using System;
using System.IO;
using System.Linq;
using Misarel.Entities;
using System.Collections.Generic;
using System.Security.Cryptography;
using Misarel.Utils;
using Misarel.Entities.Filters;
using Misarel.DataAccess.Dal;
using Misarel.Entities.Documents;
using System.Windows;
using Microsoft.WindowsAPICodePack.Shell;
using Misarel.Entities.Base;

namespace Misarel.Model
{
    public static class FileModel
    {
        public static FileInformation GetFileById(Int32 fileInformationId)
        {
            using (var dc = new FileInformationDataContext())
                return dc.GetById(fileInformationId);
        }

        /// <summary>
        /// Returns null early when no DocumentExecuter handles the file or its folder is not
        /// stored, so only supported files in known folders are searched.
        /// </summary>
        public static FileInformation FindFile(this Volume volume, String fullFilename)
        {
            if (!IsMisarelFile(fullFilename)) return null;
            var folder = FolderModel.FindFolder(volume, Path.GetDirectoryName(fullFilename));
            if (folder == null) return null;
            using (var fc = new FileInformationDataContext())
                return fc.FindByPath(volume.Id, folder.Id, fullFilename, false);
        }

        /// <summary>
        /// Finds the record through FindFile and deletes its row; an unknown or unsupported path
        /// returns 0.
        /// </summary>
        public static int DeleteFile(this Volume volume, String fullFilename)
        {
            var fi = volume.FindFile(fullFilename);
            if (fi != null)
                return FileModel.DeleteFile(fi);
            return 0;
        }

        public static Int32 DeleteFile(params FileInformation[] file)
        {
            using (var dc = new FileInformationDataContext())
            {
                // Duplicate ids are removed before the delete, so passing the same record twice
                // sends its id once.
                return dc.DeleteByIds(file.Select(f => f.Id).Distinct().ToArray());
            }
        }


        public static int MakeDeletedFiles(params FileInformation[] file)
        {
            using (var dc = new FileInformationDataContext())
            {
                // Unlike DeleteFile this keeps the rows: each distinct record that is already
                // saved gets state Deleted and is saved, while new records are skipped.
                return dc.SaveAll(file.Distinct().Where(f => !f.IsNew).Select(f => { f.State = FileState.Deleted; return f; }));
            }
        }

        public static Boolean IsMisarelFile(String filename)
        {
            var fi = new FileInfo(filename);
            return DocumentExecuter.CreateExecuter(fi) != null;
        }

        public static Int32 SaveFile(params FileInformation[] files)
        {
            // A null or empty argument returns 0 without opening a context.
            if (files != null && files.Any())
                using (var dc = new FileInformationDataContext())
                {
                    return dc.SaveAll(files);
                }
            else
                return 0;
        }

        public static IEnumerable<FileInformation> GetFiles(IFilter<FileInformation> filter)
        {
            // Only FileFilter is handled, with results coming from a FilesFinder; any other filter
            // type throws NotImplementedException.
            var fil = filter as FileFilter;
            if (fil != null)
                return new FilesFinder(fil);
            else
                throw new NotImplementedException();
        }

        public static Volume GetVolumeForFile(this FileInformation file)
        {
            return VolumeModel.GetVolumeById(file.VolumeId);
        }

        private static String GetFileFileName(Volume volume, Folder folder, FileInformation fi)
        {
            var path = FolderModel.GetFolderFullName(volume, folder);
            return Path.Combine(path, fi.Name);
        }
        public static String GetFileFullName(this FileInformation fi)
        {
            // The folder is read by FolderId, and FolderModel builds its full path, which is then
            // joined with the file name.
            using (var dc = new FolderDataContext())
            {
                var folder = dc.GetById(fi.FolderId);
                var path = FolderModel.GetFolderFullName(folder);
                return Path.Combine(path, fi.Name);
            }
        }
        public static FileInfo GetFileInfo(this FileInformation fi)
        {
            return new FileInfo(fi.GetFileFullName());
        }

        internal static FileInformation GetFileByPath(String filename)
        {
            var path = Path.GetDirectoryName(filename);
            var folder = FolderModel.GetFolderForPath(path);
            if (folder == null) return null;
            // The file name part is upper-cased before the search, and the folder found by
            // GetFolderForPath supplies the volume id.
            String name = Path.GetFileName(filename).ToUpper();
            using (var fc = new FileInformationDataContext())
                return fc.FindByPath(folder.VolumeId, folder.Id, name, false);
        }
    }
}
