/*
 * Sets the log level to Trace, then hands a single FileScanService to the Windows service
 * controller.
 */
using System.Linq;
using System.ServiceProcess;
using Misarel.Utils;

namespace Misarel.Service
{
    public class Program
    {
        static void Main()
        {
            LogHelper.Level = LogLevel.Trace;
            var p = new Program();
            p.Run();
        }

        /// <summary>
        /// Kept as a field so that Stop can reach the services that Run started.
        /// </summary>
        ServiceBase[] ServicesToRun = new ServiceBase[] { };

        public void Run()
        {
            ServicesToRun = new ServiceBase[]
            {
                new FileScanService(),
            };
            // ServiceBase.Run blocks until the service controller stops the services.
            ServiceBase.Run(ServicesToRun);
            
        }

        public void Stop()
        {
            ServicesToRun.ToList().ForEach(s => s.Stop());
        }
    }
}
