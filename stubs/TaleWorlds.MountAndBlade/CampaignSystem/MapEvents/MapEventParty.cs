// Stand-in for the engine's entry of a party on a side of a battle.
using TaleWorlds.CampaignSystem.Party;

namespace TaleWorlds.CampaignSystem.MapEvents
{
    public sealed class MapEventParty
    {
        public MapEventParty(PartyBase party)
        {
            Party = party;
        }

        public PartyBase Party { get; }
    }
}
