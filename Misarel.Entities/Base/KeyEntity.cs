/*
 * Gives entities an identity and cache bookkeeping: KeyEntity records when its instance entered
 * the cache and passes expiry to CacheHelper, KeyEntity<K> adds the database Id and Id-based
 * equality, and KeyIntEntity treats non-positive Ids as unsaved.
 */
using System;

namespace Misarel.Entities.Base
{
  public abstract class KeyEntity : FiscalEntity, ICacheData
  {
    public abstract bool IsNew { get; }

    DateTime ICacheData.CacheCreateTime
    {
      get
      {
        return _cashCreateTime;
      }
      set
      {
        _cashCreateTime = value;
      }
    }

    bool ICacheData.IsExpired()
    {
      return IsExpiredInner();
    }

    /// <summary>
    /// Subclasses override this to change expiry; the default uses the lifetime from the type's
    /// CacheAttribute.
    /// </summary>
    protected virtual bool IsExpiredInner()
    {
      return CacheHelper.IsExpired(this);
    }

    /// <summary>
    /// Starts at construction time, so a fresh instance counts as just cached until the setter
    /// changes it.
    /// </summary>
    private DateTime _cashCreateTime = DateTime.Now;
  }

  public abstract class KeyEntity<K> : KeyEntity where K : IEquatable<K>
  {
    [SQLite.PrimaryKey]
    [SQLite.AutoIncrement]
    public K Id { get; protected set; }

    /// <summary>
    /// Takes the other entity's Id, so saving this one updates that record.
    /// </summary>
    public void SetId(KeyEntity<K> entity)
    {
      Id = entity.Id;
    }

    public override int GetHashCode()
    {
      return Id.GetHashCode();
    }
    public override bool Equals(object obj)
    {
      if (ReferenceEquals(this, obj)) return true;
      var o = obj as KeyEntity<K>;
      // An unsaved entity equals only itself, even when another has the same Id and type; two new
      // items that both have Id 0 are unequal.
      return
        o != null &&
        o.GetType() == GetType() && o.Id.Equals(Id) &&
        !IsNew;
    }
    public static bool operator ==(KeyEntity<K> e1, KeyEntity<K> e2)
    {
      if ((object)e1 == null) return (object)e2 == null;
      return e1.Equals(e2);
    }
    public static bool operator !=(KeyEntity<K> e1, KeyEntity<K> e2)
    {
      return !(e1 == e2);
    }
  }

  public abstract class KeyIntEntity : KeyEntity<int>
  {
    public override bool IsNew
    {
      get
      {
        return Id <= 0;
      }
    }
  }
}
