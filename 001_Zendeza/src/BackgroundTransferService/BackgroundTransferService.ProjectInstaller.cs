/*
 * Installer, found through RunInstaller, that registers this process with the service control
 * manager as an automatically started service.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace BackgroundTransferService
{
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private IContainer _components;
        private ServiceProcessInstaller _serviceProcessInstaller;
        private ServiceInstaller _serviceInstaller;

        public ProjectInstaller()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _components != null)
            {
                _components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// ServiceName here must equal the ServiceName set in BackgroundTransferService, or the
        /// installed service will not match the ServiceBase that Program runs.
        /// </summary>
        private void InitializeComponent()
        {
            _serviceProcessInstaller = new ServiceProcessInstaller();
            _serviceInstaller = new ServiceInstaller();
            _serviceProcessInstaller.Password = null;
            _serviceProcessInstaller.Username = null;
            _serviceInstaller.Description = "Background transfer service for Zendeza exams";
            _serviceInstaller.DisplayName = "ZendeZa Background Transfer Service";
            _serviceInstaller.ServiceName = "BackgroundTransferService";
            _serviceInstaller.StartType = ServiceStartMode.Automatic;
            Installers.AddRange(new Installer[] { _serviceProcessInstaller, _serviceInstaller });
        }
    }
}
