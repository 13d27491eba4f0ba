// Stand-in for SQL Server's client: SQL Server can't run on these machines. Commands run on the
// in-process database of their connection (see Database.cs).
using System.Collections.Generic;
using System.Linq;

namespace System.Data.SqlClient
{
    public class SqlCommand : IDisposable
    {
        public SqlConnection Connection { get; set; }

        public SqlTransaction Transaction { get; set; }

        public CommandType CommandType { get; set; } = CommandType.Text;

        public string CommandText { get; set; }

        public SqlParameterCollection Parameters { get; } = new SqlParameterCollection();

        /// <summary>
        /// Runs the statement and returns the number of rows it touched.
        /// </summary>
        public int ExecuteNonQuery()
        {
            if (Connection == null || Connection.State != ConnectionState.Open)
            {
                throw new InvalidOperationException("ExecuteNonQuery requires an open and available Connection.");
            }
            Connection.Database.Execute(CommandText, Parameters, out int affected);
            return affected;
        }

        internal DataTable ExecuteQuery()
        {
            if (Connection == null)
            {
                throw new InvalidOperationException("Fill: SelectCommand.Connection property has not been initialized.");
            }
            return Connection.Database.Execute(CommandText, Parameters, out _);
        }

        public void Dispose()
        {
        }
    }

    public class SqlParameter
    {
        public SqlParameter(string parameterName, SqlDbType dbType)
        {
            ParameterName = parameterName;
            SqlDbType = dbType;
        }

        public string ParameterName { get; }

        public SqlDbType SqlDbType { get; set; }

        public object Value { get; set; }

        /// <summary>
        /// The table type of a structured parameter, as "schema.type".
        /// </summary>
        public string TypeName { get; set; }
    }

    public class SqlParameterCollection
    {
        private readonly List<SqlParameter> _parameters = new List<SqlParameter>();

        public SqlParameter Add(SqlParameter parameter)
        {
            _parameters.Add(parameter);
            return parameter;
        }

        public SqlParameter AddWithValue(string parameterName, object value)
        {
            return Add(new SqlParameter(parameterName, SqlDbType.NVarChar) { Value = value });
        }

        /// <summary>
        /// The parameter of that name, with or without its leading @.
        /// </summary>
        internal SqlParameter Find(string name)
        {
            return _parameters.FirstOrDefault(p =>
                string.Equals(p.ParameterName.TrimStart('@'), name.TrimStart('@'), StringComparison.OrdinalIgnoreCase));
        }
    }

    public class SqlDataAdapter : IDisposable
    {
        private readonly SqlCommand _command;

        public SqlDataAdapter(SqlCommand selectCommand)
        {
            _command = selectCommand;
        }

        /// <summary>
        /// Adds the statement's result set to dataSet and returns its row count.
        /// </summary>
        public int Fill(DataSet dataSet)
        {
            DataTable result = _command.ExecuteQuery();
            if (result == null)
            {
                return 0;
            }
            result.TableName = dataSet.Tables.Count == 0 ? "Table" : "Table" + dataSet.Tables.Count;
            dataSet.Tables.Add(result);
            return result.Rows.Count;
        }

        public void Dispose()
        {
        }
    }
}
