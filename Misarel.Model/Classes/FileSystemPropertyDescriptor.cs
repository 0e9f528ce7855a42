/*
 * Adapts one ShellProperty to a PropertyDescriptor so component-model consumers such as property
 * grids can show and edit it; FileTypeWrapper builds one per browsable property. Name, category,
 * display name and flags all come from the property's description.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Misarel.Entities;

namespace Misarel.Model.Classes
{
    internal class FileSystemPropertyDescriptor : PropertyDescriptor
    {
        private readonly ShellProperty _property;

        public FileSystemPropertyDescriptor(ShellProperty property)
            : base(property.PropertyDescription.PropertyName, CreateAttributes(property))
        {
            _property = property;
        }

        /// <summary>
        /// The same description values are also exposed through the overrides below, so
        /// attribute-based and property-based readers agree.
        /// </summary>
        private static Attribute[] CreateAttributes(ShellProperty property)
        {
            var atts = new List<Attribute>();
            PropertyDescription desc = property.PropertyDescription;
            atts.Add(desc.IsBrowsable ? BrowsableAttribute.Yes : BrowsableAttribute.No);
            atts.Add(desc.IsReadOnly ? ReadOnlyAttribute.Yes : ReadOnlyAttribute.No);
            atts.Add(new CategoryAttribute(desc.Category));
            atts.Add(new DisplayNameAttribute(desc.Display));
            return atts.ToArray();
        }

        public override string Category { get { return _property.PropertyDescription.Category; } }

        public override string DisplayName { get { return _property.PropertyDescription.Display; } }

        public override bool IsBrowsable { get { return _property.PropertyDescription.IsBrowsable; } }

        public override string Name { get { return _property.PropertyDescription.PropertyName; } }

        public override bool SupportsChangeEvents
        {
            get { return true; }
        }

        public override bool CanResetValue(object component)
        {
            return false;
        }

        public override Type ComponentType { get { return typeof(FileTypeWrapper); } }

        /// <summary>
        /// The component argument is ignored: each descriptor reads and writes its own
        /// ShellProperty instance.
        /// </summary>
        public override object GetValue(object component)
        {
            return _property.Value;
        }

        public override bool IsReadOnly
        {
            get { return _property.PropertyDescription.IsReadOnly; }
        }

        public override bool IsLocalizable
        {
            get { return true; }
        }

        public override Type PropertyType { get { return _property.PropertyDescription.GetNullableType(); } }

        public override void ResetValue(object component)
        {
            // Reset writes null through SetValue, so a read-only property stays unchanged.
            SetValue(component, null);
        }

        public override void SetValue(object component, object value)
        {
            if (IsReadOnly)
                return;
            
            // This compares object references, so a value equal to the current one but held in a
            // different boxed instance still gets assigned and raises ValueChanged.
            if (_property.Value == value)
                return;

            _property.Value = value;
            // Notifies handlers registered for this component so bound views refresh.
            OnValueChanged(component, EventArgs.Empty);
        }

        public override bool ShouldSerializeValue(object component)
        {
            // Designer serialization never persists these values.
            return false;
        }

        public override string ToString()
        {
            return DisplayName;
        }
    }
}
