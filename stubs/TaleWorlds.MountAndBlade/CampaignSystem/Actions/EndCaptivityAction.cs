// Stand-in for the engine's end of a hero's captivity: an escaped prisoner is off his captor's
// prison list and a fugitive. The stand-in shows no notifications.
namespace TaleWorlds.CampaignSystem.Actions
{
    public static class EndCaptivityAction
    {
        public static void ApplyByEscape(Hero character, Hero facilitator, bool showNotification)
        {
            character.PartyBelongedToAsPrisoner?.PrisonRoster.AddToCounts(character.CharacterObject, -1);
            character.PartyBelongedToAsPrisoner = null;
            character.ChangeState(Hero.CharacterStates.Fugitive);
        }
    }
}
