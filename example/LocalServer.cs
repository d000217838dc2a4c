using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Garneno.ServerStandIn;

namespace Example
{
    /// <summary>Starts the server stand-in on a free loopback port, in this process.</summary>
    public static class LocalServer
    {
        public static StandInServer Server { get; private set; }
        public static int Port { get; private set; }
        public static string Url => "http://127.0.0.1:" + Port + "/";

        public static void Start()
        {
            if (Server != null) return;
            // A server started again keeps the port, as the proxy setting is read once.
            if (Port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                Port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            string data = Path.Combine(Path.GetTempPath(), "server-" + Port);
            string sql = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "catalog.sql");
            Server = new StandInServer(Port, data, File.Exists(sql) ? sql : StandInServer.FindCatalogSql());
            Server.Start();
            // The built-in worker hosts are reached through the stand-in as a proxy.
            Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + Port);
            Environment.SetEnvironmentVariable("no_proxy", "127.0.0.1,localhost");
        }

        /// <summary>Stops the server stand-in, as when the product's servers can't be reached; the next Start makes a new one.</summary>
        public static void Stop()
        {
            Server?.Stop();
            Server = null;
        }

        /// <summary>Places the catalog database on the device, as a former download would have.</summary>
        public static void PlaceDatabase(string persistentDataPath, string dbName)
        {
            Directory.CreateDirectory(persistentDataPath);
            File.Copy(Server.DatabasePath, Path.Combine(persistentDataPath, dbName), true);
        }
    }
}
