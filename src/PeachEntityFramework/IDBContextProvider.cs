using System.Data.Common;
using Microsoft.Data.SqlClient;
using Peach.Stubs.SqlServer;

namespace PeachEntityFramework
{
    /// <summary>
    /// A database context: hands its tables an open connection to its database.
    /// </summary>
    public interface IDBContextProvider
    {
        string ConnectionString { get; }

        DbConnection OpenConnection() => DbConnections.Open(ConnectionString);
    }

    public static class DbConnections
    {
        /// <summary>
        /// The one place connections are opened. A connection string whose Data Source is a .db file
        /// goes to the SQL Server stand-in (stubs/SqlServer); any other goes to SQL Server.
        /// </summary>
        public static DbConnection Open(string connectionString)
        {
            if (SqlServerStandIn.Handles(connectionString))
            {
                return SqlServerStandIn.Open(connectionString);
            }
            var connection = new SqlConnection(connectionString);
            connection.Open();
            return connection;
        }
    }
}
