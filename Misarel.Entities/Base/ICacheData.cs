/*
 * Declares cached data that records its creation time and reports expiry.
 */
using System;

namespace Misarel.Entities.Base
{
  public interface ICacheData
  {
    DateTime CacheCreateTime { get; set; }
    bool IsExpired();
  }
}
