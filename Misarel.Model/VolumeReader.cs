/*
 * Keeps a snapshot of the ready drives as stored volumes and refreshes it about every five seconds
 * on a one-shot timer that Read re-arms itself. Start either reads at once, raising VolumsChanged
 * unconditionally, or only arms the timer. Stop and Dispose keep Read from re-arming. Each drive
 * goes through VolumeModel.GetOrAddVolume, so reading also adds new volumes and renames moved
 * ones.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Timers;
using Misarel.Entities;
using Misarel.Utils;

namespace Misarel.Model
{
    /// <summary>
    /// Reads the ready drives as stored volumes, and again on a timer, raising VolumsChanged when a
    /// volume came, went or changed its Name.
    /// </summary>
    public class VolumeReader : Component
    {
        /// <summary>
        /// With AutoReset off, ticks never overlap, because the next one is armed only in Read's
        /// finally block after the work is done.
        /// </summary>
        private readonly Timer _timer = new Timer(5000) { AutoReset = false };
        private volatile bool _stopped;
        private Volume[] _volums = new Volume[0];

        public event EventHandler VolumsChanged;

        public VolumeReader(IContainer container)
        {
            if (container != null) container.Add(this);
            _timer.Elapsed += (s, e) => Read(false);
        }

        public IEnumerable<Volume> Volums
        {
            get { return _volums; }
        }

        public void Start(bool read)
        {
            _stopped = false;
            if (read)
                Read(true);
            else
                _timer.Start();
        }

        public void Stop()
        {
            _stopped = true;
            _timer.Stop();
        }

        private void Read(bool raise)
        {
            try
            {
                var volums = DriveInfo.GetDrives().Where(d => d.IsReady)
                    .Select(d => VolumeModel.GetOrAddVolume(new Volume(d.RootDirectory.FullName))).ToArray();
                // Volumes are compared as sorted Id+Name strings, so drive order does not matter.
                // For example, volume 3 moving from D:\ to E:\ turns key 3D:\ into 3E:\ and raises
                // the event.
                raise |= !volums.Select(v => v.Id + v.Name).OrderBy(k => k).SequenceEqual(_volums.Select(v => v.Id + v.Name).OrderBy(k => k));
                _volums = volums;
                if (raise)
                    VolumsChanged.Raise(this);
            }
            finally
            {
                // This runs even when reading throws, so one failed read does not end polling;
                // only a Stop call does.
                if (!_stopped) _timer.Start();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Stop();
                _timer.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
