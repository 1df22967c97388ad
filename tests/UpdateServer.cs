using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using common;

namespace Tests
{
    /// <summary>
    /// Serves the update-server stand-in's files (stubs/update-server) on 127.0.0.1 while a test
    /// runs, and points the shared key's UpdateServerUrl at it.
    /// </summary>
    public sealed class UpdateServer : IDisposable
    {
        private readonly HttpListener m_listener = new HttpListener();
        private readonly string m_root = Path.Combine(TestEnvironment.RepositoryRoot, "stubs", "update-server");

        public string Address { get; private set; }
        public int RequestCount { get; private set; }

        public UpdateServer()
        {
            // Port 0 lets the OS choose a free port; the probe is stopped so the listener can bind
            // it.
            Address = "http://127.0.0.1:" + FreePort() + "/";
            m_listener.Prefixes.Add(Address);
            m_listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
            // Written after the listener is running, so a client never reads an address that does
            // not yet answer.
            utils.setRegistryString(PartialUpdateChecker.c_updateServerUrl_RegKey, Address);
        }

        /// <summary>
        /// An address where nothing listens.
        /// </summary>
        public static string UnreachableAddress()
        {
            // The port was free when probed and nothing is started on it.
            return "http://127.0.0.1:" + FreePort() + "/";
        }

        private static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private void Serve()
        {
            while (m_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = m_listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                // Counts every request, 404s included; only the serving thread writes it.
                RequestCount++;
                // The URL path maps onto the files under m_root; a path with no file gets 404.
                string file = Path.Combine(m_root, context.Request.Url.AbsolutePath.TrimStart('/'));
                if (File.Exists(file))
                {
                    byte[] content = File.ReadAllBytes(file);
                    context.Response.ContentLength64 = content.Length;
                    context.Response.OutputStream.Write(content, 0, content.Length);
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            m_listener.Close();
            // Later checks then fail to connect instead of reaching the closed listener's port.
            utils.setRegistryString(PartialUpdateChecker.c_updateServerUrl_RegKey, UnreachableAddress());
        }
    }
}
