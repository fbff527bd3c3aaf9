// Stand-in for the engine's development of a hero: skill experience, focus, attributes and the
// points not spent yet. A skill's level L needs 10·L² experience in all; focus multiplies what a
// skill learns.
using TaleWorlds.Core;

namespace TaleWorlds.CampaignSystem.CharacterDevelopment
{
    public sealed class HeroDeveloper
    {
        private readonly Dictionary<SkillObject, int> _skillXps = new Dictionary<SkillObject, int>();
        private readonly Dictionary<SkillObject, int> _focus = new Dictionary<SkillObject, int>();

        internal HeroDeveloper(Hero hero)
        {
            Hero = hero;
        }

        public Hero Hero { get; }

        internal Dictionary<CharacterAttribute, int> Attributes { get; } = new Dictionary<CharacterAttribute, int>();

        public int TotalXp { get; private set; }

        public int UnspentAttributePoints { get; set; }

        public int UnspentFocusPoints { get; set; }

        private static int XpForLevel(int level) => 10 * level * level;

        public int GetFocus(SkillObject skill) => _focus.GetValueOrDefault(skill);

        public float GetFocusFactor(SkillObject skill) => 1f + GetFocus(skill);

        public int GetSkillXpProgress(SkillObject skill) =>
            _skillXps.GetValueOrDefault(skill, XpForLevel(Hero.GetSkillValue(skill))) - XpForLevel(Hero.GetSkillValue(skill));

        public void InitializeSkillXp(SkillObject skill)
        {
            _skillXps[skill] = XpForLevel(Hero.GetSkillValue(skill));
        }

        public void ChangeSkillLevel(SkillObject skill, int changeAmount, bool shouldNotify = true)
        {
            Hero.SetSkillValue(skill, Hero.GetSkillValue(skill) + changeAmount);
            InitializeSkillXp(skill);
        }

        // The hero gains the experience; the skill learns it times its focus factor and rises a
        // level for each step it reaches.
        public void AddSkillXp(SkillObject skill, float rawXp, bool isAffectedByFocusFactor = true, bool shouldNotify = true)
        {
            TotalXp += (int)rawXp;
            var level = Hero.GetSkillValue(skill);
            var xp = _skillXps.GetValueOrDefault(skill, XpForLevel(level)) + (int)(isAffectedByFocusFactor ? rawXp * GetFocusFactor(skill) : rawXp);
            _skillXps[skill] = xp;
            while (xp >= XpForLevel(level + 1))
                level++;
            Hero.SetSkillValue(skill, level);
        }

        public void AddFocus(SkillObject skill, int changeAmount, bool checkUnspentFocusPoints = true)
        {
            if (checkUnspentFocusPoints)
                UnspentFocusPoints -= changeAmount;
            _focus[skill] = GetFocus(skill) + changeAmount;
        }

        public void AddAttribute(CharacterAttribute attribute, int changeAmount, bool checkUnspentPoints = true)
        {
            if (checkUnspentPoints)
                UnspentAttributePoints -= changeAmount;
            Attributes[attribute] = Attributes.GetValueOrDefault(attribute) + changeAmount;
        }
    }
}
