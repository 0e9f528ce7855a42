/*
 * Stores an event's name, optional bitmap and date as a persisted entity, and derives an
 * uppercased name column that a unique index keys on.
 */
using System;

using SQLite;

using Misarel.Entities.Base;

namespace Misarel.Entities
{
  public class EventInformation : KeyIntEntity, IEquatable<EventInformation>
  {
    private string _name;
    private byte[] _bitmap;
    private DateTime _date;

    [DbMaxLength(100)]
    public string Name
    {
      get { return _name; }
      set { _name = value; }
    }

    [DbMaxLength(100), DbCollation(DbCollationAttribute.Collation.Binary), DbIndex("UX_EventName", unique: true)]
    public string NameUpper
    {
      get
      {
        if (String.IsNullOrWhiteSpace(Name)) return "";
        // Reading this property trims Name in place, so " Party " becomes "Party" and the column
        // holds "PARTY"; Equals reads it too, so comparing also trims both names.
        Name = Name.Trim();
        return Name.ToUpper();
      }
      // The empty setter discards any assigned value, so the column always reflects Name.
      private set { }
    }

    [DbNull(true)]
    public byte[] Bitmap
    {
      get { return _bitmap; }
      set { _bitmap = value; }
    }

    public DateTime Date
    {
      get { return _date; }
      set { _date = value; }
    }

    public bool Equals(EventInformation other)
    {
      return other != null && String.Equals(other.NameUpper, NameUpper, StringComparison.InvariantCultureIgnoreCase);
    }
  }
}
