using EmbedIO;
using EmbedIO.WebApi;
using Obnevio.EmailArchive.EmbeddedServer.Controllers;
using Obnevio.EmailArchive.EmbeddedServer.Modules;
using Obnevio.EmailArchive.Models;
using System;
using System.Net.NetworkInformation;

namespace Obnevio.EmailArchive.EmbeddedServer
{
    /// <summary>
    /// This class manages the local HTTP webserver that hosts a web interface exposing the necessary configuration options.
    /// In order to share singular configuration data between the Windows Service and the tray application being run on a user session,
    /// all of the configuration data is stored and retrieved using a webserver that is running as part of the windows service.
    /// </summary>
    public class EmbeddedHttpServer : IDisposable
    {
        private EmbedIO.WebServer _webServer;

        private static object _lock = new object();

        private bool disposedValue;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="config">Web server configuration options.</param>
        public EmbeddedHttpServer(WebServerConfiguration config)
        {
            // The lock is static, so two servers created at once cannot pick ports from the same
            // listener snapshot.
            lock (_lock)
            {
                Port = GeneratePort(config?.Port);
                // The server binds to loopback only, so the settings pages are not reachable from
                // other machines.
                BaseUrl = $"http://{System.Net.IPAddress.Loopback}:{Port}";

                _webServer = new WebServer(BaseUrl)
                    .WithWebApi("/api/", m =>
                    {
                        m.WithController<ApiController>();
                    })
                    .WithWebApi("/page/", m =>
                    {
                        m.WithController<StaticContentController>();
                    })
                    .WithModule("/strings/", new LocalStringsModule());

                // run the server in the background
                _webServer.RunAsync();
            }
        }

        /// <summary>
        /// The base url of the local web server which is RUNNING.
        /// </summary>
        public string BaseUrl { get; }

        /// <summary>
        /// The port of the local web server which is RUNNING.
        /// </summary>
        public int Port { get; }

        /// <summary>
        /// The default port is 9653. If another component or application is already using that port, this function
        /// will increment the port at 9653 until it has found an open one.
        /// </summary>
        /// <param name="port">The desired port to check in case it is open.</param>
        /// <returns>An open port on the local machine.</returns>
        private int GeneratePort(int? port)
        {
            // For example, if 9653 and 9654 are both taken, 9655 is chosen. The port can still be
            // claimed by another process between this check and binding.
            int potentialPort = port ?? 9653;

            var properties = IPGlobalProperties.GetIPGlobalProperties();

            // the variable "activeTcpListeners" is what command line
            // "netstat -a" actually represents in the code.
            var activeTcpListeners = properties.GetActiveTcpListeners();

            // Only active TCP listeners are checked, on any address, so a port that is merely
            // connected but not listening counts as free.
            while (PortInUse(potentialPort, activeTcpListeners))
            {
                potentialPort = potentialPort + 1;
            }

            return potentialPort;
        }

        /// <summary>
        /// Returns true if <paramref name="port"/> is being used by any of <paramref name="ipEndPoints"/>,
        /// false otherwise.
        /// </summary>
        /// <param name="port">Port to check against list of IpEndPoints.</param>
        /// <param name="ipEndPoints">Array of <see cref="System.Net.IPEndPoint"/> to check.</param>
        /// <returns>True/False</returns>
        private bool PortInUse(int port, System.Net.IPEndPoint[] ipEndPoints)
        {
            bool isPortInUse = false;

            foreach (var endpoint in ipEndPoints)
            {
                if (endpoint.Port == port)
                {
                    isPortInUse = true;
                    break;
                }
            }

            return isPortInUse;
        }

        /// <summary>
        /// There is no finalizer; the server is released only by an explicit Dispose call.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (_webServer != null)
                    {
                        _webServer.Dispose();
                        _webServer = null;
                    }
                }

                disposedValue = true;
            }
        }

        /// <summary>
        /// Disposes the embedded web server.
        /// </summary>
        public void Dispose()
        {
            Dispose(disposing: true);
        }
    }
}
