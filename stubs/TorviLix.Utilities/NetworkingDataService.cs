// Stand-in for the maker's TorviLix.Utilities.LowLevelNetworking: the role settings a UdpBase is
// built with (host = server side, client = discovery side).

namespace TorviLix.Utilities.LowLevelNetworking;

public class NetworkingDataService
{
    public bool IsHost { get; set; }
    public bool IsClient { get; set; }
}
