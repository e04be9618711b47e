using System.ServiceProcess;

namespace IxroTix
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[]
            {
                new UpdateService()
            };
            // Blocks until the service stops. The service control manager must start this process.
            ServiceBase.Run(ServicesToRun);
        }
    }
}
