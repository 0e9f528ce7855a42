/*
 * Stores one file from disk into the database for a given saved volume, either creating a record
 * or refreshing an existing one found by folder and name. SaveOneFile checks existence and
 * attributes first. SaveOneFileInner then makes sure the folder record exists and compares the
 * stored last-write time. On a full save it also computes a SHA1 hash and refreshes the stored
 * shell properties. New records also receive tags taken from the folder path. All FileSaver
 * instances share one static lock, so saves run one at a time.
 */
using System;
using System.IO;
using System.Linq;
using Misarel.Utils;
using Misarel.Entities;
using Misarel.DataAccess.Dal;
using System.Security.Cryptography;
using Misarel.Entities.Documents;
using Misarel.Entities.Filters;

namespace Misarel.Model
{
    public class FileSaver
    {
        private static readonly Object _lockSaveFile = new Object();

        public Volume Volume { get; private set; }
        /// <summary>
        /// When true, saving also hashes the file contents and updates its shell properties, which
        /// means reading the whole file.
        /// </summary>
        public bool FullSave { get; private set; }

        /// <summary>
        /// The volume must be non-null and already saved, because its Id is used in every lookup.
        /// </summary>
        public FileSaver(Volume volume, bool fullSave)
        {
            if (volume == null)
                throw new ArgumentNullException("volume");
            if (volume.IsNew)
                throw new ArgumentException("volume");
            Volume = volume;
            FullSave = fullSave;
        }

        public FileInformation SaveOneFile(String fullFileName)
        {
            lock (_lockSaveFile)
            {
                try
                {
                    // Errors from an empty name, a missing file or the save itself are wrapped
                    // with the file name, logged as FindFileError and turned into a null result. A
                    // file rejected for its attributes also yields null.
                    var info = GetFileInfo(fullFileName);
                    if (info != null)
                        return SaveOneFileInner(info);
                }
                catch (Exception ex)
                {
                    var newEx = new Exception(String.Format("Ошибка при сохранении файла [{0}]", fullFileName), ex);
                    newEx.AddLog(LogCode.FindFileError);
                }
            }
            return null;
        }

        public FileInfo GetFileInfo(String fullFileName)
        {
            if (String.IsNullOrWhiteSpace(fullFileName))
                throw new ArgumentException("Пустое имя");
            var fileInfo = new FileInfo(fullFileName);
            if (!fileInfo.Exists)
                throw new FileNotFoundException("Файл не существует", fullFileName);
            var attrs = fileInfo.Attributes;
            // Hidden, encrypted, system, temporary and offline files and reparse points are
            // rejected with a logged warning instead of an exception.
            if (attrs.HasFlag(FileAttributes.Hidden)
                || attrs.HasFlag(FileAttributes.Encrypted)
                || attrs.HasFlag(FileAttributes.System)
                || attrs.HasFlag(FileAttributes.Temporary)
                || attrs.HasFlag(FileAttributes.Offline)
                || attrs.HasFlag(FileAttributes.ReparsePoint))
            {
                LogHelper.AddLog(null, String.Format("Недопустимые атрибуты файла [{0}]", fullFileName), LogCode.FindFileError, System.Diagnostics.EventLogEntryType.Warning);
                return null;
            }
            return fileInfo;
        }

        private String GetHash(FileInfo info)
        {
            if (info != null)
            {
                try
                {
                    // Any failure while opening or reading the file makes this return null rather
                    // than throw.
                    using (FileStream file = info.OpenRead())
                        return HashHelper<SHA1CryptoServiceProvider>.ComputeHashToString(file);
                }
                catch
                {
                }
            }
            return null;
        }

        private FileInformation SaveOneFileInner(FileInfo info)
        {
            if (info == null)
                throw new ArgumentNullException();
            int result = 0;

            // The folder record is created if it is missing, so a file in a new directory can
            // still be saved.
            var folder = FolderModel.GetOrAddFolder(Volume, info.DirectoryName);
            FileInformation fiCheck;
            using (var dc = new FileInformationDataContext())
                fiCheck = dc.FindByPath(Volume.Id, folder.Id, info.Name, false);
            if (fiCheck != null)
            {
                // An unchanged last-write time is taken to mean unchanged contents: only the time
                // fields are refreshed and saved, with no hashing and no property update.
                if (fiCheck.LastWriteTime == info.LastWriteTime)
                {
                    fiCheck.UpdateTimeInfo(info);
                    using (var dc = new FileInformationDataContext())
                        result += dc.SaveAll(fiCheck);
                    return fiCheck;
                }
                else
                {
                    var oldFI = fiCheck;
                    fiCheck = new FileInformation(Volume, folder, info);
                    if (FullSave)
                        fiCheck.Hash = GetHash(info);
                    // A fresh record is built from the current file and linked to the old record
                    // through SetId before saving, so the existing row is the target.
                    fiCheck.SetId(oldFI);
                    using (var dc = new FileInformationDataContext())
                        result += dc.SaveAll(fiCheck);
                    if (FullSave)
                    {
                        var pr = new FilesSystemPropertiesManipulator(fiCheck);
                        result += pr.UpdateSystemProperties();
                    }
                    return fiCheck;
                }
            }
            else
            {
                fiCheck = new FileInformation(Volume, folder, info);
                using (var fc = new FileInformationDataContext())
                {
                    if (FullSave)
                    {
                        fiCheck.Hash = GetHash(info);
                        // Among stored records with the same hash, the newest SaveDate wins, then
                        // the higher State, then a record on this volume ahead of one on another
                        // volume. For example, two matches with equal SaveDate and State resolve
                        // to the one on Volume.
                        var fi = fc.FindByHash(fiCheck).OrderByDescending(f => f.SaveDate).ThenByDescending(f => f.State).ThenBy(f => f.VolumeId == Volume.Id ? 0 : 1).FirstOrDefault();
                        if (fi == null)
                            result += fc.SaveAll(fiCheck);
                        else if (fi.State == FileState.Deleted)
                        {
                            // Only a deleted match is reused by taking its id. A live match leaves
                            // the new file saved as a separate record.
                            fiCheck.SetId(fi);
                            result += fc.SaveAll(fiCheck);
                        }
                        else
                            result += fc.SaveAll(fiCheck);
                    }
                    else
                        result += fc.SaveAll(fiCheck);
                }

                if (FullSave)
                {
                    var pr = new FilesSystemPropertiesManipulator(fiCheck);
                    result += pr.UpdateSystemProperties();
                }

                var tm = new FileTagsManinulator();
                tm.AddFile(fiCheck);
                // Tags come from the last two entries of folder.Paths in reversed order; with
                // Paths A, B, C the tags are C and B.
                var tags = folder.Paths.Reverse().Take(2).ToArray();
                result += tm.AddTags(tags);
                // Assigned only on this path, so it reflects the last save that created a record,
                // not updates of existing ones.
                RowAffectCount = result;
                return fiCheck;
            }
        }

        public int RowAffectCount { get; private set; }

        private int CopyUserPropertiesAndTags(FileInformation from, FileInformation to)
        {
            int result = 0;
            Console.WriteLine("Найден дубликат");
            // копируем польхвательские теги
            var tm = new FileTagsManinulator();
            tm.AddFile(to);
            result += tm.AddTagsFromFile(from);
            return result;
        }
    }
}
