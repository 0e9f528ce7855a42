/*
 * Declares a stored file system item that belongs to one volume.
 */
namespace Misarel.Entities
{
  public interface IFileSystemItem
  {
    int VolumeId { get; }
  }
}
