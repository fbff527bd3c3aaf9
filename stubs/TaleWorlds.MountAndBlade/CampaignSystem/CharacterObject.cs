// Stand-in for the campaign's character: a troop, or the character of a hero.
using TaleWorlds.Core;

namespace TaleWorlds.CampaignSystem
{
    public class CharacterObject : BasicCharacterObject
    {
        public CharacterObject(string stringId) : base(stringId)
        {
        }

        public Occupation Occupation { get; set; }

        public bool IsTemplate { get; set; }

        public Hero HeroObject { get; internal set; }

        public bool IsHero => HeroObject != null;

        public CharacterObject OriginalCharacter { get; private set; }

        internal Dictionary<SkillObject, int> Skills { get; } = new Dictionary<SkillObject, int>();

        public int GetSkillValue(SkillObject skill) => Skills.GetValueOrDefault(skill);

        /// <summary>
        /// Tier can be set freely in this stub, unlike the game, where a troop's tier is derived
        /// from its level.
        /// </summary>
        public int Tier { get; set; }

        public int Level { get; set; }

        public FormationClass DefaultFormationClass { get; set; }

        public bool IsMounted { get; set; }

        public bool IsRanged { get; set; }

        public CharacterObject[] UpgradeTargets { get; set; }

        public Equipment FirstBattleEquipment { get; set; }

        // A new character copied from a template: its name, culture, sex, race and body.
        internal static CharacterObject CreateFrom(CharacterObject template)
        {
            return new CharacterObject(template.StringId)
            {
                Name = new TaleWorlds.Localization.TextObject(template.Name.ToString()),
                Culture = template.Culture,
                IsFemale = template.IsFemale,
                Race = template.Race,
                BodyPropertyRange = template.BodyPropertyRange,
                OriginalCharacter = template,
            };
        }
    }
}
