// Stand-in for the engine's keeper of the campaign's objects: the current campaign's parties.
using TaleWorlds.CampaignSystem.Party;

namespace TaleWorlds.CampaignSystem
{
    public sealed class CampaignObjectManager
    {
        public IReadOnlyList<MobileParty> MobileParties => Campaign.Current?.MobileParties ?? new List<MobileParty>();
    }
}
