// Stand-in for the engine's making a hero a fugitive: he leaves his party, and its lead, and
// wanders. The stand-in shows no notifications.
namespace TaleWorlds.CampaignSystem.Actions
{
    public static class MakeHeroFugitiveAction
    {
        public static void Apply(Hero fugitive, bool showNotification)
        {
            var party = fugitive.PartyBelongedTo;
            if (party != null)
            {
                party.MemberRoster.AddToCounts(fugitive.CharacterObject, -1);
                if (party.LeaderHero == fugitive)
                    party.LeaderHero = null;
                fugitive.PartyBelongedTo = null;
            }
            fugitive.ChangeState(Hero.CharacterStates.Fugitive);
        }
    }
}
