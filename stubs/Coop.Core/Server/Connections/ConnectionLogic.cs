// Stand-in for the coop framework's connection logic: a peer and the state it has reached.
using LiteNetLib;

namespace Coop.Core.Server.Connections
{
    public sealed class ConnectionLogic : IConnectionLogic
    {
        public ConnectionLogic(NetPeer peer, IConnectionState state)
        {
            Peer = peer;
            State = state;
        }

        public NetPeer Peer { get; }

        public IConnectionState State { get; }
    }
}
