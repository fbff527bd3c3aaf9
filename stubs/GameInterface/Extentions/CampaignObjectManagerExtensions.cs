// Stand-in for the coop framework's campaign object helpers: the parties that players lead.
using GameInterface.Services.MobileParties.Extensions;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Party;

namespace GameInterface.Extentions
{
    public static class CampaignObjectManagerExtensions
    {
        public static IEnumerable<MobileParty> GetPlayerMobileParties(this CampaignObjectManager objectManager) =>
            objectManager.MobileParties.Where(party => party.IsPlayerParty());
    }
}
