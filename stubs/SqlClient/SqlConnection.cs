// Stand-in for SQL Server's client: SQL Server can't run on these machines. A connection reaches
// the in-process database of its connection string (see Database.cs), not a server.
namespace System.Data.SqlClient
{
    public class SqlConnection
    {
        public SqlConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public string ConnectionString { get; }

        public ConnectionState State { get; private set; } = ConnectionState.Closed;

        public void Open()
        {
            if (State == ConnectionState.Open)
            {
                throw new InvalidOperationException("The connection was not closed. The connection's current state is open.");
            }
            State = ConnectionState.Open;
        }

        internal Database Database => Database.For(ConnectionString);
    }

    /// <summary>
    /// A transaction that a host may hand on with its connection; the stand-in runs each
    /// statement on its own.
    /// </summary>
    public sealed class SqlTransaction
    {
        private SqlTransaction()
        {
        }
    }
}
