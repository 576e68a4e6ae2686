/*
 * Finds a server by UDP broadcast. The constructor registers a handler for "Pong" replies. When
 * asked to, it starts listening on a background task and begins broadcasting "Ping" over a range
 * of ports, for up to five rounds one second apart. The first Pong reply sets ServerLocation,
 * which ends the search, and HttpUtil2 later reads ServerLocation to build its base address.
 */
using TorviLix.Utilities.LowLevelNetworking;
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace SYRORIX.JobScheduler.Client.UI.Services
{
    public class NetworkDiscovery : UdpBase
    {
        /// <summary>
        /// Created afresh by each DiscoverServer call; once cancelled, no further Pings are sent
        /// and the round loop exits.
        /// </summary>
        protected CancellationTokenSource DiscoverServerCancellationToken;
        public IPEndPoint ServerLocation { get; set; }
        public NetworkDiscovery(int port, bool startDiscovery) : base(new NetworkingDataService() { IsClient = true})
        {
            Port = port;
            On("Pong", Pong);
            if (startDiscovery)
            {
                Task.Run(() => { StartListiningForMessages(); });
                // Not awaited, so the first round of Pings runs synchronously inside the
                // constructor up to the first Task.Delay, and later rounds continue after the
                // constructor returns.
                DiscoverServer();
            }
        }

        protected async Task DiscoverServer()
        {
            DiscoverServerCancellationToken = new CancellationTokenSource();
            var ct = DiscoverServerCancellationToken.Token;

            for (var attempt = 0; attempt < 5; attempt++)
            {
                // Scans MaxAmountOfServers consecutive ports from Port, e.g. Port 5000 with
                // MaxAmountOfServers 3 pings 5000, 5001 and 5002.
                for (var port = Port; port < (Port + MaxAmountOfServers); port++)
                {
                    try
                    {
                        if (!ct.IsCancellationRequested)
                            EmitBroadcast("Ping", port);
                    }
                    catch (Exception ex)
                    {
                        //Eat the message
                    }

                    if (ServerLocation != null)
                        break;
                }
                if (ct.IsCancellationRequested || ServerLocation != null)
                    break;
                await Task.Delay(1000);
            }
        }

        private void Pong()
        {
            // The server port is the reply's source port minus 1001, e.g. a Pong from port 6001
            // yields 5000.
            ServerLocation = new IPEndPoint(LastMessageFrom.Address, LastMessageFrom.Port - 1001);
        }
    }
}
