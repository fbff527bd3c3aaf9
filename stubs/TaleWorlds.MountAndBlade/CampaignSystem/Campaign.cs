// Stand-in for the campaign game type. A new stand-in campaign holds a few plain objects only: one
// item, one troop and one lord with his hero.
using TaleWorlds.CampaignSystem.AdvancedStartOptions;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.MapEvents;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.ObjectSystem;

namespace TaleWorlds.CampaignSystem
{
    public class Campaign : GameType
    {
        public Campaign(CampaignGameMode gameMode, AdvancedStartOptionsData advancedStartOptions)
        {
        }

        // The campaign is the current game's type.
        public static Campaign Current => Game.Current?.GameType as Campaign;

        public MapEventManager MapEventManager { get; } = new MapEventManager();

        public MenuContext CurrentMenuContext { get; internal set; }

        public MobileParty MainParty { get; set; }

        internal List<MobileParty> MobileParties { get; } = new List<MobileParty>();

        internal List<Settlement> Settlements { get; } = new List<Settlement>();

        internal HashSet<(IFaction, IFaction)> Wars { get; } = new HashSet<(IFaction, IFaction)>();

        protected internal override void OnNewGameCreated(Game game)
        {
            var objects = MBObjectManager.Instance;
            objects.RegisterObject(new ItemObject("stand_in_item"));
            objects.RegisterObject(new CharacterObject("stand_in_troop") { Occupation = Occupation.Soldier });
            var lord = objects.RegisterObject(new CharacterObject("stand_in_lord") { Occupation = Occupation.Lord });
            objects.RegisterObject(new Hero("stand_in_hero", lord));
        }
    }
}
