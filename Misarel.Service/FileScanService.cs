/*
 * Runs as a Windows service that keeps one DriveComponent for each volume that VolumeReader
 * reports, and holds those components in the designer's components container. When the reader
 * raises VolumsChanged, each current volume is added or updated, and then components whose volume
 * is gone are disposed. Disposing a component removes it from the container through c_Disposed.
 * OnStart launches the reader asynchronously, and OnStop stops the reader before it disposes the
 * remaining components.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;
using Misarel.Entities;
using Misarel.Model;
using Misarel.Service.Scan;
using Misarel.Utils;

namespace Misarel.Service
{
    public partial class FileScanService: ServiceBase
    {
        public const string SERVICE_NAME = "Misarel.Service";
        private VolumeReader volumeReader;
        private EventLog eventLog;
        private ScanCatalogizComponent scanCatalogizComponent;
        
        public FileScanService()
        {
            InitializeComponent();
            ServiceName = SERVICE_NAME;
            LogHelper.Source = SERVICE_NAME;
            AutoLog = false;
            FolderModel.FolderSaved += FolderModel_FolderSaved;
        }

        private void FolderModel_FolderSaved( Folder obj )
        {
            LogHelper.AddLog( eventLog, string.Format( "FolderSaved({1} - {0})", FolderModel.GetFolderFullName( obj ), obj.Id), LogCode.CatalogizComponent_FolderModel_FolderSaved);
        }

        protected override void OnStart( string[] args )
        {
            LogHelper.AddLog( eventLog, "Start v" + GetType().Assembly.GetName().Version.ToString(), LogCode.FileScanService_OnStart);
            AsyncHelper.StartAsync( () => volumeReader.Start( true ), 10 );
        }

        protected override void OnStop()
        {
            volumeReader.Stop();
            // ToList takes a snapshot first, because each Dispose runs c_Disposed, which removes
            // the component from the container while it would otherwise still be enumerated.
            GetDriveComponents().ToList().ForEach( c=>c.Dispose() );
            LogHelper.AddLog( eventLog, "Stop v" + GetType().Assembly.GetName().Version.ToString(), LogCode.FileScanService_OnStop );
        }

        private IEnumerable<DriveComponent> GetDriveComponents()
        {
            return components.Components.OfType<DriveComponent>();
        }

        private void AddComponent(Volume volume)
        {
            LogHelper.AddLog( eventLog, string.Format( "AddComponent({0})", volume ), LogCode.FileScanService_AddComponent);
            var existComponent = GetDriveComponents().FirstOrDefault( c=>c.Volume.Equals( volume ) );

            if ( existComponent == null )
            {
                var comp = new DriveComponent( components, volume );
                comp.Disposed += c_Disposed;
                components.Add( comp );
            }
            else if ( !existComponent.Volume.Name.Equals( volume.Name, StringComparison.InvariantCultureIgnoreCase ) )
            {
                // A matching volume whose name differs, ignoring case, replaces the component's
                // Volume. If only the case differs, or the name is the same, nothing changes.
                existComponent.Volume = volume;
            }
        }

        void c_Disposed(object sender, EventArgs e)
        {
            var component = (sender as DriveComponent);
            if (component != null)
            {
                // Unsubscribing before removal leaves no handler on a component that is no longer
                // tracked.
                component.Disposed -= c_Disposed;
                components.Remove( component);
            }
        }

        private void RemoveComponent(ICollection<Volume> existsVolumes)
        {
            LogHelper.AddLog( eventLog, string.Format( "RemoveComponent({0})", existsVolumes), LogCode.FileScanService_RemoveComponent);
            // This also snapshots with ToList because of the removal in c_Disposed. An empty
            // existsVolumes disposes every drive component.
            GetDriveComponents().Where( c=>!existsVolumes.Contains( c.Volume ) ).ToList().ForEach( c=>c.Dispose() );
        }

        private void volumeReader_VolumsChanged(object sender, EventArgs e)
        {
            var existsVolumes = volumeReader.Volums.ToList();
            // Adding runs before removing, so a volume that is still present is never disposed and
            // recreated within the same change.
            existsVolumes.ForEach( AddComponent );
            RemoveComponent( existsVolumes );
        }
    }
}
