// Stand-in for the coop framework's player manager: the player behind each connection.
using GameInterface.Services.Players.Data;
using LiteNetLib;
using TaleWorlds.CampaignSystem;

namespace GameInterface.Services.Players
{
    public interface IPlayerManager
    {
        bool TryGetPlayer(NetPeer peer, out Player player);

        bool TryGetPlayer(Hero hero, out Player player);

        IEnumerable<Player> Players { get; }

        bool IsConnected(Player player);

        bool TryGetPeer(string controllerId, out NetPeer peer);
    }
}
