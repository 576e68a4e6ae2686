using TorviLix.Utilities.LowLevelNetworking;
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace SYRORIX.JobScheduler.Client.UI.Services
{
    public class NetworkDiscovery : UdpBase
    {
        protected CancellationTokenSource DiscoverGamesCancellationToken;
        public IPEndPoint ServerLocation { get; set; }
        public NetworkDiscovery(int port, bool startDiscovery) : base(new NetworkingDataService() { IsClient = true})
        {
            Port = port;
            On("Pong", Pong);
            if (startDiscovery)
            {
                Task.Run(() => { StartListiningForMessages(); });
                DiscoverServer();
            }
        }

        protected async Task DiscoverServer()
        {
            DiscoverGamesCancellationToken = new CancellationTokenSource();
            var ct = DiscoverGamesCancellationToken.Token;
            var message = Encoding.ASCII.GetBytes("Ping");

            for (var y = 0; y <5; y++)
            {
                for (var x = Port; x < (Port + MaxAmountOfServers); x++)
                {
                    try
                    {
                        if (!ct.IsCancellationRequested)
                            EmitBroadcast("Ping", x);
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
            ServerLocation = new IPEndPoint(LastMessageFrom.Address, LastMessageFrom.Port - 1001);
        }
    }
}
