/*
 * Derives from a class and its attributes everything the connection needs to store it: table and
 * view names, columns, keys, indexes, foreign keys, and the SQL to create and query the table. It
 * also converts values both ways between .NET types and SQLite's stored forms: ToDb for
 * parameters, and FromDb for values read back, which Column.SetValue applies through the declared
 * setter. Foreign keys fetch the referenced type's mapping through Mapping.Instance, and that
 * mapping must have exactly one primary key.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Misarel.Orm.Sql;
using Misarel.Utils;

namespace SQLite
{
    /// <summary>
    /// A table of a class: its name, its columns (public properties with a getter and a setter,
    /// less DbIgnore), its DbExpression columns and its primary key.
    /// </summary>
    public class TableMapping
    {
        /// <summary>
        /// The fixed width and seven fraction digits make stored text sort like the times
        /// themselves and keep full tick precision. FromDb also accepts shorter forms.
        /// </summary>
        private const string DateFormat = "yyyy-MM-dd HH:mm:ss.fffffff";

        public TableMapping(Type type)
        {
            var table = ReflectionHelper.GetAttribute<DbTableAttribute>(type, true);
            // Without a DbTable name, the table is named after the class.
            TableName = table != null && !string.IsNullOrEmpty(table.Name) ? table.Name : type.Name;
            // A view name changes only where select reads from; insert, update, delete and create
            // use TableName.
            SelectSource = table != null && !string.IsNullOrEmpty(table.ViewName) ? table.ViewName : TableName;
            Temporary = table != null && table.Temporary;
            // A property with any setter counts, even a protected one, as FileInformation's
            // NameUpper shows.
            var properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.CanWrite).ToArray();
            // DbIgnore keeps a property out of Columns but not out of Expressions, so an ignored
            // property with DbExpression is still read as a computed column.
            Columns = properties.Where(p => ReflectionHelper.GetAttribute<DbIgnoreAttribute>(p, true) == null).Select(p => new Column(p, null)).ToArray();
            Expressions = properties
                .Select(p => new { Property = p, Attribute = ReflectionHelper.GetAttribute<DbExpressionAttribute>(p, true) })
                .Where(x => x.Attribute != null)
                .Select(x => new Column(x.Property, x.Attribute.Expression)).ToArray();
            PrimaryKeys = Columns.Where(c => c.IsPrimaryKey).ToArray();
        }

        public string TableName { get; private set; }
        internal string SelectSource { get; private set; }
        internal bool Temporary { get; private set; }
        internal Column[] Columns { get; private set; }
        internal Column[] Expressions { get; private set; }
        internal Column[] PrimaryKeys { get; private set; }

        internal Column AutoIncrement
        {
            // This is the first [AutoIncrement] column. Insert leaves it out while it is 0, and
            // GetDefinition declares it as the inline primary key.
            get { return Columns.FirstOrDefault(c => c.IsAutoIncrement); }
        }

        internal Column FindColumn(string name)
        {
            // Both the column name and the property name match, ignoring case. Columns are
            // searched before Expressions, and the first match wins.
            return Columns.Concat(Expressions).FirstOrDefault(c =>
                string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(c.Property.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        internal static string Quote(string name)
        {
            // Square brackets allow names that are SQL keywords or contain spaces.
            return "[" + name + "]";
        }

        /// <summary>
        /// select the given columns, or every column with the alias and each DbExpression as
        /// (expression) as Name, from the table (its view when given).
        /// </summary>
        public string GetSelectCommandText(string columns, string alias)
        {
            var prefix = string.IsNullOrEmpty(alias) ? "" : alias + ".";
            if (string.IsNullOrWhiteSpace(columns))
                columns = string.Join(", ", Columns.Select(c => prefix + Quote(c.Name))
                    .Concat(Expressions.Select(e => "(" + e.Expression + ") as " + Quote(e.Name))));
            // For example, columns A and B with alias t give select t.[A], t.[B] from [Src] t.
            // Expressions get no alias prefix, and without an alias the trailing space is trimmed.
            return string.Format("select {0} from {1} {2}", columns, Quote(SelectSource), alias).TrimEnd();
        }

        internal string GetCreateTableSql()
        {
            var parts = Columns.Select(c => c.GetDefinition()).ToList();
            // An autoincrement key is declared inline by GetDefinition, so the table-level primary
            // key clause is added only when there is none.
            if (PrimaryKeys.Any() && AutoIncrement == null)
                parts.Add(string.Format("primary key ({0})", string.Join(", ", PrimaryKeys.Select(c => Quote(c.Name)))));
            parts.AddRange(Columns.SelectMany(c => c.ForeignKeys.Select(fk =>
            {
                var foreign = Mapping.Instance.GetMapping(fk.ForeignTable);
                // Single() throws when the referenced type has no primary key or more than one.
                return string.Format("constraint {0} foreign key ({1}) references {2}({3}) on delete {4} on update {5}",
                    Quote(fk.Name), Quote(c.Name), Quote(foreign.TableName), Quote(foreign.PrimaryKeys.Single().Name),
                    ActionText(fk.DeleteAction), ActionText(fk.UpdateAction));
            })));
            // A temp table exists only for the connection that creates it.
            return string.Format("create {0}table if not exists {1} ({2})", Temporary ? "temp " : "", Quote(TableName), string.Join(", ", parts));
        }

        private static string ActionText(ForeignKeyAttribute.Action action)
        {
            // An underscore in the member name becomes a space, so a member named A_B is written A
            // B.
            return action.ToString().Replace('_', ' ');
        }

        internal IEnumerable<string> GetCreateIndexSql()
        {
            // Columns sharing an index name form one composite index ordered by Order, and it is
            // unique if any part says so. Folder's VolumeId at 0 and Name at 1 in UX_FolderName,
            // for example, give a unique index on (VolumeId, Name).
            return Columns
                .SelectMany(c => c.Indexes.Select(i => new { Column = c, Index = i }))
                .GroupBy(x => x.Index.Name)
                .Select(g => string.Format("create {0}index if not exists {1} on {2} ({3})",
                    g.Any(x => x.Index.Unique) ? "unique " : "", Quote(g.Key), Quote(TableName),
                    string.Join(", ", g.OrderBy(x => x.Index.Order).Select(x => Quote(x.Column.Name) + (x.Index.Desc ? " desc" : "")))));
        }

        /// <summary>
        /// The value as SQLite stores it: integers for int, bool and enums, text for DateTime and Guid.
        /// </summary>
        internal static object ToDb(object value)
        {
            if (value == null) return DBNull.Value;
            // Enums are stored as numbers, so renaming members keeps the data but renumbering them
            // does not.
            if (value is Enum) return Convert.ToInt64(value);
            if (value is bool) return (bool)value ? 1L : 0L;
            // DateTime is stored as culture-invariant text in DateFormat. Kind is not stored, so a
            // UTC time reads back as Unspecified.
            if (value is DateTime) return ((DateTime)value).ToString(DateFormat, CultureInfo.InvariantCulture);
            if (value is Guid) return value.ToString();
            return value;
        }

        internal static object FromDb(object value, Type type)
        {
            var nullable = Nullable.GetUnderlyingType(type);
            if (value == null || value is DBNull)
                return type.IsValueType && nullable == null ? Activator.CreateInstance(type) : null;
            type = nullable ?? type;
            if (type.IsEnum) return Enum.ToObject(type, Convert.ToInt64(value));
            if (type == typeof(bool)) return Convert.ToInt64(value) != 0;
            if (type == typeof(DateTime))
                return value is DateTime ? value : DateTime.ParseExact(Convert.ToString(value, CultureInfo.InvariantCulture),
                    new[] { DateFormat, "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd" }, CultureInfo.InvariantCulture, DateTimeStyles.None);
            if (type == typeof(Guid)) return new Guid(Convert.ToString(value, CultureInfo.InvariantCulture));
            if (type == typeof(byte[])) return value;
            // Everything else goes through ChangeType. A long read for an int property, for
            // example, becomes an int, and one out of range throws an overflow exception.
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// One mapped property: its SQL name, flags, indexes and foreign keys, with reads and
        /// writes done through reflection.
        /// </summary>
        internal class Column
        {
            private readonly MethodInfo _setter;

            public Column(PropertyInfo property, string expression)
            {
                Property = property;
                Expression = expression;
                // The setter is looked up on the declaring type with non-public accessors
                // included. A base class's private setter is not returned through a derived type's
                // PropertyInfo, so this lookup still finds it.
                _setter = property.DeclaringType.GetProperty(property.Name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly).GetSetMethod(true);
                var column = ReflectionHelper.GetAttribute<DbColumnAttribute>(property, true);
                Name = column != null ? column.Name : property.Name;
                IsPrimaryKey = ReflectionHelper.GetAttribute<PrimaryKeyAttribute>(property, true) != null;
                IsAutoIncrement = ReflectionHelper.GetAttribute<AutoIncrementAttribute>(property, true) != null;
                NoUpdate = ReflectionHelper.GetAttribute<DbNoUpdateAttribute>(property, true) != null;
                Indexes = property.GetCustomAttributes(typeof(DbIndexAttribute), true).Cast<DbIndexAttribute>().ToArray();
                ForeignKeys = property.GetCustomAttributes(typeof(ForeignKeyAttribute), true).Cast<ForeignKeyAttribute>().ToArray();
            }

            public PropertyInfo Property { get; private set; }
            public string Name { get; private set; }
            public string Expression { get; private set; }
            public bool IsPrimaryKey { get; private set; }
            public bool IsAutoIncrement { get; private set; }
            public bool NoUpdate { get; private set; }
            public DbIndexAttribute[] Indexes { get; private set; }
            public ForeignKeyAttribute[] ForeignKeys { get; private set; }

            public object GetValue(object obj)
            {
                return Property.GetValue(obj, null);
            }

            public void SetValue(object obj, object dbValue)
            {
                // A null setter leaves the property as the constructor set it.
                if (_setter != null)
                    _setter.Invoke(obj, new[] { FromDb(dbValue, Property.PropertyType) });
            }

            public string GetDefinition()
            {
                var type = Nullable.GetUnderlyingType(Property.PropertyType) ?? Property.PropertyType;
                var maxLength = ReflectionHelper.GetAttribute<DbMaxLengthAttribute>(Property, true);
                var collation = ReflectionHelper.GetAttribute<DbCollationAttribute>(Property, true);
                var dbNull = ReflectionHelper.GetAttribute<DbNullAttribute>(Property, true);
                string sqlType;
                // Enums, int and bool all become integer, which matches the way ToDb stores them.
                if (type.IsEnum || type == typeof(int) || type == typeof(long) || type == typeof(bool) || type == typeof(short) || type == typeof(byte))
                    sqlType = "integer";
                else if (type == typeof(byte[]))
                    sqlType = "blob";
                else if (type == typeof(double) || type == typeof(float))
                    sqlType = "real";
                else
                    sqlType = maxLength != null ? string.Format("varchar({0})", maxLength.Value) : "text";
                // A column allows NULL unless DbNull says otherwise. An autoincrement column gets
                // primary key inline, which SQLite allows only on an integer column.
                return Quote(Name) + " " + sqlType
                    + (IsAutoIncrement ? " primary key autoincrement" : "")
                    + (dbNull != null && !dbNull.Null ? " not null" : "")
                    + (collation != null ? " collate " + collation.Value.ToString().ToLowerInvariant() : "");
            }
        }
    }
}
