namespace Misarel.Service
{
    partial class FileScanService
    {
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
            this.components = new System.ComponentModel.Container();
            this.volumeReader = new Misarel.Model.VolumeReader( this.components );
            this.eventLog = new System.Diagnostics.EventLog();
            this.scanCatalogizComponent = new Misarel.Service.Scan.ScanCatalogizComponent( this.components );
            ( (System.ComponentModel.ISupportInitialize)( this.eventLog ) ).BeginInit();
            this.volumeReader.VolumsChanged += new System.EventHandler( this.volumeReader_VolumsChanged );
            this.AutoLog = false;
            ( (System.ComponentModel.ISupportInitialize)( this.eventLog ) ).EndInit();
        }
    }
}
