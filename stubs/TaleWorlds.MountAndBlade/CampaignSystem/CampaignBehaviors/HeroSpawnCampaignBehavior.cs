// Stand-in for the engine's behaviour that spawns free heroes: a clan's new hero is made from its
// first minor-faction template.
using TaleWorlds.ObjectSystem;

namespace TaleWorlds.CampaignSystem.CampaignBehaviors
{
    public class HeroSpawnCampaignBehavior
    {
        private void SpawnFreeHeroAndAddToCurrentCity(Clan clan)
        {
            var template = clan.MinorFactionCharacterTemplates[0];
            var character = MBObjectManager.Instance.RegisterObject(new CharacterObject(template.StringId + "_" + clan.StringId));
            MBObjectManager.Instance.RegisterObject(new Hero(character.StringId, character) { Clan = clan });
        }
    }
}
