using System.ServiceProcess;
using System.Threading.Tasks;

namespace IxroTix
{
    /// <summary>
    /// The update service: on start it downloads the installer, checks the version and uploads the logs.
    /// </summary>
    public class UpdateService : ServiceBase
    {
        public UpdateService()
        {
            ServiceName = "IxroTix";
        }

        protected override void OnStart(string[] args)
        {
            Task.Run(() => ProcessUpdate.BeginProcessAsync());
        }
    }
}
