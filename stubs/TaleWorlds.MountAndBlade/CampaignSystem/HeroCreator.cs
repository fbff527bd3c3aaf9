// Stand-in for the engine's hero factory: heroes made from a character, and newborns.
using TaleWorlds.Core;

namespace TaleWorlds.CampaignSystem
{
    public static class HeroCreator
    {
        // A template is copied into the hero's own character; the hero is of its culture and wears
        // its default gear. The stand-in's heroes do not age, so the days are not kept.
        public static Hero CreateHero(CharacterObject character, bool useCharacterAsTemplate, CampaignTime birthDay, CampaignTime deathDay)
        {
            var own = useCharacterAsTemplate ? CharacterObject.CreateFrom(character) : character;
            var culture = (CultureObject)((BasicCharacterObject)own).Culture;
            return new Hero(Guid.NewGuid().ToString("N"), own)
            {
                Culture = culture,
                BattleEquipment = culture.DefaultBattleEquipmentRoster?.DefaultEquipment,
                StealthEquipment = culture.DefaultStealthEquipmentRoster,
            };
        }

        // The child is made from the parent of its sex and born into its father's clan.
        public static Hero DeliverOffSpring(Hero mother, Hero father, bool isOffspringFemale)
        {
            var child = CreateHero((isOffspringFemale ? mother : father).CharacterObject, true, default, default);
            child.Clan = father.Clan;
            return child;
        }
    }
}
