/*
 * Runs catalogue scans one at a time from a System.Timers.Timer. Each tick stops the timer, asks
 * ScanModel for the next catalogue, and runs its scanner only when ScanOk allows it. The timer
 * starts again afterwards unless Dispose has set the stop flag.
 */
using System.ComponentModel;
using System.Timers;
using Misarel.Entities;
using Misarel.Model.Classes;

using Misarel.Model.Scanner;
using Misarel.Utils;


namespace Misarel.Service.Scan
{
    public class ScanCatalogizComponent : Component
    {
        /// <summary>
        /// Set by Dispose; checked before a scan begins and again before the timer is restarted.
        /// </summary>
        private bool _stop;

        private Timer scanTimer;

        private IContainer components = null;

        #region Constructors

        public ScanCatalogizComponent()
            : this(null)
        {
        }

        public ScanCatalogizComponent(IContainer container)
        {
            if (container != null) container.Add(this);

            InitializeComponent();
        }


        #endregion

        #region event generators

        private void scanTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            StartNewScan();
        }

        private void StartNewScan()
        {
            // Stopping first keeps a long scan from overlapping the next tick, so with an interval
            // of 100000 ms the next tick comes about 100 seconds after this scan ends.
            scanTimer.Stop();
            if (_stop)
                return;
            try
            {
                var cn = ScanModel.GetNextScan();
                if (cn != null && cn.ScanOk())
                {
                    AbstractScanner s = AbstractScanner.CreateScanner(cn.Entity);
                    s.StartScan();
                }

            }
            catch (System.Exception ex)
            {
                // The error is logged; the timer still starts again below.
                ex.AddLog(LogCode.Error);
            }
            finally
            {
                // Runs after an exception as well, so one failed scan does not end the polling.
                if (!_stop) scanTimer.Start();
            }
        }

        #endregion

        #region work event

        #region IDispose

        protected override void Dispose(bool disposing)
        {
            // Only sets the flag; a scan already running still finishes, but the timer is not
            // started again.
            _stop = true;

            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        #endregion

        private void InitializeComponent()
        {
            scanTimer = new Timer();
            ((ISupportInitialize)scanTimer).BeginInit();
            // 
            // scanTimer
            // 
            scanTimer.Enabled = true;
            scanTimer.Interval = 100000D;
            scanTimer.Elapsed += new ElapsedEventHandler(scanTimer_Elapsed);
            ((ISupportInitialize)scanTimer).EndInit();
        }

        #endregion
    }
}
