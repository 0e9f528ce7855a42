/*
 * Presents a FileWrapper to the component model as an object whose properties are the file's
 * stored shell properties, named after the file's text. Descriptors are loaded once from the
 * database and reused.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Misarel.DataAccess.Dal;

namespace Misarel.Model.Classes
{
    public class FileTypeWrapper : CustomTypeDescriptor
    {
        private List<FileSystemPropertyDescriptor> _properties;

        public FileWrapper File { get; private set; }

        public FileTypeWrapper(FileWrapper file)
        {
            File = file;
        }

        private IEnumerable<FileSystemPropertyDescriptor> GetBrowsableProperties()
        {
            if (_properties == null)
            {
                using (var dal = new File2PropertyDataContext())
                {
                    // Non-browsable properties are dropped here, so GetProperties never exposes
                    // them; the list is cached for this wrapper's lifetime and is not reloaded.
                    _properties = dal.GetProperties(File.FileInformation).Select(p => new FileSystemPropertyDescriptor(p)).Where(p => p.IsBrowsable).ToList();
                }
            }

            return _properties;
        }

        public override string GetClassName()
        {
            return GetComponentName();
        }

        public override string GetComponentName()
        {
            return File.ToString();
        }

        public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            // The attribute filter is ignored; callers always get the full browsable set.
            return GetProperties();
        }

        public override PropertyDescriptorCollection GetProperties()
        {
            return new PropertyDescriptorCollection(GetBrowsableProperties().Cast<PropertyDescriptor>().ToArray());
        }

        public override string ToString()
        {
            return GetComponentName();
        }
    }
}
