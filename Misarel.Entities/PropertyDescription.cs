/*
 * Describes one shell property and stores it as a row: its format and property IDs, canonical
 * name, display name, type flags and value type. The value type is saved as a type-name string. In
 * memory it is held as a non-nullable System.Type. The rest of the class works from the canonical
 * name and the value type. It derives a display label, a category and a short property name from
 * the dot-separated canonical name. It also converts property values to and from invariant-culture
 * strings, which ShellProperty uses to render values.
 */
using Misarel.Entities.Base;
using Microsoft.WindowsAPICodePack.Shell.PropertySystem;
using SQLite;
using System;
using System.Globalization;
using System.Linq;

namespace Misarel.Entities
{
    [Cache(1000)]
    public class PropertyDescription : KeyIntEntity, IData
    {
        /// <summary>
        /// Never holds a Nullable&lt;T&gt;; the ValueType setter unwraps it first.
        /// </summary>
        private Type _valueType;

        #region Sql Properties
        /// <summary>
        /// The Format ID (FMTID)
        /// </summary>
        public Guid FormatId { get; set; }

        /// <summary>
        /// The Property ID
        /// </summary>
        public int PropertyId { get; set; }

        /// <summary>
        /// Stored form of ValueType, e.g. "System.Int32" or "System.String[]". Setting it resolves
        /// the text back to a Type through Type.GetType.
        /// </summary>
        [DbMaxLength(50)]
        public String ValueTypeString
        {
            get { return ValueType.ToString(); }
            protected set { ValueType = Type.GetType(value); }
        }

        [DbIndex("UX_CanonicalName"), DbMaxLength(50)]
        public String CanonicalName { get; set; }

        [DbNull, DbMaxLength(50)]
        public String Name { get; set; }

        public PropertyTypeOptions TypeFlags { get; set; }
        #endregion Sql Properties

        #region Lat properties
        /// <summary>
        /// From TypeFlags.
        /// If true, the value should be read-only
        /// </summary>
        public bool IsReadOnly
        {
            // True only when the IsInnate bit is set, whatever other flags are present.
            get { return (TypeFlags & PropertyTypeOptions.IsInnate) == PropertyTypeOptions.IsInnate; }
        }

        /// <summary>
        /// From TypeFlags.
        /// If true, the value should be displayed
        /// </summary>
        public bool IsBrowsable
        {
            get { return (TypeFlags & PropertyTypeOptions.IsViewable) == PropertyTypeOptions.IsViewable; }
        }

        public String Display
        {
            get
            {
                // Falls back to CanonicalName when Name is null, empty or whitespace.
                if (String.IsNullOrWhiteSpace(Name))
                    return CanonicalName;
                else
                    return Name;
            }
        }

        private String[] GetCanonicalNames()
        {
            // A null name gives no segments, so Category and PropertyName return null.
            if (CanonicalName == null)
                return new String[0];
            else
                return CanonicalName.Split(new Char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
        }

        public String Category
        {
            // Second-to-last segment: "System.Photo.CameraModel" reverses to CameraModel, Photo,
            // System; Take(2) keeps CameraModel, Photo; the last of those is "Photo". A
            // one-segment name returns that segment.
            get { return GetCanonicalNames().Reverse().Take(2).LastOrDefault(); }
        }

        public String PropertyName
        {
            // Last segment, e.g. "CameraModel" for "System.Photo.CameraModel".
            get { return GetCanonicalNames().Reverse().FirstOrDefault(); }
        }

        /// <summary>
        /// Type of the value that this property holds.
        /// Converts a string stored by inderlying property into System.Type.
        /// </summary>
        [DbIgnore]
        public Type ValueType
        {
            get { return _valueType; }
            set
            {
                // Unwraps nullables, so assigning int? stores int; GetNullableType wraps it again
                // when needed.
                _valueType = Nullable.GetUnderlyingType(value) ?? value;
            }
        }

        public Type GetNullableType()
        {
            // Value types become Nullable<T> (int gives int?), while reference types such as
            // String[] are returned unchanged.
            if (ValueType.IsValueType)
                return typeof(Nullable<>).MakeGenericType(ValueType);
            else
                return ValueType;
        }

        public TypeCode ValueTypeCode
        {
            get { return Type.GetTypeCode(ValueType); }
        }

        String IData.UniqName { get { return CanonicalName; } }

        public static String ValueToString(object value, Type valueType)
        {
            // Null input, a non-array value for a String[] type, and whitespace-only results all
            // map to null. String arrays are joined with newlines. Other values use
            // Convert.ChangeType with invariant culture, so 1.5 becomes "1.5", not "1,5".
            if (value == null)
                return null;

            if (valueType == typeof(String[]))
            {
                String[] stringArr = value as String[];
                if (stringArr != null)
                    return String.Join("\n", stringArr);
                else
                    return null;
            }

            String valueStr = (String)Convert.ChangeType(value, typeof(String), CultureInfo.InvariantCulture);
            if (String.IsNullOrWhiteSpace(valueStr))
                return null;

            return valueStr;
        }

        public String ValueToString(object value)
        {
            return ValueToString(value, ValueType);
        }

        /// <summary>
        /// Inverse of ValueToString: blank text gives null. String arrays are split on newlines
        /// with empty lines dropped, so empty elements do not round-trip. Text that cannot be
        /// parsed makes Convert.ChangeType throw.
        /// </summary>
        public object StringToValue(String value)
        {
            if (String.IsNullOrWhiteSpace(value))
                return null;

            if (ValueType == typeof(String[]))
                return value.Split(new Char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);

            return Convert.ChangeType(value, ValueType, CultureInfo.InvariantCulture);
        }
        #endregion Lat properties
    }
}
