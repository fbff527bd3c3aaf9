// Stand-in for the coop framework's server network: it listens on a port and keeps, in order,
// every message it sends to all players, and every one it sends to one player.
using Common.Messaging;
using LiteNetLib;

namespace Common.Network
{
    public sealed class ServerNetwork : INetwork
    {
        private readonly List<IMessage> _sent = new List<IMessage>();

        public int Port { get; private set; }

        public IReadOnlyList<IMessage> Sent
        {
            get { lock (_sent) return _sent.ToArray(); }
        }

        public void Start(int port)
        {
            Port = port;
        }

        public void SendAll(IMessage message)
        {
            lock (_sent)
                _sent.Add(message);
        }

        private readonly List<(NetPeer Peer, IMessage Message)> _sentTo = new List<(NetPeer Peer, IMessage Message)>();

        public IReadOnlyList<(NetPeer Peer, IMessage Message)> SentTo
        {
            get { lock (_sentTo) return _sentTo.ToArray(); }
        }

        public void Send(NetPeer netPeer, IMessage message)
        {
            lock (_sentTo)
                _sentTo.Add((netPeer, message));
        }

        // The stand-in has no queue to skip, so a message sent at once is sent like any other.
        public void SendImmediate(NetPeer netPeer, IMessage message) => Send(netPeer, message);
    }
}
