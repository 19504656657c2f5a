using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using EVMETOR.Core;

namespace EVMETOR.Food.Tools.Tests
{
    /// <summary>
    /// Starts the member service stand-in in-process, with its seed data, on a free loopback port
    /// and points AppConfig.WebAddress at it, as the program's configuration does.
    /// </summary>
    public class TestServer : IDisposable
    {
        readonly MemberServer.MemberServer _server;

        public TestServer()
        {
            int port = FreePort();
            _server = new MemberServer.MemberServer(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed.json"));
            _server.Start("http://127.0.0.1:" + port + "/");
            Singleton<AppConfig>.Instance = new AppConfig { WebAddress = "http://127.0.0.1:" + port, CurrentOperator = "1001" };
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            _server.Dispose();
        }
    }
}
