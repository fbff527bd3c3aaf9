// Stand-in for the engine's army: the party that leads it; parties join it through their Army.
using TaleWorlds.CampaignSystem.Party;

namespace TaleWorlds.CampaignSystem
{
    public sealed class Army
    {
        public Army(MobileParty leaderParty)
        {
            LeaderParty = leaderParty;
            leaderParty.Army = this;
        }

        public MobileParty LeaderParty { get; }

        // The parties of the current campaign in the army, its leader's among them.
        public IEnumerable<MobileParty> Parties => Campaign.Current.MobileParties.Where(party => party.Army == this);
    }
}
