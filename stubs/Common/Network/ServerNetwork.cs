// Stand-in for the coop framework's server network: it listens on a port and keeps, in order,
// every message it sends to all players.
using Common.Messaging;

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
    }
}
