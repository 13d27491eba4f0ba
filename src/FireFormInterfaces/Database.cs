using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace FireFormInterfaces
{
    /// <summary>
    /// Stores records of one form; the host finds it through [DataOperations].
    /// </summary>
    public interface IDatabaseOperations
    {
        void SetEncryptionMethods(Func<string, string> encrypt, Func<string, string> decrypt);

        void SetConnection(IDatabaseConnection connection);

        DatabaseOperationResult Select(List<object> dataItems);

        DatabaseOperationResult Insert(List<object> dataItems);

        DatabaseOperationResult Update(List<object> dataItems);

        DatabaseOperationResult Delete(List<object> dataItems);

        List<object> ExtractOperableItems(List<object> objects);
    }

    /// <summary>
    /// The connection, and the transaction if any, that the host hands in.
    /// </summary>
    public interface IDatabaseConnection
    {
        SqlConnection Connection { get; }

        SqlTransaction Transaction { get; }
    }

    public class DatabaseOperationResult
    {
        public DatabaseOperationResult(bool success, Exception exception, string sql)
        {
            Success = success;
            Exception = exception;
            Sql = sql;
        }

        public bool Success { get; }

        public Exception Exception { get; }

        public string Sql { get; }
    }

    public static class ListExtensions
    {
        /// <summary>
        /// Consecutive groups of at most size items, in order.
        /// </summary>
        public static IEnumerable<List<T>> ChunkBy<T>(this List<T> source, int size)
        {
            for (int i = 0; i < source.Count; i += size)
            {
                yield return source.GetRange(i, Math.Min(size, source.Count - i));
            }
        }
    }
}
