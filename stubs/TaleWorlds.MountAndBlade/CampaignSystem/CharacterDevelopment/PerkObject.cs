// Stand-in for the engine's perk, known by its id.
using TaleWorlds.ObjectSystem;

namespace TaleWorlds.CampaignSystem.CharacterDevelopment
{
    public sealed class PerkObject : MBObjectBase
    {
        public PerkObject(string stringId) : base(stringId)
        {
        }
    }
}
