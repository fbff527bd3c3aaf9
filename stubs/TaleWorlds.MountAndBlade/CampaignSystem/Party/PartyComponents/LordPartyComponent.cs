// Stand-in for the engine's party of a lord.
namespace TaleWorlds.CampaignSystem.Party.PartyComponents
{
    public class LordPartyComponent : PartyComponent
    {
    }
}
