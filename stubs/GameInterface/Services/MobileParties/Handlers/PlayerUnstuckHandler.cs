// Stand-in for the coop framework's handler of a player's coop.unstuck on the server: the player's
// party is moved to the gate of the nearest settlement.
using Common.Messaging;
using Common.Network;
using GameInterface.Services.ObjectManager;
using GameInterface.Services.Players;
using GameInterface.Services.Players.Data;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Settlements;

namespace GameInterface.Services.MobileParties.Handlers
{
    public class PlayerUnstuckHandler : IHandler
    {
        private readonly IObjectManager objectManager;
        private readonly IPlayerManager playerManager;
        private readonly INetwork network;

        public PlayerUnstuckHandler(IObjectManager objectManager, IPlayerManager playerManager, INetwork network)
        {
            this.objectManager = objectManager;
            this.playerManager = playerManager;
            this.network = network;
        }

        public void ApplyServerUnstuck(Player player)
        {
            if (!objectManager.TryGetObject(player.MobilePartyId, out MobileParty party))
                return;
            var nearest = Settlement.All?.OrderBy(settlement => settlement.GatePosition.DistanceSquared(party.Position)).FirstOrDefault();
            if (nearest != null)
                party.Position = nearest.GatePosition;
        }
    }
}
