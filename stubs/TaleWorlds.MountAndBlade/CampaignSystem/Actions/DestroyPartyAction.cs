// Stand-in for the engine's end of a party: a disbanded party is no longer active or on the map.
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Settlements;

namespace TaleWorlds.CampaignSystem.Actions
{
    public static class DestroyPartyAction
    {
        public static void ApplyForDisbanding(MobileParty disbandParty, Settlement relatedSettlement)
        {
            disbandParty.IsActive = false;
            Campaign.Current?.MobileParties.Remove(disbandParty);
        }
    }
}
