using System.ServiceProcess;

namespace TellaTra
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            // Runs as a Windows service; starting the exe directly without the service control
            // manager fails.
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] { new svcSPOCRService() };
            ServiceBase.Run(ServicesToRun);
        }
    }
}
