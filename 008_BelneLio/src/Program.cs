using System.ServiceProcess;
using System.ServiceModel;
using BelneLio;

namespace BelneLio
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            
            // ServiceBase.Run expects the service control manager, so this is not meant to be
            // launched directly.
            ServiceBase[] ServicesToRun = new ServiceBase[] { new OCRService() };
            ServiceBase.Run(ServicesToRun);
        }
    }
}
