// Stand-in for the coop framework's message that a player's connection closed.
using Common.Messaging;
using LiteNetLib;

namespace Common.Network.Messages
{
    public sealed class PlayerDisconnected : IMessage
    {
        public PlayerDisconnected(NetPeer playerId, DisconnectInfo disconnectInfo)
        {
            PlayerId = playerId;
            DisconnectInfo = disconnectInfo;
        }

        public NetPeer PlayerId { get; }

        public DisconnectInfo DisconnectInfo { get; }
    }
}
