// Stand-in for the engine's party that patrols around its settlement, on land or at sea.
namespace TaleWorlds.CampaignSystem.Party.PartyComponents
{
    public class PatrolPartyComponent : PartyComponent
    {
        public bool IsNaval { get; set; }
    }
}
