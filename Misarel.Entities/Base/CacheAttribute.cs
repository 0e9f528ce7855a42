/*
 * Marks an entity class with how long its cached instances stay valid, given in milliseconds and
 * held as a TimeSpan.
 */
using System;

namespace Misarel.Entities.Base
{
  [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
  public class CacheAttribute : Attribute
  {
    public TimeSpan LifeTime
    {
      get;
      private set;
    }
    public CacheAttribute(int miliseconds)
    {
      LifeTime = TimeSpan.FromMilliseconds(miliseconds);
    }
  }
}
