/*
 * Builds SQL for one mapped table from expression trees and runs it on the connection. Where
 * returns a new query with the predicate added, so each query object stays as it was and can be
 * extended separately. Every terminal call (enumeration, FirstOrDefault, Count, Delete, Update)
 * starts a fresh argument list. Translate appends to that list in the same left-to-right order in
 * which it writes the ? placeholders, which is how each value lines up with its placeholder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Misarel.Orm.Sql;

namespace SQLite
{
    /// <summary>
    /// A query of one table: Where chains its conditions with and; enumerating runs the select.
    /// Each part of a condition that does not read the row is evaluated and bound as a parameter.
    /// </summary>
    public class TableQuery<T> : IEnumerable<T>
    {
        private readonly SQLiteConnection _connection;
        private readonly LambdaExpression[] _wheres;

        internal TableQuery(SQLiteConnection connection, params LambdaExpression[] wheres)
        {
            _connection = connection;
            _wheres = wheres;
            Table = Mapping.Instance.GetMapping(typeof(T));
        }

        public TableMapping Table { get; private set; }

        public TableQuery<T> Where(Expression<Func<T, bool>> predicate)
        {
            return new TableQuery<T>(_connection, _wheres.Concat(new[] { predicate }).ToArray());
        }

        private string GetWhere(List<object> args)
        {
            if (!_wheres.Any())
                return "";
            // Each condition is put in parentheses before joining, so an or inside one cannot bind
            // across the and: conditions a and b give " where (a) and (b)".
            return " where " + string.Join(" and ", _wheres.Select(w => "(" + Translate(w.Body, args) + ")"));
        }

        private IEnumerable<T> Select(string limit)
        {
            var args = new List<object>();
            // GetWhere fills args while it writes, so nothing with placeholders may come before it
            // except the select text.
            var sql = Table.GetSelectCommandText(null, null) + GetWhere(args) + limit;
            return _connection.Query<T>(sql, args.ToArray());
        }

        public IEnumerator<T> GetEnumerator()
        {
            return Select("").GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public T FirstOrDefault()
        {
            return Select(" limit 1").FirstOrDefault();
        }

        public T FirstOrDefault(Expression<Func<T, bool>> predicate)
        {
            return Where(predicate).FirstOrDefault();
        }

        public int Count()
        {
            var args = new List<object>();
            // Counts from SelectSource, the same source the select reads, while Delete and Update
            // write to TableName.
            var sql = "select count(*) from " + TableMapping.Quote(Table.SelectSource) + GetWhere(args);
            return Convert.ToInt32(_connection.ExecuteScalar(sql, args.ToArray()));
        }

        public int Delete()
        {
            var args = new List<object>();
            var sql = "delete from " + TableMapping.Quote(Table.TableName) + GetWhere(args);
            return _connection.Execute(sql, args.ToArray());
        }

        public int Delete(Expression<Func<T, bool>> predicate)
        {
            return Where(predicate).Delete();
        }

        /// <summary>
        /// Each set is written x =&gt; x.Column == value and sets that column.
        /// </summary>
        public int Update(params Expression<Func<T, bool>>[] sets)
        {
            var args = new List<object>();
            // Each set's value is added before its column is translated, and all sets come before
            // the where arguments. For sets x => x.A == 1 and x => x.B == 2 and a condition x.Id
            // == 5, args is 1, 2, 5. A body that is not a binary expression fails the cast.
            var columns = sets.Select(s =>
            {
                var set = (BinaryExpression)s.Body;
                args.Add(Evaluate(set.Right));
                // Strips the conversion the compiler wraps around a column whose type differs from
                // the value's, leaving a plain member access.
                return Translate(StripConvert(set.Left), args) + " = ?";
            }).ToArray();
            var sql = string.Format("update {0} set {1}", TableMapping.Quote(Table.TableName), string.Join(", ", columns)) + GetWhere(args);
            return _connection.Execute(sql, args.ToArray());
        }

        #region Translation

        private static Expression StripConvert(Expression e)
        {
            while (e.NodeType == ExpressionType.Convert || e.NodeType == ExpressionType.ConvertChecked)
                e = ((UnaryExpression)e).Operand;
            return e;
        }

        private static object Evaluate(Expression e)
        {
            var constant = e as ConstantExpression;
            // A captured variable or call is compiled and invoked here, so its value is read when
            // the query runs, not when Where was called.
            return constant != null ? constant.Value : Expression.Lambda(e).Compile().DynamicInvoke();
        }

        /// <summary>
        /// Sets Found on any parameter node, including one of a nested lambda.
        /// </summary>
        private class RowReader : ExpressionVisitor
        {
            public bool Found { get; private set; }

            protected override Expression VisitParameter(ParameterExpression node)
            {
                Found = true;
                return node;
            }
        }

        private static bool ReadsRow(Expression e)
        {
            var reader = new RowReader();
            reader.Visit(e);
            return reader.Found;
        }

        private static readonly Dictionary<ExpressionType, string> Operators = new Dictionary<ExpressionType, string>
        {
            { ExpressionType.AndAlso, "and" }, { ExpressionType.OrElse, "or" },
            { ExpressionType.Equal, "=" }, { ExpressionType.NotEqual, "<>" },
            { ExpressionType.LessThan, "<" }, { ExpressionType.LessThanOrEqual, "<=" },
            { ExpressionType.GreaterThan, ">" }, { ExpressionType.GreaterThanOrEqual, ">=" },
        };

        private string Translate(Expression e, List<object> args)
        {
            // A subtree that touches no parameter becomes one bound value: x.Age > limit + 1 sends
            // limit + 1 as a single argument.
            if (!ReadsRow(e))
            {
                args.Add(Evaluate(e));
                return "?";
            }
            var binary = e as BinaryExpression;
            if (binary != null && Operators.ContainsKey(e.NodeType))
            {
                if (e.NodeType == ExpressionType.Equal || e.NodeType == ExpressionType.NotEqual)
                {
                    // For == and != against a value that evaluates to null, = null would match no
                    // row, so the other side is written with is null or is not null and no
                    // argument is added. If both sides read the row, value is the left side and
                    // this case is skipped.
                    var value = ReadsRow(binary.Right) ? binary.Left : binary.Right;
                    if (!ReadsRow(value) && Evaluate(value) == null)
                        return Translate(value == binary.Left ? binary.Right : binary.Left, args) + (e.NodeType == ExpressionType.Equal ? " is null" : " is not null");
                }
                var left = Translate(binary.Left, args);
                return "(" + left + " " + Operators[e.NodeType] + " " + Translate(binary.Right, args) + ")";
            }
            switch (e.NodeType)
            {
                case ExpressionType.Not:
                    return "not (" + Translate(((UnaryExpression)e).Operand, args) + ")";
                case ExpressionType.Convert:
                case ExpressionType.ConvertChecked:
                    return Translate(((UnaryExpression)e).Operand, args);
                case ExpressionType.MemberAccess:
                    var member = (MemberExpression)e;
                    // Only members read straight off the row parameter map to columns. A column
                    // with an Expression is inlined in parentheses in place of its name. A member
                    // of a member, such as x.A.B, ends in the exception below.
                    if (member.Expression is ParameterExpression)
                    {
                        var column = Table.FindColumn(member.Member.Name);
                        if (column != null)
                            return column.Expression != null ? "(" + column.Expression + ")" : TableMapping.Quote(column.Name);
                    }
                    break;
                case ExpressionType.Call:
                    var call = (MethodCallExpression)e;
                    // instr(...) = 1 tests that the text begins with the value, with no like
                    // pattern characters to escape.
                    if (call.Method.Name == "StartsWith" && call.Object != null)
                        return "(instr(" + Translate(call.Object, args) + ", " + Translate(call.Arguments[0], args) + ") = 1)";
                    if (call.Method.Name == "Contains")
                    {
                        // Covers both list.Contains(x.Col), where the collection is the call's
                        // object, and the static Contains(list, x.Col), where it is the first
                        // argument.
                        var collection = call.Object ?? call.Arguments[0];
                        var item = call.Object == null ? call.Arguments[1] : call.Arguments[0];
                        var values = ((IEnumerable)Evaluate(collection)).Cast<object>().ToArray();
                        // An empty collection becomes the constant 0, which no row meets, and adds
                        // no arguments.
                        if (!values.Any())
                            return "0";
                        var column = Translate(item, args);
                        // Values follow the item's own arguments in placeholder order; three
                        // values give in (?, ?, ?).
                        args.AddRange(values);
                        return column + " in (" + string.Join(", ", values.Select(v => "?")) + ")";
                    }
                    break;
            }
            // Any other node ends here, such as arithmetic on a column or a call not handled
            // above.
            throw new NotSupportedException("Не поддерживается в запросе: " + e);
        }

        #endregion
    }
}
