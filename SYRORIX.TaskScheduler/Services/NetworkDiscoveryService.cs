using TorviLix.Utilities.LowLevelNetworking;
using Microsoft.Extensions.Hosting;

namespace SYRORIX.TaskScheduler.Services;

public class NetworkDiscoveryService : UdpServer
{
    public const string Ping = "Ping";
    public const string Pong = "Pong";

    /// <summary>
    /// Port and server limit are set before StartServer, which runs inside the constructor.
    /// </summary>
    public NetworkDiscoveryService(int port) : base(new NetworkingDataService() { IsHost = true })
    {
        Port = port;
        MaxAmountOfServers = 1;
        // Answers from the discovery port, so the client learns the server's address and port.
        On(Ping, () => Send(Pong, LastMessageFrom));
        StartServer();
    }

}
