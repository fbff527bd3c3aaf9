// Stand-in for the engine's killing of a hero: off his party's troop list, then dead.
namespace TaleWorlds.CampaignSystem.Actions
{
    public static class KillCharacterAction
    {
        public enum KillCharacterActionDetail
        {
            None,
            Murdered,
            DiedInBattle,
            Executed,
        }

        public static void MakeDead(Hero victim, bool leaveParty)
        {
            if (leaveParty && victim.PartyBelongedTo != null)
            {
                victim.PartyBelongedTo.MemberRoster.AddToCounts(victim.CharacterObject, -1);
                victim.PartyBelongedTo = null;
            }
            victim.ChangeState(Hero.CharacterStates.Dead);
        }
    }
}
