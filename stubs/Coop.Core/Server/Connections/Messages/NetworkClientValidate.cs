// Stand-in for the coop framework's handshake message in which a client names its player.
using Common.Messaging;

namespace Coop.Core.Server.Connections.Messages
{
    public sealed class NetworkClientValidate : IMessage
    {
        public NetworkClientValidate(string playerId)
        {
            PlayerId = playerId;
        }

        public string PlayerId { get; }
    }
}
