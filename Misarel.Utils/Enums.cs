/*
 * Log entries are classified by bit flags: a subject bit (volume, folder, file, component, SQL)
 * combined with an action bit, plus an Error bit. A separate three-step verbosity level sits
 * alongside.
 */
using System;

namespace Misarel.Utils
{
    [Flags]
    public enum LogCode
    {
        Normal = 0,
        /// <summary>
        /// Error is 0x400, so it combines with the other bits; FindFileError is 0x04 | 0x400 =
        /// 1028.
        /// </summary>
        Error = 1024,
        Volume = 0x01,
        Folder = 0x02,
        File = 0x04,
        Event = 0x08,
        Component = 0x10,
        Save = 0x20,
        Delete = 0x40,
        Rename = 0x80,
        Start = 0x100,
        Stop = 0x200,
        Sql = 0x800,
        FindFileError = File | Error,
        FileCreated = File | Save,
        FileDeleted = File | Delete,
        FileRenamed = File | Rename,
        DirectoryCreated = Folder | Save,
        DirectoryDeleted = Folder | Delete,
        DirectoryRenamed = Folder | Rename,
        ServiceStart = Component | Start,
        ServiceFinish = Component | Stop,
        /// <summary>
        /// These repeat the values of ServiceStart and ServiceFinish, so converting such a value to
        /// text may give either name.
        /// </summary>
        FileScanService_OnStart = Component | Start,
        FileScanService_OnStop = Component | Stop,
        FileScanService_AddComponent = Component | Save,
        FileScanService_RemoveComponent = Component | Delete,
        CatalogizComponent_FolderModel_FolderSaved = Component | Folder | Save,
        FileScanServiceInstaller_OnCommitted = Component,
    }

    public enum LogLevel
    {
        Trace = 0,
        Debug = 1,
        Normal = 2,
    }
}
