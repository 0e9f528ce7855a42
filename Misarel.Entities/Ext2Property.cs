/*
 * Links a file extension to a property description through a two-column primary key, so each pair
 * appears once.
 */
using System;
using SQLite;

namespace Misarel.Entities
{
  /// <summary>
  /// Связываем описание расширения и описание свойства.
  /// </summary>
  public class Ext2Property
  {
    private string _ext;
    private int _propertyDescId;

    [PrimaryKey, DbMaxLength(10)]
    public string Ext
    {
      get { return _ext; }
      set { _ext = value; }
    }
    /// <summary>
    /// The foreign key to PropertyDescription carries Cascade and then Restrict as its two actions.
    /// </summary>
    [PrimaryKey, ForeignKey("FK_property_name", typeof(PropertyDescription), ForeignKeyAttribute.Action.Cascade, ForeignKeyAttribute.Action.Restrict)]
    public int PropertyDescId
    {
      get { return _propertyDescId; }
      set { _propertyDescId = value; }
    }
  }
}
