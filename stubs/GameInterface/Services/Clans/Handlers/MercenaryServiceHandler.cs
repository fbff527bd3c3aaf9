// Stand-in for the coop framework's handler of a clan taking mercenary service: the clan and the
// kingdom are found by their ids and the clan serves the kingdom.
using Common.Messaging;
using Common.Network;
using GameInterface.Services.ObjectManager;
using GameInterface.Services.Players;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;

namespace GameInterface.Services.Clans.Handlers
{
    public class MercenaryServiceHandler : IHandler
    {
        private readonly IObjectManager objectManager;
        private readonly IPlayerManager playerManager;
        private readonly INetwork network;

        public MercenaryServiceHandler(IObjectManager objectManager, IPlayerManager playerManager, INetwork network)
        {
            this.objectManager = objectManager;
            this.playerManager = playerManager;
            this.network = network;
        }

        public void ApplyMercenaryService(string clanId, string heroId, string kingdomId)
        {
            if (objectManager.TryGetObject(clanId, out Clan clan) && objectManager.TryGetObject(kingdomId, out Kingdom kingdom))
                ChangeKingdomAction.ApplyByJoinFactionAsMercenary(clan, kingdom);
        }
    }
}
