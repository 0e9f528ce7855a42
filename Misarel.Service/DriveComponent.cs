/*
 * Watches one volume's root with three FileSystemWatchers, one for file names, one for directory
 * names and one for last write and access times, across all subdirectories, and turns their events
 * into catalogue updates. File creations and writes are saved through a FileSaver in an
 * AsyncHelper task. A deletion marks the stored FileInformation as Deleted, and a file rename
 * becomes a delete of the old path followed by a create of the new one. Directory creations and
 * renames only flag the catalogue entity for a later scan. A handler acts only when ScanModel
 * finds a catalogue wrapper for the path.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using Misarel.Entities;
using Misarel.Model;
using Misarel.Model.Classes;
using Misarel.Model.Scanner;
using Misarel.Utils;

namespace Misarel.Service
{
    public class DriveComponent : Component
    {
        /// <summary>
        /// Set only by the Volume setter, and only to a non-null value.
        /// </summary>
        private Volume _volume;

        private FileSystemWatcher fswFile;
        private FileSystemWatcher fswDirectory;
        private FileSystemWatcher fswLastWrite;
        private EventLog eventLog;

        /// <summary>
        /// Created in InitializeComponent and disposed in Dispose only when disposing is true.
        /// </summary>
        private IContainer components = null;

        #region Constructors

        /// <summary>
        /// Passes no container and a null volume, which the Volume setter ignores, so the watchers
        /// are left without a root.
        /// </summary>
        private DriveComponent()
            : this(null, null)
        {
        }

        public DriveComponent(IContainer container, Volume volume)
        {
            // Registering with the container makes the container's disposal dispose this
            // component, which stops the watchers.
            if (container != null) container.Add(this);

            // Must run before Volume is assigned, because the setter uses the watcher instances
            // created here.
            InitializeComponent();

            Volume = volume;
        }

        public Volume Volume
        {
            get { return _volume; }
            set
            {
                // A null value keeps the previous volume and leaves the watchers unchanged.
                if (value == null) return;

                _volume = value;

                // All three watchers share this root; IncludeSubdirectories makes each one cover
                // the whole tree beneath it.
                string root = value.GetRoot();
                SetRootToFileSystemWatcher(fswFile, root);
                SetRootToFileSystemWatcher(fswDirectory, root);
                SetRootToFileSystemWatcher(fswLastWrite, root);

                LogHelper.AddLog(eventLog, string.Format("Start {0}", this), LogCode.ServiceStart, EventLogEntryType.Information, LogLevel.Trace);
            }
        }



        #endregion

        public override string ToString()
        {
            return string.Format("{0} => {1}", GetType().Name, Volume);
        }

        /// <summary>
        /// Path and EnableRaisingEvents are set between BeginInit and EndInit, so the watcher
        /// applies them together when EndInit runs.
        /// </summary>
        private void SetRootToFileSystemWatcher(FileSystemWatcher w, string root)
        {
            w.BeginInit();
            w.Path = root;
            w.EnableRaisingEvents = true;
            w.EndInit();
        }

        /// <summary>
        /// Turns off event raising on all three watchers without disposing them; Dispose calls this
        /// whatever the disposing flag is.
        /// </summary>
        private void StopService()
        {
            fswFile.EnableRaisingEvents = false;
            fswDirectory.EnableRaisingEvents = false;
            fswLastWrite.EnableRaisingEvents = false;

            LogHelper.AddLog(eventLog, string.Format("Finish {0}", this), LogCode.ServiceFinish, EventLogEntryType.Information, LogLevel.Trace);
        }

        #region work event

        public int FileEventCount { get; private set; }

        #region IDispose

        protected override void Dispose(bool disposing)
        {
            StopService();

            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        #endregion

        private void InitializeComponent()
        {
            components = new Container();
            fswFile = new FileSystemWatcher();
            fswDirectory = new FileSystemWatcher();
            fswLastWrite = new FileSystemWatcher();
            eventLog = new EventLog();
            ((ISupportInitialize)fswFile).BeginInit();
            ((ISupportInitialize)fswDirectory).BeginInit();
            ((ISupportInitialize)fswLastWrite).BeginInit();
            // 
            // fswFile
            // 
            fswFile.EnableRaisingEvents = true;
            fswFile.IncludeSubdirectories = true;
            fswFile.NotifyFilter = NotifyFilters.FileName;
            fswFile.Created += new FileSystemEventHandler(fswFile_Created);
            fswFile.Deleted += new FileSystemEventHandler(fswFile_Deleted);
            fswFile.Renamed += new RenamedEventHandler(fswFile_Renamed);
            // 
            // fswDirectory
            // 
            fswDirectory.EnableRaisingEvents = true;
            fswDirectory.IncludeSubdirectories = true;
            fswDirectory.NotifyFilter = NotifyFilters.DirectoryName;
            fswDirectory.Created += new FileSystemEventHandler(fswDirectory_Created);
            fswDirectory.Deleted += new FileSystemEventHandler(fswDirectory_Deleted);
            fswDirectory.Renamed += new RenamedEventHandler(fswDirectory_Renamed);
            // 
            // fswLastWrite
            // 
            fswLastWrite.EnableRaisingEvents = true;
            fswLastWrite.IncludeSubdirectories = true;
            fswLastWrite.NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.LastAccess;
            fswLastWrite.Changed += new FileSystemEventHandler(fswLastWrite_Changed);
            ((ISupportInitialize)fswFile).EndInit();
            ((ISupportInitialize)fswDirectory).EndInit();
            ((ISupportInitialize)fswLastWrite).EndInit();
        }

        #region File events

        /// <summary>
        /// Every file handler passes true to GetCatalogizForPath and every directory handler passes
        /// false; a null result means the path is ignored.
        /// </summary>
        private void fswFile_Created(object sender, FileSystemEventArgs e)
        {
            CatalogizWrapper cn = ScanModel.GetCatalogizForPath(e.FullPath, true);
            if (cn != null)
            {
                LogHelper.AddLog(eventLog, string.Format("{1} ({0})", e.FullPath, e.ChangeType), LogCode.FileCreated, EventLogEntryType.Information);
                // The save runs later with an argument of 100, so IsValid is checked again inside
                // the task before the volume is used.
                AsyncHelper.StartAsync(() =>
                {
                    if (cn.IsValid())
                    {
                        var s = new FileSaver(cn.GetVolume(), true);
                        s.SaveOneFile(e.FullPath);
                    }
                }, 100);
            }
        }

        /// <summary>
        /// The record is kept and only its State changes to Deleted; if FindFile returns nothing,
        /// nothing is saved.
        /// </summary>
        private void fswFile_Deleted(object sender, FileSystemEventArgs e)
        {
            CatalogizWrapper cn = ScanModel.GetCatalogizForPath(e.FullPath, true);
            if (cn != null)
            {
                LogHelper.AddLog(eventLog, string.Format("{1} ({0})", e.FullPath, e.ChangeType), LogCode.FileDeleted, EventLogEntryType.Information);
                AsyncHelper.StartAsync(() =>
                {
                    // Looks the file up on this component's Volume, not on cn.GetVolume() as the
                    // create path does.
                    FileInformation fileOld = FileModel.FindFile(Volume, e.FullPath);
                    if (fileOld != null)
                    {
                        fileOld.State = FileState.Deleted;
                        FileModel.SaveFile(fileOld);
                    }
                });
            }
        }

        /// <summary>
        /// The old and new paths are checked separately, so a rename into a catalogue acts as a
        /// create only and a rename out of one as a delete only.
        /// </summary>
        private void fswFile_Renamed(object sender, RenamedEventArgs e)
        {
            CatalogizWrapper cn = ScanModel.GetCatalogizForPath(e.OldFullPath, true);
            if (cn != null)
            {
                LogHelper.AddLog(eventLog, string.Format("{1}->{2} ({0})", e.OldFullPath, e.ChangeType, "delete"), LogCode.FileRenamed, EventLogEntryType.Information);
                // A new FileSystemEventArgs is built from the directory and file name so that its
                // FullPath equals the old path; its ChangeType stays Renamed.
                fswFile_Deleted(
                    sender,
                    new FileSystemEventArgs(e.ChangeType, Path.GetDirectoryName(e.OldFullPath),
                        Path.GetFileName(e.OldFullPath))
                );
            }
            cn = ScanModel.GetCatalogizForPath(e.FullPath, true);
            if (cn != null)
            {
                LogHelper.AddLog(eventLog, string.Format("{1}->{2} ({0})", e.FullPath, e.ChangeType, "create"), LogCode.FileRenamed, EventLogEntryType.Information);
                fswFile_Created(
                    sender,
                    new FileSystemEventArgs(e.ChangeType, Path.GetDirectoryName(e.FullPath),
                        Path.GetFileName(e.FullPath))
                );
            }
        }

        /// <summary>
        /// Follows the same steps as fswFile_Created, saving the file again after any last write or
        /// access change.
        /// </summary>
        private void fswLastWrite_Changed(object sender, FileSystemEventArgs e)
        {
            CatalogizWrapper cn = ScanModel.GetCatalogizForPath(e.FullPath, true);
            if (cn != null)
            {
                LogHelper.AddLog(eventLog, string.Format("{1} ({0})", e.FullPath, e.ChangeType), LogCode.FileCreated, EventLogEntryType.Information);
                AsyncHelper.StartAsync(() =>
                {
                    if (cn.IsValid())
                    {
                        var s = new FileSaver(cn.GetVolume(), true);
                        s.SaveOneFile(e.FullPath);
                    }
                }, 100);
            }
        }

        #region dir
        /// <summary>
        /// Schedules no scan directly; it only passes the entity to ScanModel.SetNeedScan.
        /// </summary>
        private void fswDirectory_Created(object sender, FileSystemEventArgs e)
        {
            CatalogizWrapper cn = ScanModel.GetCatalogizForPath(e.FullPath, false);
            if (cn != null)
            {
                LogHelper.AddLog(eventLog, string.Format("{1} ({0})", e.FullPath, e.ChangeType), LogCode.DirectoryCreated, EventLogEntryType.Information);
                ScanModel.SetNeedScan(cn.Entity);
            }
        }

        /// <summary>
        /// Only logs the event; nothing is done here to the files under the removed directory.
        /// </summary>
        private void fswDirectory_Deleted(object sender, FileSystemEventArgs e)
        {
            CatalogizWrapper cn = ScanModel.GetCatalogizForPath(e.FullPath, false);
            if (cn != null)
            {
                LogHelper.AddLog(eventLog, string.Format("{1} ({0})", e.FullPath, e.ChangeType), LogCode.DirectoryDeleted, EventLogEntryType.Information);
            }
        }

        /// <summary>
        /// Both paths are looked up before logging, and only the new location's entity is flagged
        /// for a scan.
        /// </summary>
        private void fswDirectory_Renamed(object sender, RenamedEventArgs e)
        {
            CatalogizWrapper cnOld = ScanModel.GetCatalogizForPath(e.OldFullPath, false);
            CatalogizWrapper cn = ScanModel.GetCatalogizForPath(e.FullPath, false);
            if (cnOld != null)
            {
                LogHelper.AddLog(eventLog, string.Format("{1}-{2} ({0})", e.OldFullPath, e.ChangeType, "delete"), LogCode.DirectoryRenamed, EventLogEntryType.Information);
            }
            if (cn != null)
            {
                LogHelper.AddLog(eventLog, string.Format("{1}-{2} ({0})", e.OldFullPath, e.ChangeType, "scan"), LogCode.DirectoryRenamed, EventLogEntryType.Information);
                ScanModel.SetNeedScan(cn.Entity);
            }
        }
        #endregion

        #endregion
        #endregion
    }
}
