// Stand-in for the engine's entry of a troop list: the character, how many, how many wounded, and
// their experience.
namespace TaleWorlds.CampaignSystem.Roster
{
    public struct TroopRosterElement
    {
        public TroopRosterElement(CharacterObject character)
        {
            Character = character;
        }

        public CharacterObject Character { get; }

        public int Number { get; internal set; }

        public int WoundedNumber { get; internal set; }

        public int Xp { get; internal set; }
    }
}
