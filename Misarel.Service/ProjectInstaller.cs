/*
 * Registers the service to run as LocalSystem with delayed automatic start, under the name shared
 * with FileScanService. Constructing the installer deletes any event log of that name. After
 * commit it cleans the database, sets access on the database file and starts the service.
 */
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.ServiceProcess;
using Misarel.Model;
using Misarel.Model.Security;
using Misarel.Utils;


namespace Misarel.Service
{
    [RunInstaller( true )]
    public partial class ProjectInstaller: Installer
    {
        public ProjectInstaller()
        {
            InitializeComponent();

            // These override the designer's names with the constant, so the installed name matches
            // the name the service sets at runtime.
            indicktServiceInstaller.ServiceName = FileScanService.SERVICE_NAME;
            indicktServiceInstaller.DisplayName = FileScanService.SERVICE_NAME;

            DeleteEventLog();
        }

        private void DeleteEventLog()
        {
            if ( EventLog.Exists( FileScanService.SERVICE_NAME ) )
            {
                EventLog.Delete( FileScanService.SERVICE_NAME );
            }
        }

        protected override void OnCommitted(IDictionary savedState)
        {
            base.OnCommitted( savedState );

            try
            {
                var cleaner = new DbCleaner();
                cleaner.Run();

                var control = new DbFileAccessControl();
                control.SetAccessToDbFile();

                using (var sc = new ServiceController(indicktServiceInstaller.ServiceName))
                {
                    sc.Start();
                }

            }
            catch ( System.Exception ex )
            {
                LogHelper.AddLog( ex, LogCode.FileScanServiceInstaller_OnCommitted );
                // Rethrowing after logging makes the commit step fail instead of completing
                // silently.
                throw;
            }
        }
    }
}
