using System;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Shoreline_Tracer_Library
{
    /// <summary>
    /// Checks whether the tile servers can be reached, and watches the connection in the
    /// background so that IsConnected stays current while tiles are downloaded.
    /// </summary>
    public static class ClassInternet
    {
        /// <summary>
        /// The tile servers are Google's, so a connection to this host stands for them.
        /// </summary>
        private const string Host = "www.google.com";
        private const int Port = 443;
        private const int TimeoutMilliseconds = 5000;
        private const int WatchIntervalMilliseconds = 5000;

        private static CancellationTokenSource watchCancellation;
        private static Task watchTask;

        /// <summary>
        /// The result of the watcher's last check; false when no watcher runs.
        /// </summary>
        public static bool IsConnected { get; private set; }

        /// <summary>
        /// True when a network is up and the host accepts a connection within the timeout.
        /// </summary>
        public static async Task<bool> ConnectionExists()
        {
            if (!NetworkInterface.GetIsNetworkAvailable()) return false;

            try
            {
                using TcpClient client = new();
                await client.ConnectAsync(Host, Port).WaitAsync(TimeSpan.FromMilliseconds(TimeoutMilliseconds));

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Checks once, then keeps checking in the background until StopWatchingInternetConnection.
        /// A second call while watching does nothing.
        /// </summary>
        public static async Task StartWatchingInternetConnection()
        {
            if (watchCancellation != null) return;

            watchCancellation = new CancellationTokenSource();
            CancellationToken token = watchCancellation.Token;

            IsConnected = await ConnectionExists();

            watchTask = Task.Run(async () =>
            {
                try
                {
                    while (!token.IsCancellationRequested)
                    {
                        await Task.Delay(WatchIntervalMilliseconds, token);
                        IsConnected = await ConnectionExists();
                    }
                }
                catch (OperationCanceledException) { }
                finally
                {
                    IsConnected = false;
                }
            });
        }

        /// <summary>
        /// Ends the watcher and waits for it, after which IsConnected is false.
        /// </summary>
        public static async Task StopWatchingInternetConnection()
        {
            if (watchCancellation == null) return;

            watchCancellation.Cancel();
            if (watchTask != null) await watchTask;

            watchCancellation.Dispose();
            watchCancellation = null;
            watchTask = null;
        }
    }
}
