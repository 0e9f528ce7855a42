/*
 * Assembles an SQLite select statement as text, together with an ordered list of values for its
 * positional ? placeholders, and turns both into an SQLiteCommand. Constructors seed the text from
 * select and from parts, from raw text, or from text produced by the table mapping. AddWhere, and
 * the AddIn and AddBetween helpers that call it, append conditions joined by "and" and add their
 * values to the bind list in the same order as their placeholders. ToString appends OrderBy at the
 * end, and CreateCommand uses that text and binds every collected value in insertion order, so all
 * conditions must be added before the command is created.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using Misarel.Orm.Sql;
using Misarel.Utils;
using SQLite;

namespace Misarel.Orm
{
    /// <summary>
    /// Sql select command builder
    /// </summary>
    public class SQLiteCommandBuilder
    {
        
        #region Fields

        private readonly StringBuilder _sql;
        /// <summary>
        /// Starts false, so the first appended condition gets " where " and later ones " and "; a
        /// builder seeded from raw text also starts false.
        /// </summary>
        private bool _needAnd;
        /// <summary>
        /// Values for ? placeholders in the order their clauses were appended; positional binding
        /// depends on this order.
        /// </summary>
        private readonly List<object> _bind = new List<object>();
        #endregion

        #region Cons
        /// <summary>
        /// Create a new instance from given select, from and where
        /// </summary>
        /// <param name="select"> from as xxx.xxx</param>
        /// <param name="from"> xx.xxx</param>
        /// <param name="where">where clause without 'where' keyword</param>
        public SQLiteCommandBuilder(string select, string from, string where = null)
        {
            _sql = new StringBuilder("select ").AppendLine(select).Append(" from ").Append(from);
            AddWhere(@where);
        }

        public SQLiteCommandBuilder(string selectCommandText)
        {
            _sql = new StringBuilder(selectCommandText);
        }

        /// <summary>
        /// Ctor
        /// </summary>
        public SQLiteCommandBuilder(Type table, string columns, string alias) : this(Mapping.Instance.GetMapping(table).GetSelectCommandText(columns, alias))
        {

        }

        /// <summary>
        /// Get attr-table name
        /// </summary>
        public static string GetTableName<T>()
        {
            return Mapping.Instance.GetMapping<T>().TableName;
        }
        #endregion

        #region Methods

        public ReadOnlyCollection<object> BindParams
        {
            // Wraps the live list rather than copying it, so conditions added later show through.
            get { return new ReadOnlyCollection<object>(_bind); }
        }

        /// <summary>
        /// Add binded where clause
        /// </summary>
        /// <param name="bindingParams">The same amount of object needed by clause's ? signal.</param>
        public bool AddWhere(string where, ICollection bindingParams = null)
        {
            // Blank or null input adds nothing and leaves _needAnd unchanged.
            if (string.IsNullOrWhiteSpace(where))
                return false;
            // Example: "a = ?" then "b = ?" yields "where a = ?" followed by "and b = ?".
            _sql.AppendLine().Append(_needAnd ? " and " : " where ").Append(where);
            if (bindingParams != null && !CollectionHelper.IsNullOrEmpty(bindingParams))
                _bind.AddRange(bindingParams.Cast<object>());
            _needAnd = true;
            return true;
        }

        public bool AddIn(string column, string expr, SQLiteCommandBuilder inCommand)
        {
            // The subquery's text, including its OrderBy, is inlined, and its bound values are
            // appended after those already collected, matching where its placeholders land.
            return AddWhere(column + " " + expr + " (" + inCommand.ToString() + ")", inCommand.BindParams);
        }

        /// <summary>
        /// Add in binding values
        /// </summary>
        public bool AddIn<T>(string column, ICollection<T> inParams)
        {
            if (inParams == null || !inParams.Any())
                return false;
            var p = new string[inParams.Count];
            for (var i = 0; i < inParams.Count; i++)
                p[i] = "?";
            // One placeholder per item, so three values give "column in (?, ?, ?)" bound in
            // enumeration order.
            AddWhere(column + " in (" + String.Join(", ", p) + ")", inParams.Cast<object>().ToArray());
            return true;
        }

        /// <summary>
        /// Add between binding values
        /// </summary>
        public bool AddBetween<T>(string column, T value1, T value2)
        {
            return AddWhere(column + " between ? and ?", new object[] {value1, value2});
        }

        public SQLiteCommand CreateCommand(SQLiteConnection conn)
        {
            SQLiteCommand result = new SQLiteCommand(conn) { CommandText = ToString() };
            // The values must line up with the ? placeholders read left to right in the text.
            _bind.ForEach(result.Bind);
            return result;
        }

        #endregion

        #region Properties

        private string _orderBy;

        public string OrderBy
        {
            get { return _orderBy; }
            set { _orderBy = value; }
        }

        #endregion

        public override string ToString()
        {
            // OrderBy is appended verbatim with no keyword added, so it must carry its own "order
            // by"; when it is null, only a trailing space is added.
            return _sql.ToString() + ' ' + OrderBy;
        }
    }
}
