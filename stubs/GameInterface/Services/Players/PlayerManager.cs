// Stand-in for the coop framework's player manager: it finds the players added to it, by their
// connection. A player whose connection is removed stays known, offline.
using System.Collections.Concurrent;
using GameInterface.Services.Players.Data;
using LiteNetLib;
using TaleWorlds.CampaignSystem;

namespace GameInterface.Services.Players
{
    public sealed class PlayerManager : IPlayerManager
    {
        private readonly ConcurrentDictionary<NetPeer, Player> _players = new ConcurrentDictionary<NetPeer, Player>(ReferenceEqualityComparer.Instance);

        private readonly List<Player> _known = new List<Player>();

        public void AddPlayer(NetPeer peer, Player player)
        {
            _players[peer] = player;
            lock (_known)
                if (!_known.Contains(player))
                    _known.Add(player);
        }

        public void RemovePlayer(NetPeer peer) => _players.TryRemove(peer, out _);

        public IEnumerable<Player> Players
        {
            get { lock (_known) return _known.ToArray(); }
        }

        public bool IsConnected(Player player) => _players.Values.Contains(player);

        public bool TryGetPeer(string controllerId, out NetPeer peer)
        {
            peer = _players.FirstOrDefault(p => p.Value.ControllerId == controllerId).Key;
            return peer != null;
        }

        public bool TryGetPlayer(NetPeer peer, out Player player) => _players.TryGetValue(peer, out player);

        // The player who controls the hero.
        public bool TryGetPlayer(Hero hero, out Player player)
        {
            player = _players.Values.FirstOrDefault(p => p.HeroId == hero.StringId);
            return player != null;
        }
    }
}
