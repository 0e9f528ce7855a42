/*
 * Decides whether a cached ICacheData item has expired by adding its type's lifetime to its
 * creation time and comparing the sum with the local clock; each runtime type's lifetime is looked
 * up once and then kept.
 */
using System;
using System.Collections.Concurrent;
using Misarel.Utils;

namespace Misarel.Entities.Base
{
  static class CacheHelper
  {
    private static TimeSpan GetLifeTime<T>(this T data) where T : ICacheData
    {
      // Keyed by runtime type rather than T, so every class is read for its own CacheAttribute; a
      // class without one gets a lifetime of 100 days.
      return _typeLife.GetOrAdd(data.GetType(), new Func<Type, TimeSpan>(t =>
      {
        var attr = ReflectionHelper.GetAttribute<CacheAttribute>(t, true);
        return attr != null ? attr.LifeTime : new TimeSpan(100, 0, 0, 0);
      }));
    }
    public static bool IsExpired<T>(this T data) where T : ICacheData
    {
      return DateTime.Now > data.CacheCreateTime + data.GetLifeTime();
    }
    private static ConcurrentDictionary<Type, TimeSpan> _typeLife = new ConcurrentDictionary<Type, TimeSpan>();
  }
}
