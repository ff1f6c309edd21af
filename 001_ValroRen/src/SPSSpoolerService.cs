/*
 * Windows service that hosts SPSSpooler over WCF, opening the host on start and closing it on
 * stop; endpoints come from the application configuration file.
 */
using System.ServiceProcess;
using System.ServiceModel;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using TalvaVio;


namespace ValroRen
{
    public partial class SPSSpoolerService : ServiceBase
    {
        public SPSSpoolerService()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Created anew on each start.
        /// </summary>
        private ServiceHost shost;
        protected override void OnStart(string[] args)
        {
            shost = new ServiceHost(typeof(SPSSpooler));

            shost.Open();
        }

        protected override void OnStop()
        {
            try
            {
                // Errors while closing are ignored so the service can still stop.
                shost.Close();
            }
            catch
            {
            }
        }
    }
}

namespace ValroRen
{
    static class Program
    {
        /// <summary>
        /// Der Haupteinstiegspunkt für die Anwendung.
        /// </summary>
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[]
			{
				new SPSSpoolerService()
			};
            // Blocks while the service control manager runs the service.
            ServiceBase.Run(ServicesToRun);
        }
    }
}
