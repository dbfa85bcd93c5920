/*
 * Starts the RatesServer program as a child dotnet process on a loopback port chosen at run time,
 * exposes its address as ProxyUrl, and kills the process on Dispose. The constructor returns as
 * soon as a TCP connection to that port succeeds. It tries up to 150 times, 200 ms apart (about 30
 * seconds), stops early if the process exits, and then throws.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace BeldaZa.Tests.ExchangeRates
{
    /// <summary>Starts the rates stand-in (stubs/RatesServer, from its build output) on a free loopback port and stops it after.</summary>
    public sealed class RatesServerFixture : IDisposable
    {
        private readonly Process _server;

        public string ProxyUrl { get; }

        public RatesServerFixture()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Port 0 lets the OS pick a free port. The listener is stopped at once so the server
            // can bind that port.
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            this.ProxyUrl = "http://127.0.0.1:" + port;

            // bin/<Configuration>/net10.0 of the test project -> the same folder of stubs/RatesServer
            var outDir = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            // Five Parent steps go from bin/<Configuration>/net10.0 up past bin, the test project
            // and tests to the repository root. The configuration and framework folder names are
            // reused so the server build matches the test build.
            var dll = Path.Combine(outDir.Parent.Parent.Parent.Parent.Parent.FullName, "stubs", "RatesServer", "bin", outDir.Parent.Name, outDir.Name, "RatesServer.dll");
            // Output and error are redirected and read asynchronously so a full pipe buffer cannot
            // stall the server.
            var psi = new ProcessStartInfo("dotnet") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            psi.ArgumentList.Add(dll);
            psi.ArgumentList.Add("--urls");
            psi.ArgumentList.Add(this.ProxyUrl);
            this._server = Process.Start(psi);
            this._server.BeginOutputReadLine();
            this._server.BeginErrorReadLine();

            for (var i = 0; i < 150 && !this._server.HasExited; i++)
            {
                try
                {
                    using (var c = new TcpClient())
                    {
                        // A successful connect means the server is listening, so the constructor
                        // returns.
                        c.Connect(IPAddress.Loopback, port);
                        return;
                    }
                }
                catch (SocketException)
                {
                    Thread.Sleep(200);
                }
            }
            throw new InvalidOperationException("The rates stand-in did not start: " + dll);
        }

        public void Dispose()
        {
            // Kill then WaitForExit, so the process has ended before its handle is disposed.
            this._server.Kill();
            this._server.WaitForExit();
            this._server.Dispose();
        }
    }
}
