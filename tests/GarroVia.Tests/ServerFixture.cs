using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using Xunit;

namespace GarroVia.Tests
{
    [CollectionDefinition("Server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }

    /// <summary>
    /// Starts the server stand-in (stubs/Servers, built with the tests) on a free port of 127.0.0.1
    /// for the tests of the "Server" collection and stops it after them. GARROVIA_API_URL,
    /// ALRELIO_API_URL and ORANGE_API_URL point at it from the load of the test assembly on, since
    /// the clients read them once. State is shared: use a new email in each test.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        private static string url;
        public string Url { get { return url; } }
        private readonly Process process;

        [ModuleInitializer]
        internal static void PointClients()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            foreach (var name in new[] { "GARROVIA_API_URL", "ALRELIO_API_URL", "ORANGE_API_URL" })
                Environment.SetEnvironmentVariable(name, url);
        }

        public ServerFixture()
        {
            string dir = Path.GetDirectoryName(typeof(ServerFixture).Assembly.Location);
            string dll = Path.GetFullPath(Path.Combine(dir, "../../../../../stubs/Servers/bin", new DirectoryInfo(dir).Parent.Name, "net10.0/Servers.dll"));
            process = Process.Start(new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet", "\"" + dll + "\" --urls " + Url) { UseShellExecute = false });
            using (var client = new HttpClient())
                for (int i = 0; ; i++)
                {
                    try
                    {
                        if (client.GetAsync(Url + "/purchase/ready").Result.IsSuccessStatusCode) break;
                    }
                    catch (AggregateException) when (i < 200 && !process.HasExited)
                    {
                        Thread.Sleep(100);
                    }
                }
        }

        /// <summary>Calls a route of the stand-in, e.g. Post("/test/credits", "{...}").</summary>
        public HttpResponseMessage Post(string path, string json)
        {
            using (var client = new HttpClient())
                return client.PostAsync(Url + path, new StringContent(json, Encoding.UTF8, "application/json")).Result;
        }

        public void Dispose()
        {
            process.Kill(true);
            process.Dispose();
        }
    }
}
