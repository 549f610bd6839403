// Stand-in for SQL Server: listens on 127.0.0.1 and answers System.Data.SqlClient over TDS
// (pre-login without encryption, login, SQL batches, sp_executesql), handing each statement to
// SQLite. Written from the TDS protocol description and from what the client sends.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Mono.Data.Sqlite;

namespace SqlServer
{
    /// <summary>
    /// A stand-in for SQL Server on 127.0.0.1. Its data is the SQLite file that the caller names;
    /// the file with ".sys" appended is attached as the schema <c>sys</c>, whose tables the caller
    /// creates and fills as the catalogue views it needs.
    /// </summary>
    public sealed class Server : IDisposable
    {
        private readonly TcpListener mListener;
        private readonly string mDatabaseFile;
        private readonly List<TcpClient> mClients = new List<TcpClient>();
        private readonly int mPort;

        static Server()
        {
            // Registered once, before any session opens a connection that binds them.
            SqliteFunction.RegisterFunction(typeof(ObjectName));
            SqliteFunction.RegisterFunction(typeof(ColName));
            SqliteFunction.RegisterFunction(typeof(XmlSchemaNamespace));
        }

        /// <summary>
        /// Starts listening on 127.0.0.1 at the given port; port 0 picks a free one.
        /// </summary>
        public Server(string databaseFile, int port)
        {
            mDatabaseFile = databaseFile;
            mListener = new TcpListener(IPAddress.Loopback, port);
            mListener.Start();
            mPort = ((IPEndPoint)mListener.LocalEndpoint).Port;
            new Thread(Accept) { IsBackground = true }.Start();
        }

        /// <summary>A connection string for System.Data.SqlClient that reaches this server.</summary>
        public string ConnectionString
        {
            get { return "Data Source=127.0.0.1," + mPort + ";User ID=sa;Password=sa"; }
        }

        public void Dispose()
        {
            mListener.Stop();
            lock (mClients)
                foreach (TcpClient client in mClients)
                    client.Close();
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = mListener.AcceptTcpClient();
                    lock (mClients)
                        mClients.Add(client);
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private void Serve(TcpClient client)
        {
            try
            {
                using (client)
                using (SqliteConnection db = new SqliteConnection("Data Source=" + mDatabaseFile))
                {
                    db.Open();
                    using (SqliteCommand attach = db.CreateCommand())
                    {
                        attach.CommandText = "ATTACH DATABASE @file AS sys";
                        attach.Parameters.AddWithValue("@file", mDatabaseFile + ".sys");
                        attach.ExecuteNonQuery();
                    }
                    Catalogue.Connection = db;
                    NetworkStream stream = client.GetStream();
                    byte type;
                    byte[] message;
                    while ((message = Tds.Read(stream, out type)) != null)
                    {
                        Tds reply = new Tds();
                        // PRELOGIN, LOGIN7, SQL batch and RPC (sp_executesql).
                        switch (type)
                        {
                            case 0x12: reply.PreLogin(); break;
                            case 0x10: reply.LoginAck(); break;
                            case 0x01: Run(db, Tds.Batch(message), null, reply, false); break;
                            case 0x03:
                                List<KeyValuePair<string, object>> parameters = Tds.Rpc(message);
                                Run(db, (string)parameters[0].Value, parameters.GetRange(2, parameters.Count - 2), reply, true);
                                break;
                            default: reply.Error(50000, "Unsupported request type " + type); reply.Done(0xFD, 0x02, 0); break;
                        }
                        reply.Send(stream);
                    }
                }
            }
            catch (Exception)
            {
                // The session ends with its client, or on a request that the stand-in can't read.
            }
        }

        /// <summary>
        /// Runs the statements of a batch, or of an sp_executesql call, and writes their result
        /// sets. SQLite reads the project's T-SQL as it is ([names], SELECT ALL, @parameters). An
        /// SQLite error is answered as an SQL error (class 16, numbered by its SQLite code).
        /// </summary>
        private static void Run(SqliteConnection db, string text, List<KeyValuePair<string, object>> parameters, Tds reply, bool procedure)
        {
            byte done = procedure ? (byte)0xFE : (byte)0xFD;
            try
            {
                using (SqliteCommand command = db.CreateCommand())
                {
                    command.CommandText = text;
                    if (parameters != null)
                        foreach (KeyValuePair<string, object> parameter in parameters)
                            command.Parameters.AddWithValue(parameter.Key, parameter.Value);
                    SqliteDataReader reader = command.ExecuteReader();
                    do
                    {
                        if (reader.FieldCount > 0)
                            reply.Result(reader, procedure ? (byte)0xFF : (byte)0xFD);
                    }
                    while (reader.NextResult());
                    reader.Close();
                    reply.Done(done, 0x10, Math.Max(reader.RecordsAffected, 0));
                }
            }
            catch (SqliteException e)
            {
                reply.Error((int)e.ErrorCode, e.Message.Replace(Environment.NewLine, " ").Replace("\n", " "));
                reply.Done(done, 0x02, 0);
            }
        }
    }

    /// <summary>
    /// OBJECT_NAME, COL_NAME and xml_schema_namespace, answered from the caller's sys.tables,
    /// sys.views and sys.columns, and sys.schemas, sys.xml_schema_collections and
    /// sys.xml_schema_namespaces (whose column <c>definition</c> keeps each schema's text), through
    /// the connection of the session that runs them.
    /// </summary>
    internal static class Catalogue
    {
        [ThreadStatic]
        public static SqliteConnection Connection;

        public static object Lookup(string sql, object[] args)
        {
            using (SqliteCommand command = Connection.CreateCommand())
            {
                command.CommandText = sql;
                for (int i = 0; i < args.Length; i++)
                    command.Parameters.AddWithValue("@p" + i, args[i]);
                return command.ExecuteScalar() ?? DBNull.Value;
            }
        }
    }

    [SqliteFunction(Name = "OBJECT_NAME", Arguments = 1, FuncType = FunctionType.Scalar)]
    internal class ObjectName : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            return Catalogue.Lookup("SELECT name FROM sys.tables WHERE object_id = @p0 UNION ALL SELECT name FROM sys.views WHERE object_id = @p0", args);
        }
    }

    [SqliteFunction(Name = "COL_NAME", Arguments = 2, FuncType = FunctionType.Scalar)]
    internal class ColName : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            return Catalogue.Lookup("SELECT name FROM sys.columns WHERE object_id = @p0 AND column_id = @p1", args);
        }
    }

    [SqliteFunction(Name = "xml_schema_namespace", Arguments = 2, FuncType = FunctionType.Scalar)]
    internal class XmlSchemaNamespace : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            return Catalogue.Lookup("SELECT group_concat(n.definition, '') FROM sys.xml_schema_collections c JOIN sys.schemas s ON s.schema_id = c.schema_id " +
                "JOIN sys.xml_schema_namespaces n ON n.xml_collection_id = c.xml_collection_id WHERE s.name = @p0 AND c.name = @p1", args);
        }
    }
}
