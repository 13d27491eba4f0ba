// Stand-in for SQL Server: SQL Server can't run on these machines. This is an in-process database,
// one per connection string, that keeps its tables in DataTables. It runs the schema script
// (CREATE SCHEMA, CREATE TABLE and CREATE TYPE ... AS TABLE with typed columns), the statements
// that _1099_B_DatabaseOperations builds (INSERT ... SELECT ... FROM @rows; UPDATE, SELECT and
// DELETE ... INNER JOIN @rows ON a column), and the sys.table_types column query. Values of a
// table-valued parameter are matched to the table type by position and converted to its column
// types as SQL Server converts them. Any other statement throws, naming it.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Data.SqlClient
{
    internal class Database
    {
        /// <summary>
        /// Databases stay in this static map for the life of the process, so a later connection
        /// with the same string sees the tables and rows an earlier one left, and nothing outlives
        /// the process, unlike SQL Server.
        /// </summary>
        private static readonly ConcurrentDictionary<string, Database> Databases = new ConcurrentDictionary<string, Database>();

        private const string Name = @"(\[[^\]]+\]|\w+)";
        private const string Join = @"\s+FROM\s+" + Name + @"\." + Name + @"\s+(\w+)\s+INNER\s+JOIN\s+@(\w+)\s+(\w+)\s+ON\s+(\w+)\." + Name + @"\s*=\s*(\w+)\." + Name;
        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;

        private static readonly Regex CreateSchema = new Regex(@"^CREATE\s+SCHEMA\s+" + Name + "$", Options);
        private static readonly Regex CreateTable = new Regex(@"^CREATE\s+(TABLE|TYPE)\s+" + Name + @"\." + Name + @"\s+(?:AS\s+TABLE\s*)?\((.*)\)$", Options);
        private static readonly Regex ColumnDefinition = new Regex(@"^" + Name + @"\s+(\w+)(?:\s*\(\s*(max|\d+)(?:\s*,\s*(\d+))?\s*\))?((?:\s+(?:NOT\s+NULL|NULL|PRIMARY\s+KEY))*)$", Options);
        private static readonly Regex Insert = new Regex(@"^INSERT\s+INTO\s+" + Name + @"\." + Name + @"\s*\((.*)\)\s*SELECT\s+(.*)\s+FROM\s+@(\w+)$", Options);
        private static readonly Regex Update = new Regex(@"^UPDATE\s+(\w+)\s+SET\s+(.*?)" + Join + "$", Options);
        private static readonly Regex Select = new Regex(@"^SELECT\s+(.*?)" + Join + "$", Options);
        private static readonly Regex Delete = new Regex(@"^DELETE\s+(\w+)" + Join + "$", Options);
        private static readonly Regex Assignment = new Regex(@"^(\w+)\." + Name + @"\s*=\s*(\w+)\." + Name + "$", Options);
        private static readonly Regex SelectItem = new Regex(@"^(?:(\w+)\.)?" + Name + "$", Options);
        private static readonly Regex TableTypeColumns = new Regex(
            @"^SELECT\s+c\.name\s+AS\s+" + Name + @"\s+FROM\s+sys\.table_types\s+tt\s+INNER\s+JOIN\s+sys\.columns\s+c\s+ON\s+c\.object_id\s*=\s*tt\.type_table_object_id" +
            @"\s+INNER\s+JOIN\s+sys\.schemas\s+s\s+ON\s+tt\.schema_id\s*=\s*s\.schema_id\s+WHERE\s+tt\.name\s*=\s*@(\w+)\s+AND\s+s\.name\s*=\s*@(\w+)" +
            @"\s+ORDER\s+BY\s+tt\.name\s*,\s*c\.column_id$", Options);

        private readonly object _lock = new object();
        private readonly HashSet<string> _schemas = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, Table> _tables = new Dictionary<string, Table>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, Table> _types = new Dictionary<string, Table>(StringComparer.OrdinalIgnoreCase);

        public static Database For(string connectionString)
        {
            return Databases.GetOrAdd(connectionString, _ => new Database());
        }

        /// <summary>
        /// Runs one statement. Returns its result set, or null for a statement that has none.
        /// </summary>
        public DataTable Execute(string sql, SqlParameterCollection parameters, out int affected)
        {
            // Comments and runs of whitespace are removed everywhere, including inside string
            // literals, before the patterns are matched; SQL Server leaves literal text as
            // written.
            string text = Regex.Replace(Regex.Replace(sql ?? "", @"--[^\n]*|/\*.*?\*/", " ", RegexOptions.Singleline), @"\s+", " ").Trim().TrimEnd(';').Trim();
            affected = -1;
            lock (_lock)
            {
                Match m;
                if ((m = CreateSchema.Match(text)).Success)
                {
                    string schema = Unquote(m.Groups[1].Value);
                    if (!_schemas.Add(schema))
                    {
                        throw new InvalidOperationException($"There is already an object named '{schema}' in the database.");
                    }
                    return null;
                }
                if ((m = CreateTable.Match(text)).Success)
                {
                    CreateTableOrType(m);
                    return null;
                }
                if ((m = Insert.Match(text)).Success)
                {
                    affected = RunInsert(m, parameters);
                    return null;
                }
                if ((m = Update.Match(text)).Success)
                {
                    affected = RunUpdate(m, parameters);
                    return null;
                }
                if ((m = Select.Match(text)).Success)
                {
                    return RunSelect(m, parameters);
                }
                if ((m = Delete.Match(text)).Success)
                {
                    affected = RunDelete(m, parameters);
                    return null;
                }
                if ((m = TableTypeColumns.Match(text)).Success)
                {
                    return RunTableTypeColumns(m, parameters);
                }
            }
            throw new NotSupportedException("The SQL Server stand-in does not run this statement: " + text);
        }

        private void CreateTableOrType(Match m)
        {
            bool isType = m.Groups[1].Value.Equals("TYPE", StringComparison.OrdinalIgnoreCase);
            string schema = Unquote(m.Groups[2].Value);
            string name = Unquote(m.Groups[3].Value);
            if (!_schemas.Contains(schema))
            {
                throw new InvalidOperationException($"The specified schema name \"{schema}\" either does not exist or you do not have permission to use it.");
            }
            Dictionary<string, Table> target = isType ? _types : _tables;
            string key = schema + "." + name;
            if (target.ContainsKey(key))
            {
                throw new InvalidOperationException($"There is already an object named '{name}' in the database.");
            }
            Table table = new Table(name);
            foreach (string definition in SplitTopLevel(m.Groups[4].Value))
            {
                table.Add(ParseColumn(definition));
            }
            target[key] = table;
        }

        private static Column ParseColumn(string definition)
        {
            Match m = ColumnDefinition.Match(definition);
            if (!m.Success)
            {
                throw new NotSupportedException("The SQL Server stand-in does not take this column definition: " + definition);
            }
            string options = Regex.Replace(m.Groups[5].Value.ToUpperInvariant(), @"\s+", " ");
            Column column = new Column
            {
                Name = Unquote(m.Groups[1].Value),
                SqlType = m.Groups[2].Value.ToLowerInvariant(),
                PrimaryKey = options.Contains("PRIMARY KEY"),
            };
            column.Nullable = !options.Contains("NOT NULL") && !column.PrimaryKey;
            string size = m.Groups[3].Value;
            // Only bigint, bit, date, nvarchar, decimal and numeric columns are accepted; any
            // other SQL Server type throws here.
            switch (column.SqlType)
            {
                case "bigint":
                    column.ClrType = typeof(long);
                    break;
                case "bit":
                    column.ClrType = typeof(bool);
                    break;
                case "date":
                    column.ClrType = typeof(DateTime);
                    break;
                case "nvarchar":
                    column.ClrType = typeof(string);
                    column.MaxLength = size == "" ? 1 : size.Equals("max", StringComparison.OrdinalIgnoreCase) ? int.MaxValue : int.Parse(size);
                    break;
                case "decimal":
                case "numeric":
                    column.ClrType = typeof(decimal);
                    column.Precision = size == "" ? 18 : int.Parse(size);
                    column.Scale = m.Groups[4].Value == "" ? 0 : int.Parse(m.Groups[4].Value);
                    break;
                default:
                    throw new NotSupportedException("The SQL Server stand-in does not take the type " + column.SqlType);
            }
            return column;
        }

        private int RunInsert(Match m, SqlParameterCollection parameters)
        {
            Table table = GetTable(m.Groups[1].Value, m.Groups[2].Value);
            List<Column> targets = SplitTopLevel(m.Groups[3].Value).Select(c => table.Get(Unquote(c))).ToList();
            Rowset rows = GetTableParameter(parameters, m.Groups[5].Value);
            List<int> sources = SplitTopLevel(m.Groups[4].Value).Select(c => rows.Type.IndexOf(Unquote(c))).ToList();
            if (targets.Count != sources.Count)
            {
                throw new InvalidOperationException("There are fewer columns in the INSERT statement than values specified in the VALUES clause.");
            }

            List<object[]> added = new List<object[]>();
            foreach (object[] source in rows.Rows)
            {
                object[] values = new object[table.Columns.Count];
                for (int i = 0; i < targets.Count; i++)
                {
                    // A column left out of the INSERT list stays NULL, because this stub takes no
                    // DEFAULT or IDENTITY in column definitions. Convert then rejects it for a NOT
                    // NULL column, where SQL Server could supply a declared default or identity
                    // value.
                    values[table.Columns.IndexOf(targets[i])] = source[sources[i]];
                }
                for (int i = 0; i < values.Length; i++)
                {
                    values[i] = Convert(values[i], table.Columns[i], table.Name);
                }
                added.Add(values);
            }
            table.CheckKeys(table.Rows.Concat(added));
            table.Rows.AddRange(added);
            return added.Count;
        }

        private int RunUpdate(Match m, SqlParameterCollection parameters)
        {
            JoinedRows joined = JoinRows(m, 3, parameters);
            if (!m.Groups[1].Value.Equals(joined.TableAlias, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException($"The object '{m.Groups[1].Value}' cannot be updated here.");
            }
            List<(int Target, int Source)> assignments = new List<(int, int)>();
            foreach (string item in SplitTopLevel(m.Groups[2].Value))
            {
                Match a = Assignment.Match(item);
                if (!a.Success || !a.Groups[1].Value.Equals(joined.TableAlias, StringComparison.OrdinalIgnoreCase)
                    || !a.Groups[3].Value.Equals(joined.RowsAlias, StringComparison.OrdinalIgnoreCase))
                {
                    throw new NotSupportedException("The SQL Server stand-in does not take this assignment: " + item);
                }
                assignments.Add((joined.Table.IndexOf(Unquote(a.Groups[2].Value)), joined.Rows.Type.IndexOf(Unquote(a.Groups[4].Value))));
            }

            List<(object[] Target, object[] Values)> changes = new List<(object[], object[])>();
            foreach ((object[] target, object[] source) in joined.Pairs)
            {
                object[] values = (object[])target.Clone();
                foreach ((int t, int s) in assignments)
                {
                    values[t] = Convert(source[s], joined.Table.Columns[t], joined.Table.Name);
                }
                changes.Add((target, values));
            }
            // When several parameter rows join one table row, the last pair's values are the ones
            // kept here; SQL Server leaves undefined which source row an UPDATE with a join uses.
            Dictionary<object[], object[]> changed = new Dictionary<object[], object[]>(ReferenceEqualityComparer.Instance);
            changes.ForEach(c => changed[c.Target] = c.Values);
            joined.Table.CheckKeys(joined.Table.Rows.Select(r => changed.TryGetValue(r, out object[] v) ? v : r));
            foreach ((object[] target, object[] values) in changes)
            {
                Array.Copy(values, target, values.Length);
            }
            return changes.Select(c => c.Target).Distinct().Count();
        }

        private DataTable RunSelect(Match m, SqlParameterCollection parameters)
        {
            JoinedRows joined = JoinRows(m, 2, parameters);
            DataTable result = new DataTable();
            List<Func<object[], object[], object>> readers = new List<Func<object[], object[], object>>();
            foreach (string item in SplitTopLevel(m.Groups[1].Value))
            {
                Match s = SelectItem.Match(item);
                if (!s.Success)
                {
                    throw new NotSupportedException("The SQL Server stand-in does not take this select item: " + item);
                }
                bool fromRows = s.Groups[1].Value.Equals(joined.RowsAlias, StringComparison.OrdinalIgnoreCase);
                Table source = fromRows ? joined.Rows.Type : joined.Table;
                int index = source.IndexOf(Unquote(s.Groups[2].Value));
                // A DataTable refuses two result columns with the same name, so a select list that
                // names a column twice throws here, while SQL Server returns both columns.
                result.Columns.Add(source.Columns[index].Name, source.Columns[index].ClrType);
                readers.Add((target, row) => (fromRows ? row : target)[index]);
            }
            // Rows come out in the order the table holds them, and then in parameter order; SQL
            // Server promises no order without ORDER BY.
            foreach ((object[] target, object[] row) in joined.Pairs)
            {
                result.Rows.Add(readers.Select(r => r(target, row) ?? DBNull.Value).ToArray());
            }
            return result;
        }

        private int RunDelete(Match m, SqlParameterCollection parameters)
        {
            JoinedRows joined = JoinRows(m, 2, parameters);
            if (!m.Groups[1].Value.Equals(joined.TableAlias, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException($"The object '{m.Groups[1].Value}' cannot be deleted here.");
            }
            HashSet<object[]> doomed = new HashSet<object[]>(joined.Pairs.Select(p => p.Target));
            joined.Table.Rows.RemoveAll(doomed.Contains);
            return doomed.Count;
        }

        private DataTable RunTableTypeColumns(Match m, SqlParameterCollection parameters)
        {
            string typeName = (string)GetParameter(parameters, m.Groups[2].Value).Value;
            string schema = (string)GetParameter(parameters, m.Groups[3].Value).Value;
            DataTable result = new DataTable();
            result.Columns.Add(Unquote(m.Groups[1].Value), typeof(string));
            if (_types.TryGetValue(schema + "." + typeName, out Table type))
            {
                foreach (Column column in type.Columns)
                {
                    result.Rows.Add(column.Name);
                }
            }
            return result;
        }

        /// <summary>
        /// The table and table-valued parameter of "FROM [s].[t] a INNER JOIN @rows b ON a.x = b.y",
        /// whose groups start at first, and their matching rows.
        /// </summary>
        private JoinedRows JoinRows(Match m, int first, SqlParameterCollection parameters)
        {
            JoinedRows joined = new JoinedRows
            {
                Table = GetTable(m.Groups[first].Value, m.Groups[first + 1].Value),
                TableAlias = m.Groups[first + 2].Value,
                Rows = GetTableParameter(parameters, m.Groups[first + 3].Value),
                RowsAlias = m.Groups[first + 4].Value,
            };
            string leftAlias = m.Groups[first + 5].Value;
            string left = Unquote(m.Groups[first + 6].Value);
            string right = Unquote(m.Groups[first + 8].Value);
            bool tableFirst = leftAlias.Equals(joined.TableAlias, StringComparison.OrdinalIgnoreCase);
            int tableKey = joined.Table.IndexOf(tableFirst ? left : right);
            int rowsKey = joined.Rows.Type.IndexOf(tableFirst ? right : left);
            ILookup<object, object[]> rowsByKey = joined.Rows.Rows.Where(r => r[rowsKey] != null)
                .ToLookup(r => Convert(r[rowsKey], joined.Table.Columns[tableKey], joined.Table.Name));
            foreach (object[] target in joined.Table.Rows.Where(t => t[tableKey] != null))
            {
                foreach (object[] row in rowsByKey[target[tableKey]])
                {
                    joined.Pairs.Add((target, row));
                }
            }
            return joined;
        }

        private Table GetTable(string schema, string name)
        {
            if (!_tables.TryGetValue(Unquote(schema) + "." + Unquote(name), out Table table))
            {
                throw new InvalidOperationException($"Invalid object name '{Unquote(schema)}.{Unquote(name)}'.");
            }
            return table;
        }

        private static SqlParameter GetParameter(SqlParameterCollection parameters, string name)
        {
            SqlParameter parameter = parameters.Find(name);
            if (parameter == null)
            {
                throw new InvalidOperationException($"Must declare the scalar variable \"@{name}\".");
            }
            return parameter;
        }

        /// <summary>
        /// The rows of a table-valued parameter, each value converted to the column of its table
        /// type at the same position.
        /// </summary>
        private Rowset GetTableParameter(SqlParameterCollection parameters, string name)
        {
            SqlParameter parameter = GetParameter(parameters, name);
            string[] typeName = (parameter.TypeName ?? "").Split('.', 2);
            // Only a DataTable value with a two-part schema.type TypeName is accepted here;
            // SqlClient also accepts a DbDataReader or an IEnumerable<SqlDataRecord> for a
            // structured parameter.
            if (parameter.SqlDbType != SqlDbType.Structured || !(parameter.Value is DataTable data) || typeName.Length != 2
                || !_types.TryGetValue(Unquote(typeName[0]) + "." + Unquote(typeName[1]), out Table type))
            {
                throw new InvalidOperationException($"The table-valued parameter \"@{name}\" has no table type that exists.");
            }
            if (data.Columns.Count != type.Columns.Count)
            {
                throw new InvalidOperationException($"Trying to pass a table-valued parameter with {data.Columns.Count} column(s) where the corresponding user-defined table type requires {type.Columns.Count} column(s).");
            }
            Rowset rowset = new Rowset { Type = type };
            foreach (DataRow row in data.Rows)
            {
                rowset.Rows.Add(type.Columns.Select((c, i) => Convert(row[i], c, "@" + name)).ToArray());
            }
            return rowset;
        }

        /// <summary>
        /// The value as the column holds it: text is parsed as SQL Server parses it, amounts are
        /// rounded to the column's scale, and limits of length, precision and NULL are checked.
        /// </summary>
        private static object Convert(object value, Column column, string table)
        {
            if (value == null || value is DBNull)
            {
                if (!column.Nullable)
                {
                    throw new InvalidOperationException($"Cannot insert the value NULL into column '{column.Name}', table '{table}'; column does not allow nulls.");
                }
                return null;
            }
            object result;
            try
            {
                // Text is trimmed before parsing even for nvarchar columns, so stored strings lose
                // the leading and trailing spaces that SQL Server would keep, and their length is
                // checked after trimming.
                result = value is string text ? Parse(text.Trim(), column) : System.Convert.ChangeType(value, column.ClrType, CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                throw new InvalidOperationException($"Conversion failed when converting the value '{value}' to data type {column.SqlType}.", e);
            }
            switch (result)
            {
                case string s when s.Length > column.MaxLength:
                    throw new InvalidOperationException($"String or binary data would be truncated in table '{table}', column '{column.Name}'.");
                case decimal d:
                    d = Math.Round(d, column.Scale, MidpointRounding.AwayFromZero);
                    if (Math.Abs(d) >= (decimal)Math.Pow(10, column.Precision - column.Scale))
                    {
                        throw new InvalidOperationException($"Arithmetic overflow error converting {value} to data type numeric.");
                    }
                    return d;
                case DateTime date:
                    return date.Date;
                default:
                    return result;
            }
        }

        private static object Parse(string text, Column column)
        {
            switch (column.SqlType)
            {
                case "bigint":
                    return long.Parse(text, NumberStyles.Integer, CultureInfo.InvariantCulture);
                case "bit":
                    if (text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                    if (text == "0" || text.Equals("false", StringComparison.OrdinalIgnoreCase))
                    {
                        return false;
                    }
                    throw new FormatException();
                case "date":
                    return DateTime.Parse(text, CultureInfo.InvariantCulture);
                case "decimal":
                case "numeric":
                    return decimal.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
                default:
                    return text;
            }
        }

        /// <summary>
        /// Splits a list at the commas that stand outside parentheses.
        /// </summary>
        private static List<string> SplitTopLevel(string list)
        {
            List<string> items = new List<string>();
            int depth = 0, start = 0;
            for (int i = 0; i <= list.Length; i++)
            {
                if (i == list.Length || (list[i] == ',' && depth == 0))
                {
                    items.Add(list.Substring(start, i - start).Trim());
                    start = i + 1;
                }
                else if (list[i] == '(')
                {
                    depth++;
                }
                else if (list[i] == ')')
                {
                    depth--;
                }
            }
            return items;
        }

        private static string Unquote(string name)
        {
            return name.Trim().TrimStart('[').TrimEnd(']');
        }

        private class Column
        {
            public string Name;
            public string SqlType;
            public Type ClrType;
            public int MaxLength = int.MaxValue;
            public int Precision;
            public int Scale;
            public bool Nullable;
            public bool PrimaryKey;
        }

        /// <summary>
        /// A table or table type: its columns and, for a table, its rows, each an array of values
        /// in column order.
        /// </summary>
        private class Table
        {
            public Table(string name)
            {
                Name = name;
            }

            public string Name { get; }

            public List<Column> Columns { get; } = new List<Column>();

            public List<object[]> Rows { get; } = new List<object[]>();

            public void Add(Column column)
            {
                if (Columns.Any(c => c.Name.Equals(column.Name, StringComparison.OrdinalIgnoreCase)))
                {
                    throw new InvalidOperationException($"Column names in each table must be unique. Column name '{column.Name}' in table '{Name}' is specified more than once.");
                }
                Columns.Add(column);
            }

            public int IndexOf(string name)
            {
                int index = Columns.FindIndex(c => c.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
                if (index < 0)
                {
                    throw new InvalidOperationException($"Invalid column name '{name}'.");
                }
                return index;
            }

            public Column Get(string name)
            {
                return Columns[IndexOf(name)];
            }

            /// <summary>
            /// Throws when rows would hold one primary key twice.
            /// </summary>
            public void CheckKeys(IEnumerable<object[]> rows)
            {
                // Only a column-level PRIMARY KEY on one column is checked; the column pattern
                // takes no UNIQUE, CHECK or FOREIGN KEY, so apart from NOT NULL no other
                // constraint is enforced.
                int key = Columns.FindIndex(c => c.PrimaryKey);
                if (key < 0)
                {
                    return;
                }
                HashSet<object> seen = new HashSet<object>();
                foreach (object[] row in rows)
                {
                    if (!seen.Add(row[key]))
                    {
                        throw new InvalidOperationException($"Violation of PRIMARY KEY constraint on table '{Name}'. Cannot insert duplicate key. The duplicate key value is ({row[key]}).");
                    }
                }
            }
        }

        private class Rowset
        {
            public Table Type;
            public List<object[]> Rows = new List<object[]>();
        }

        private class JoinedRows
        {
            public Table Table;
            public string TableAlias;
            public Rowset Rows;
            public string RowsAlias;
            public List<(object[] Target, object[] Row)> Pairs = new List<(object[], object[])>();
        }
    }
}
