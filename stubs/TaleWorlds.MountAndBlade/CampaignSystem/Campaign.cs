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

        public GameModels Models { get; } = new GameModels();

        public CampaignObjectManager CampaignObjectManager { get; } = new CampaignObjectManager();

        public List<MobileParty> MobileParties { get; } = new List<MobileParty>();

        public List<Settlement> Settlements { get; } = new List<Settlement>();

        public IReadOnlyList<Kingdom> Kingdoms => MBObjectManager.Instance.GetObjectTypeList<Kingdom>();

        public IReadOnlyList<Hero> AliveHeroes => Hero.AllAliveHeroes.ToList();

        public TaleWorlds.CampaignSystem.Map.IMapScene MapSceneWrapper { get; set; }

        public TaleWorlds.CampaignSystem.Map.IMapSceneCreator MapSceneCreator { get; set; }

        public VisualCreator VisualCreator { get; set; }

        public CampaignTimeControlMode TimeControlMode { get; set; }

        public SaveHandler SaveHandler { get; } = new SaveHandler();

        // The game versions that the campaign was played with, oldest first.
        public TaleWorlds.Library.MBReadOnlyList<string> UsedGameVersions { get; } = new TaleWorlds.Library.MBReadOnlyList<string>(Array.Empty<string>());

        internal List<object> CampaignBehaviors { get; } = new List<object>();

        public T GetCampaignBehavior<T>() => CampaignBehaviors.OfType<T>().FirstOrDefault();

        // A campaign played on with a new game version adds that version to its list.
        public void DetermineSavedStatsForGameVersionChange()
        {
            var current = MBSaveLoad.CurrentVersion.ToString();
            if (UsedGameVersions.Count == 0 || UsedGameVersions[UsedGameVersions.Count - 1] != current)
                UsedGameVersions.Add(current);
        }

        // The stand-in parties have no late thinking to do.
        public static void LateAITick()
        {
        }

        internal HashSet<(IFaction, IFaction)> Wars { get; } = new HashSet<(IFaction, IFaction)>();

        // The map scene is made by the campaign's scene creator; without one, as in a game with no
        // renderer, the campaign has none.
        protected internal override void LoadVisuals()
        {
            MapSceneWrapper = MapSceneCreator?.CreateMapScene();
        }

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
