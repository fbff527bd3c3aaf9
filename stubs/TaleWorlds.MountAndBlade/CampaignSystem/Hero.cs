// Stand-in for the campaign's hero, whose kind follows its character's occupation.
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.CharacterDevelopment;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.Localization;
using TaleWorlds.ObjectSystem;

namespace TaleWorlds.CampaignSystem
{
    /// <summary>
    /// Hit points here are plain numbers that start at 100 and can be set from outside, unlike the
    /// game's Hero, which takes the maximum from the character rather than storing its own.
    /// </summary>
    public class Hero : MBObjectBase
    {
        public enum CharacterStates
        {
            Active,
            Fugitive,
            Prisoner,
            Dead,
        }

        // The perks he took, and his development: a level by perk id.
        private HashSet<string> _heroPerks = new HashSet<string>();
        private Dictionary<string, int> _heroDeveloper = new Dictionary<string, int>();
        private readonly Dictionary<Hero, int> _relations = new Dictionary<Hero, int>();

        public Hero(string stringId, CharacterObject character) : base(stringId)
        {
            CharacterObject = character;
            character.HeroObject = this;
            HeroDeveloper = new HeroDeveloper(this);
        }

        public CharacterObject CharacterObject { get; }

        public bool IsLord => CharacterObject.Occupation == Occupation.Lord;

        public bool IsWanderer => CharacterObject.Occupation == Occupation.Wanderer;

        public bool IsMinorFactionHero { get; set; }

        // The game's living heroes.
        public static IEnumerable<Hero> AllAliveHeroes =>
            MBObjectManager.Instance?.GetObjectTypeList<Hero>().Where(hero => hero.IsAlive) ?? Enumerable.Empty<Hero>();

        public CultureObject Culture { get; set; }

        public Clan Clan { get; set; }

        public TextObject Name { get; private set; }

        public TextObject FirstName { get; private set; }

        public MobileParty PartyBelongedTo { get; set; }

        public PartyBase PartyBelongedToAsPrisoner { get; set; }

        public CharacterStates HeroState { get; private set; }

        public KillCharacterAction.KillCharacterActionDetail DeathMark { get; set; }

        public Equipment BattleEquipment { get; set; }

        public Equipment CivilianEquipment { get; set; }

        public MBEquipmentRoster StealthEquipment { get; set; }

        public bool IsAlive => HeroState != CharacterStates.Dead;

        public bool IsActive => HeroState == CharacterStates.Active;

        // The hero of the main party.
        public static Hero MainHero => MobileParty.MainParty?.LeaderHero;

        public int Gold { get; private set; }

        public void ChangeHeroGold(int changeAmount)
        {
            Gold += changeAmount;
        }

        public bool IsPrisoner => HeroState == CharacterStates.Prisoner;

        public static IEnumerable<Hero> DeadOrDisabledHeroes =>
            MBObjectManager.Instance?.GetObjectTypeList<Hero>().Where(hero => !hero.IsAlive) ?? Enumerable.Empty<Hero>();

        public HeroDeveloper HeroDeveloper { get; }

        public int Level { get; set; }

        public int HitPoints { get; set; } = 100;

        public int MaxHitPoints { get; set; } = 100;

        private CampaignTime _birthDay;

        public float Age => _birthDay.ElapsedYearsUntilNow;

        public void SetBirthDay(CampaignTime birthday)
        {
            _birthDay = birthday;
        }

        public bool IsChild { get; set; }

        public bool IsFemale => CharacterObject.IsFemale;

        public Hero Spouse { get; set; }

        public Hero Father { get; set; }

        public Hero Mother { get; set; }

        public TextObject EncyclopediaText { get; set; }

        public Settlement CurrentSettlement { get; set; }

        public Settlement StayingInSettlement { get; set; }

        // The troops a notable offers for recruitment, by slot; an empty slot holds none.
        public CharacterObject[] VolunteerTypes { get; set; }

        // A hero's skills are his character's.
        public int GetSkillValue(SkillObject skill) => CharacterObject.GetSkillValue(skill);

        public void SetSkillValue(SkillObject skill, int value)
        {
            CharacterObject.Skills[skill] = value;
        }

        public int GetAttributeValue(CharacterAttribute charAttribute) => HeroDeveloper.Attributes.GetValueOrDefault(charAttribute);

        /// <summary>
        /// A hero counts as wounded here only when his party's roster holds wounded men of his
        /// character, so a hero with no party is never wounded, unlike the game, which compares his
        /// hit points with his character's wounded limit.
        /// </summary>
        public bool IsWounded => PartyBelongedTo != null && PartyBelongedTo.MemberRoster.GetTroopRoster()
            .Any(element => element.Character == CharacterObject && element.WoundedNumber > 0);

        public bool IsHumanPlayerCharacter => MobileParty.MainParty?.LeaderHero == this;

        public void ChangeState(CharacterStates newState)
        {
            HeroState = newState;
        }

        public void SetName(TextObject fullName, TextObject firstName)
        {
            Name = fullName;
            FirstName = firstName;
        }

        public int GetRelation(Hero otherHero) => otherHero._relations.GetValueOrDefault(this);

        public void SetPersonalRelation(Hero otherHero, int value)
        {
            _relations[otherHero] = value;
            otherHero._relations[this] = value;
        }

        // After a load a living hero's development is rebuilt from the perks he took.
        public void AfterLoad()
        {
            if (HeroState == CharacterStates.Dead)
                return;
            _heroDeveloper.Clear();
            foreach (var perk in _heroPerks)
                _heroDeveloper[perk] = 1;
        }
    }
}
