// Stand-in for Microsoft SQL Server: listens on loopback and serves each
// TDS client connection on its own thread, backed by a SQLite database file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    public class TdsServer : IDisposable
    {
        private readonly string connectionString;
        private readonly List<TcpClient> clients = new List<TcpClient>();
        private TcpListener listener;

        public TdsServer(string databaseFile, params string[] sqlFiles)
        {
            string path = Path.GetFullPath(databaseFile);
            // The database file is deleted and rebuilt from the SQL files at each start, so no
            // data outlives the process, unlike a SQL Server database.
            if (File.Exists(path))
                File.Delete(path);
            connectionString = "Data Source=" + path + ";Version=3";
            using (SqliteConnection db = Open())
            {
                foreach (string file in sqlFiles)
                {
                    using (var cmd = new SqliteCommand(File.ReadAllText(file), db))
                        cmd.ExecuteNonQuery();
                }
            }
        }

        internal SqliteConnection Open()
        {
            var db = new SqliteConnection(connectionString);
            db.Open();
            using (var cmd = new SqliteCommand("PRAGMA busy_timeout=10000", db))
                cmd.ExecuteNonQuery();
            return db;
        }

        public int Start(int port)
        {
            // Listens on loopback only, so, unlike SQL Server, it takes no connections from other
            // hosts.
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    lock (clients)
                        clients.Add(client);
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (Exception)
            {
                // the listener was stopped
            }
        }

        private void Serve(TcpClient client)
        {
            try
            {
                client.NoDelay = true;
                using (var runner = new SqlRunner(Open()))
                    new TdsSession(client.GetStream(), runner).Run();
            }
            catch (Exception e)
            {
                if (!(e is IOException || e is SocketException || e is ObjectDisposedException))
                    Console.Error.WriteLine("SQL Server stand-in: " + e);
            }
            finally
            {
                lock (clients)
                    clients.Remove(client);
                client.Close();
            }
        }

        public void Stop()
        {
            if (listener != null)
                listener.Stop();
            lock (clients)
            {
                foreach (TcpClient client in clients)
                    client.Close();
                clients.Clear();
            }
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
