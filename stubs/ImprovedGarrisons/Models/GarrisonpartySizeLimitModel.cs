// Stand-in for Improved Garrisons' (ImprovedGarrisons.dll) party size model: the game's size, and more men for a garrison.
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.GameComponents;
using TaleWorlds.CampaignSystem.Party;

namespace ImprovedGarrisons.Models
{
    public class GarrisonpartySizeLimitModel : DefaultPartySizeLimitModel
    {
        public const float GarrisonBonus = 50f;

        public override ExplainedNumber GetPartyMemberSizeLimit(PartyBase party, bool isCurrentlyAtSea, bool includeDescriptions = false)
        {
            var result = base.GetPartyMemberSizeLimit(party, isCurrentlyAtSea, includeDescriptions);
            if (party.MobileParty?.IsGarrison == true)
                result.Add(GarrisonBonus);
            return result;
        }
    }
}
