// Stand-in for the coop framework's player manager: it finds the players added to it, by their
// connection.
using System.Collections.Concurrent;
using GameInterface.Services.Players.Data;
using LiteNetLib;
using TaleWorlds.CampaignSystem;

namespace GameInterface.Services.Players
{
    public sealed class PlayerManager : IPlayerManager
    {
        private readonly ConcurrentDictionary<NetPeer, Player> _players = new ConcurrentDictionary<NetPeer, Player>(ReferenceEqualityComparer.Instance);

        public void AddPlayer(NetPeer peer, Player player) => _players[peer] = player;

        public bool TryGetPlayer(NetPeer peer, out Player player) => _players.TryGetValue(peer, out player);

        // The player who controls the hero.
        public bool TryGetPlayer(Hero hero, out Player player)
        {
            player = _players.Values.FirstOrDefault(p => p.HeroId == hero.StringId);
            return player != null;
        }
    }
}
