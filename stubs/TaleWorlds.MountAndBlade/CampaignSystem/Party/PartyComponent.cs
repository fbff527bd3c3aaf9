// Stand-in for the engine's kind of a party (a lord's party, a caravan...).
namespace TaleWorlds.CampaignSystem.Party
{
    public abstract class PartyComponent
    {
    }
}
