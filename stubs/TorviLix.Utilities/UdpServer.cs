// Stand-in for the maker's TorviLix.Utilities.LowLevelNetworking: the server side of UdpBase. StartServer
// binds Port on all addresses and receives on a background task; handlers answer with Send.

using System.Net;
using System.Net.Sockets;

namespace TorviLix.Utilities.LowLevelNetworking;

public class UdpServer : UdpBase
{
    public Task? ListenTask { get; private set; }

    public UdpServer(NetworkingDataService dataService) : base(dataService)
    {
    }

    public void StartServer()
    {
        if (ListenTask != null)
            return;
        Client?.Dispose();
        Client = new UdpClient(new IPEndPoint(IPAddress.Any, Port));
        ListenTask = Task.Run(StartListiningForMessages);
    }
}
