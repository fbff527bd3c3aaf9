// Stand-in for the coop framework's party helpers: a player party is one that a player hero leads.
using GameInterface.Services.Heroes.Extensions;
using TaleWorlds.CampaignSystem.Party;

namespace GameInterface.Services.MobileParties.Extensions
{
    public static class MobilePartyExtensions
    {
        public static bool IsPlayerParty(this MobileParty party) => party.LeaderHero?.IsPlayerHero() == true;
    }
}
