/*
 * Exposes a ShellFile's shell properties to TypeDescriptor-based consumers: FilePropertyHolder
 * builds one read-only FileProperty for each entry of the file's default property collection. Each
 * property is named by the last segment of its canonical name and grouped by the segment before
 * it. Values are read live from the wrapped shell property, and writes are ignored.
 */
using System.ComponentModel;
using System.Linq;
using Microsoft.WindowsAPICodePack.Shell;
using Microsoft.WindowsAPICodePack.Shell.PropertySystem;

namespace Misarel.Entities.Documents
{
  public class FilePropertyHolder : CustomTypeDescriptor
  {
    private ShellFile Shell
    {
      get;
      set;
    }
    public FilePropertyHolder(ShellFile shell)
    {
      Shell = shell;
    }
    public override PropertyDescriptorCollection GetProperties(System.Attribute[] attributes)
    {
      // The attributes filter is not applied; a holder without a ShellFile reports no properties.
      var ps = Shell == null ? new PropertyDescriptor[0] :
        Shell.Properties.DefaultPropertyCollection.Select(
          p => (PropertyDescriptor)new FileProperty(p)).ToArray();
      return new PropertyDescriptorCollection(ps);
    }
  }
  class FileProperty : PropertyDescriptor
  {
    public IShellProperty ShellProperty
    {
      get;
      private set;
    }
    private static string GetName(IShellProperty prop)
    {
      return prop.CanonicalName.Split('.').Last();
    }
    private static string GetCategory(IShellProperty prop)
    {
      var parts = prop.CanonicalName.Split('.');
      // Takes the second-to-last segment, so System.Photo.CameraModel gives Photo; a name without
      // dots gives the whole name.
      return parts.Reverse().Take(2).Last();
    }

    public FileProperty(IShellProperty prop) : base(GetName(prop), new System.Attribute[0])
    {
      this.ShellProperty = prop;
    }
    public override string Category
    {
      get
      {
        return GetCategory(this.ShellProperty);
      }
    }
    private FilePropertyHolder GetComponent(object obj)
    {
      return obj as FilePropertyHolder;
    }
    public override bool CanResetValue(object component)
    {
      return false;
    }
    public override System.Type ComponentType
    {
      get
      {
        return typeof(FilePropertyHolder);
      }
    }
    public override object GetValue(object component)
    {
      // Ignores the component and returns the value of the shell property captured at
      // construction.
      return ShellProperty.ValueAsObject;
    }
    public override bool IsReadOnly
    {
      get
      {
        return true;
      }
    }
    public override System.Type PropertyType
    {
      get
      {
        return ShellProperty.ValueType;
      }
    }
    public override void ResetValue(object component)
    {
    }
    /// <summary>
    /// Does nothing, which matches IsReadOnly.
    /// </summary>
    public override void SetValue(object component, object value)
    {
    }
    public override bool ShouldSerializeValue(object component)
    {
      return false;
    }
  }
}
