// Stand-in for the maker's TorviLix.Utilities.LowLevelNetworking: real UDP messaging with ASCII text
// messages. A client binds an ephemeral port at construction, sends with EmitBroadcast to
// BroadcastAddress (loopback unless changed) and receives the replies on the same socket; a
// datagram whose text equals a name given to On runs that handler after LastMessageFrom is set.

using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace TorviLix.Utilities.LowLevelNetworking;

public class UdpBase : IDisposable
{
    /// <summary>Where EmitBroadcast sends; loopback by default, so nothing leaves the machine.</summary>
    public static IPAddress BroadcastAddress { get; set; } = IPAddress.Loopback;

    private readonly ConcurrentDictionary<string, Action> _handlers = new();
    private volatile bool _disposed;

    protected UdpClient? Client { get; set; }

    public NetworkingDataService DataService { get; }
    public int Port { get; set; }
    /// <summary>Number of consecutive ports, starting at Port, where servers may listen.</summary>
    public int MaxAmountOfServers { get; set; } = 1;
    public IPEndPoint? LastMessageFrom { get; protected set; }

    public UdpBase(NetworkingDataService dataService)
    {
        DataService = dataService ?? new NetworkingDataService();
        if (DataService.IsClient)
        {
            Client = new UdpClient(new IPEndPoint(IPAddress.Any, 0)) { EnableBroadcast = true };
        }
    }

    public void On(string message, Action handler) => _handlers[message] = handler;

    public void EmitBroadcast(string message, int port)
    {
        Send(message, new IPEndPoint(BroadcastAddress, port));
    }

    public void Send(string message, IPEndPoint to)
    {
        var client = Client ?? throw new InvalidOperationException("The socket is not open.");
        var bytes = Encoding.ASCII.GetBytes(message);
        client.Send(bytes, bytes.Length, to);
    }

    /// <summary>Blocking receive loop; returns when the object is disposed.</summary>
    public void StartListiningForMessages()
    {
        var client = Client ?? throw new InvalidOperationException("The socket is not open.");
        while (!_disposed)
        {
            IPEndPoint from = new(IPAddress.Any, 0);
            byte[] data;
            try
            {
                data = client.Receive(ref from);
            }
            catch (ObjectDisposedException) { return; }
            catch (SocketException)
            {
                // A closed socket ends the loop; an ICMP "port unreachable" from an earlier send
                // (ConnectionReset) is not fatal.
                if (_disposed) return;
                continue;
            }
            Dispatch(Encoding.ASCII.GetString(data), from);
        }
    }

    protected virtual void Dispatch(string text, IPEndPoint from)
    {
        LastMessageFrom = from;
        if (_handlers.TryGetValue(text, out var handler))
            handler();
    }

    public virtual void Dispose()
    {
        _disposed = true;
        Client?.Dispose();
        Client = null;
        GC.SuppressFinalize(this);
    }
}
