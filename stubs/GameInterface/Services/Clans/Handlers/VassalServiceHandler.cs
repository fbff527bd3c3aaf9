// Stand-in for the coop framework's handler of a clan pledging itself to a kingdom: the clan and the
// kingdom are found by their ids and the clan joins the kingdom.
using Common.Messaging;
using Common.Network;
using GameInterface.Services.ObjectManager;
using GameInterface.Services.Players;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;

namespace GameInterface.Services.Clans.Handlers
{
    public class VassalServiceHandler : IHandler
    {
        private readonly IObjectManager objectManager;
        private readonly IPlayerManager playerManager;
        private readonly INetwork network;

        public VassalServiceHandler(IObjectManager objectManager, IPlayerManager playerManager, INetwork network)
        {
            this.objectManager = objectManager;
            this.playerManager = playerManager;
            this.network = network;
        }

        // Whether the clan is in the kingdom afterwards.
        public bool ApplyVassalage(string clanId, string heroId, string kingdomId)
        {
            if (!objectManager.TryGetObject(clanId, out Clan clan) || !objectManager.TryGetObject(kingdomId, out Kingdom kingdom))
                return false;
            ChangeKingdomAction.ApplyByJoinToKingdom(clan, kingdom);
            return clan.Kingdom == kingdom;
        }
    }
}
