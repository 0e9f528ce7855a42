/*
 * Enum member names match WMI class names for disks, partitions, drives and instance change
 * events.
 */
namespace Misarel.Utils.Wmi
{
   public enum ClassName{
       Win32_LogicalDisk,
       Win32_LogicalDiskToPartition,
       Win32_DiskDriveToDiskPartition,
       Win32_DiskPartition,
       Win32_DiskDrive,
       Win32_CDROMDrive,
    }

   public enum EventClassName
   {
       InstanceModificationEvent,
       InstanceCreationEvent,
       InstanceDeletionEvent,
   }
}
