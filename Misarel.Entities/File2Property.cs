/*
 * Links one file to one property description and holds that property's value as text.
 * CreateFile2Property builds the row from a ShellProperty, copying both ids and converting the
 * value through its description.
 */
using System;

using SQLite;

using Misarel.Entities.Base;

namespace Misarel.Entities
{
  public class File2Property : FiscalEntity
  {
    private int _fileId;
    private int _propertyDescId;
    private string _value;

    /// <summary>
    /// Together with PropertyDescId this forms a composite key, and deleting either referenced row
    /// cascades here.
    /// </summary>
    [PrimaryKey, ForeignKey("FK_file", typeof(FileInformation),
      onDelete: ForeignKeyAttribute.Action.Cascade)]
    public int FileId
    {
      get { return _fileId; }
      protected set { _fileId = value; }
    }

    [ForeignKey("FK_property_name", typeof(PropertyDescription),
      onDelete: ForeignKeyAttribute.Action.Cascade), PrimaryKey]
    public int PropertyDescId
    {
      get { return _propertyDescId; }
      protected set { _propertyDescId = value; }
    }

    [DbNull(true), DbCollation(DbCollationAttribute.Collation.NoCase)]
    public string Value
    {
      get { return _value; }
      protected set { _value = value; }
    }

    [DbCollation(DbCollationAttribute.Collation.NoCase)]
    public string ValueUpper
    {
      // Null Value yields "", and both "  abc " and "abc" yield "ABC".
      get { return (Value ?? "").Trim().ToUpper(); }
      protected set { }
    }

    public static File2Property CreateFile2Property(ShellProperty sProperty)
    {
      if (sProperty == null) throw new ArgumentNullException("sProperty");
      // Validate is called before FileInformation and PropertyDescription are read below.
      sProperty.Validate();
      return new File2Property()
      {
        FileId = sProperty.FileInformation.Id,
        PropertyDescId = sProperty.PropertyDescription.Id,
        Value = sProperty.PropertyDescription.ValueToString(sProperty.Value)
      };
    }
  }
}
