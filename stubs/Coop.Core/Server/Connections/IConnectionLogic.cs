// Stand-in for the coop framework's server side of one player's connection.
using LiteNetLib;

namespace Coop.Core.Server.Connections
{
    public interface IConnectionLogic
    {
        NetPeer Peer { get; }

        IConnectionState State { get; }
    }
}
