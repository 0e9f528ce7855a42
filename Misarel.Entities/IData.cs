/*
 * Declares data identified by a unique name string.
 */
namespace Misarel.Entities
{
  public interface IData
  {
    string UniqName { get; }
  }
}
