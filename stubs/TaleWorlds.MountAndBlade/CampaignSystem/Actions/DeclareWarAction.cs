// Stand-in for the engine's declaration of war, here the one a kingdom's decision makes.
namespace TaleWorlds.CampaignSystem.Actions
{
    public static class DeclareWarAction
    {
        public static void ApplyByKingdomDecision(IFaction faction1, IFaction faction2)
        {
            FactionManager.DeclareWar(faction1, faction2);
        }
    }
}
