using System;
using System.Collections.Generic;
using System.Linq;
using Misarel.Entities.Base;

namespace Misarel.Entities
{
  public static class EntityHelper
  {
    /// <summary>
    /// Returns each Id once, or an empty array for null input; entities with Ids 3, 5 and 3 give
    /// two Ids, 3 and 5.
    /// </summary>
    public static K[] GetIds<T, K>(this T[] entities) where T : KeyEntity<K> where K : IEquatable<K>
    {
      if (entities == null) return new K[0];
      return entities.Select(e => e.Id).Distinct().ToArray();
    }

    /// <summary>
    /// Fixes K as int, since C# cannot infer K from the constraint on T.
    /// </summary>
    public static int[] GetIds<T>(this T[] entities) where T : KeyIntEntity
    {
      return GetIds<T, int>(entities);
    }

    public static IEnumerable<T> ToEnumerable<T>(this T item) where T : KeyEntity
    {
      return new[] { item };
    }
  }
}
