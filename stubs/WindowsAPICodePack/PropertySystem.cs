// Stand-in for the Windows shell's property system (Microsoft.WindowsAPICodePack.Shell.PropertySystem):
// only the members that Misarel calls.
using System;

namespace Microsoft.WindowsAPICodePack.Shell.PropertySystem
{
    public interface IShellProperty
    {
        string CanonicalName { get; }
        PropertyKey PropertyKey { get; }
        ShellPropertyDescription Description { get; }
        object ValueAsObject { get; }
        Type ValueType { get; }
    }

    public struct PropertyKey
    {
        public PropertyKey(Guid formatId, int propertyId) : this()
        {
            FormatId = formatId;
            PropertyId = propertyId;
        }

        public Guid FormatId { get; private set; }
        public int PropertyId { get; private set; }
    }

    [Flags]
    public enum PropertyTypeOptions
    {
        None = 0,
        IsInnate = 0x200,
        IsViewable = 0x800,
    }

    public class ShellPropertyDescription
    {
        internal ShellPropertyDescription(Type valueType, string displayName, PropertyTypeOptions typeFlags)
        {
            ValueType = valueType;
            DisplayName = displayName;
            TypeFlags = typeFlags;
        }

        public Type ValueType { get; private set; }
        public string DisplayName { get; private set; }
        public PropertyTypeOptions TypeFlags { get; private set; }
    }

    internal class FileSystemProperty : IShellProperty
    {
        internal FileSystemProperty(string canonicalName, PropertyKey key, string displayName, object value, PropertyTypeOptions flags)
        {
            CanonicalName = canonicalName;
            PropertyKey = key;
            ValueAsObject = value;
            Description = new ShellPropertyDescription(ValueType, displayName, flags);
        }

        public string CanonicalName { get; private set; }
        public PropertyKey PropertyKey { get; private set; }
        public ShellPropertyDescription Description { get; private set; }
        public object ValueAsObject { get; private set; }
        /// <summary>
        /// In this stub the type is read from the stored value, so a null value throws, here and in
        /// the constructor. The shell library instead gives the type declared in the property's
        /// description.
        /// </summary>
        public Type ValueType { get { return ValueAsObject.GetType(); } }
    }
}
