// Stand-in for the coop framework's message that a player's connection opened.
using Common.Messaging;
using LiteNetLib;

namespace Coop.Core.Server.Connections.Messages
{
    public sealed class PlayerConnected : IMessage
    {
        public PlayerConnected(NetPeer playerPeer)
        {
            PlayerPeer = playerPeer;
        }

        public NetPeer PlayerPeer { get; }
    }
}
