using System.ServiceProcess;

namespace LanreNex {
    static class Program {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main() {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] 
			{ 
				new PDFSpoolerService() 
			};
            // Hands control to the service control manager, which calls OnStart and OnStop; it
            // does not return until the service stops.
            ServiceBase.Run(ServicesToRun);
        }
    }
}
