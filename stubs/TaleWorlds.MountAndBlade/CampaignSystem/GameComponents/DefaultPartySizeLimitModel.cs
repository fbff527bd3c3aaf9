// Stand-in for the engine's default party size model: one size for every party, and a garrison's
// size by whether its settlement is a castle or a town.
using TaleWorlds.CampaignSystem.ComponentInterfaces;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Settlements;

namespace TaleWorlds.CampaignSystem.GameComponents
{
    public class DefaultPartySizeLimitModel : PartySizeLimitModel
    {
        public override ExplainedNumber GetPartyMemberSizeLimit(PartyBase party, bool isCurrentlyAtSea, bool includeDescriptions = false)
        {
            return new ExplainedNumber(100f, includeDescriptions);
        }

        public override ExplainedNumber CalculateGarrisonPartySizeLimit(Settlement settlement, bool includeDescriptions = false)
        {
            return new ExplainedNumber(settlement.IsCastle ? 150f : 200f, includeDescriptions);
        }
    }
}
