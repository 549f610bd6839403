/*
 * Starts a Server on a new temporary file and runs the test's statements against it as one batch.
 * Dispose stops the server and deletes the file and its ".sys" companion.
 */
using System;
using System.Data.SqlClient;
using System.IO;

namespace SqlServer.Tests
{
    /// <summary>The SQL Server stand-in on a new database file, with the tables and rows a test makes.</summary>
    public class Database : IDisposable
    {
        private readonly string mFile = Path.GetTempFileName();
        private readonly Server mServer;

        public Database(params string[] statements)
        {
            mServer = new Server(mFile, 0);
            using (var connection = new SqlConnection(ConnectionString))
            {
                connection.Open();
                // Statements are joined by ";\n" and sent in one ExecuteNonQuery call.
                new SqlCommand(string.Join(";\n", statements), connection).ExecuteNonQuery();
            }
        }

        public string ConnectionString
        {
            get { return mServer.ConnectionString; }
        }

        public void Dispose()
        {
            mServer.Dispose();
            File.Delete(mFile);
            File.Delete(mFile + ".sys");
        }
    }
}
