// Stand-in for the engine's record of wars: which factions of the current campaign are at war.
namespace TaleWorlds.CampaignSystem
{
    public static class FactionManager
    {
        public static void DeclareWar(IFaction faction1, IFaction faction2)
        {
            Campaign.Current.Wars.Add((faction1, faction2));
            Campaign.Current.Wars.Add((faction2, faction1));
        }

        public static bool IsAtWar(IFaction faction1, IFaction faction2) =>
            Campaign.Current?.Wars.Contains((faction1, faction2)) == true;

        // Whether the factions' sides are at war.
        public static bool IsAtWarAgainstFaction(IFaction faction1, IFaction faction2) => IsAtWar(faction1.MapFaction, faction2.MapFaction);
    }
}
