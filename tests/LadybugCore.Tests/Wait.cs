using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace LadybugCore.Tests
{
    public static class Wait
    {
        /// <summary>
        /// Polls the condition until it holds or the timeout passes; returns its last value.
        /// </summary>
        public static bool Until(Func<bool> condition, int timeoutMs = 5000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > timeoutMs)
                    return condition();
                Thread.Sleep(10);
            }
            return true;
        }

        /// <summary>
        /// A loopback port that nothing listens on.
        /// </summary>
        public static int FreePort()
        {
            // Port 0 lets the OS pick; after Stop, another process may take the port before it is
            // used.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
