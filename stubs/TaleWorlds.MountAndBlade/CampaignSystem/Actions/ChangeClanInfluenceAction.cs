// Stand-in for the engine's change of a clan's influence.
namespace TaleWorlds.CampaignSystem.Actions
{
    public static class ChangeClanInfluenceAction
    {
        public static void Apply(Clan clan, float amount)
        {
            clan.Influence += amount;
        }
    }
}
