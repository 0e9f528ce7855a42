namespace Misarel.Service
{
    partial class ProjectInstaller
    {
        private System.ServiceProcess.ServiceProcessInstaller serviceProcessInstaller;
        private System.ServiceProcess.ServiceInstaller indicktServiceInstaller;
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose( bool disposing )
        {
            if ( disposing && components != null )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        private void InitializeComponent()
        {
            this.serviceProcessInstaller = new System.ServiceProcess.ServiceProcessInstaller();
            this.indicktServiceInstaller = new System.ServiceProcess.ServiceInstaller();
            this.serviceProcessInstaller.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
            this.serviceProcessInstaller.Password = null;
            this.serviceProcessInstaller.Username = null;
            this.indicktServiceInstaller.DelayedAutoStart = true;
            this.indicktServiceInstaller.Description = "Каталогизирует документы";
            this.indicktServiceInstaller.DisplayName = "Misarel.Service";
            this.indicktServiceInstaller.ServiceName = "Misarel.Service";
            this.indicktServiceInstaller.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
            this.Installers.AddRange( new System.Configuration.Install.Installer[] {
                this.serviceProcessInstaller,
                this.indicktServiceInstaller } );
        }
    }
}
