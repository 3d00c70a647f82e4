using System;
using System.Data;
using System.Data.OleDb;
using System.Linq;

namespace Zendeza.Data.Archive
{
    /// <summary>
    /// Access Database Context
    /// </summary>
    public class ResourceContext
    {
        /// <summary>
        /// Source Data Path
        /// </summary>
        private string fullPath;

        /// <summary>
        /// Source Connection String
        /// </summary>
        private string connectionString;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="fullPath">Full path of database file</param>
        public ResourceContext(string fullPath)
        {
            this.FullPath = fullPath;
            // The path is appended as it is, so a path containing ';' would change the meaning of
            // the connection string.
            this.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;data source=" + fullPath;
        }

        /// <summary>
        /// Full path of database file
        /// </summary>
        public string FullPath
        {
            get { return fullPath; }
            private set { fullPath = value; }
        }

        /// <summary>
        /// Connection String
        /// </summary>
        public string ConnectionString
        {
            get { return connectionString; }
            private set { connectionString = value; }
        }

        /// <summary>
        /// Create data table from query
        /// </summary>
        /// <param name="query">SQL Query</param>
        /// <returns>Query Data Table</returns>
        public DataTable CreateQueryDataTable(string query)
        {
            // The adapter, its command and connection and the builder are disposed on return.
            using OleDbDataAdapter dataAdapter = new OleDbDataAdapter(query, ConnectionString);
            using OleDbCommand command = dataAdapter.SelectCommand;
            using OleDbConnection connection = command.Connection;
            using OleDbCommandBuilder cmdBuilder = new OleDbCommandBuilder(dataAdapter);
            DataTable queryResult = new DataTable();

            // Fill opens the connection and closes it again after reading.
            dataAdapter.Fill(queryResult);

            return queryResult;
        }
    }
}
