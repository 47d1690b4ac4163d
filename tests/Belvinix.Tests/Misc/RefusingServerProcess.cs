using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace Belvinix.Tests.Misc
{
    /// <summary>
    /// The licence-server stand-in (stubs/LicenseServer) as a program of its own, at a port the system hands out, so that
    /// test runs going on at once do not meet on one port.
    /// </summary>
    public sealed class RefusingServerProcess : IDisposable
    {
        readonly Process _server;

        public RefusingServerProcess()
        {
            Url = FreeUrl();
            _server = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LicenseServer.exe") + "\" " + Url)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardInput = true,
            });
            _server.StandardOutput.ReadLine();
        }

        public string Url { get; private set; }

        /// <summary>A licence-server address at a local port that nothing listens on.</summary>
        public static string FreeUrl()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return "net.tcp://localhost:" + port + "/License";
        }

        public void Dispose()
        {
            _server.Kill();
            _server.WaitForExit();
        }
    }
}
