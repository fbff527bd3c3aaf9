// Stand-in for the engine's campaign culture: its default gear and its lord templates.
using TaleWorlds.Core;

namespace TaleWorlds.CampaignSystem
{
    public sealed class CultureObject : BasicCultureObject
    {
        public CultureObject(string stringId) : base(stringId)
        {
        }

        public MBEquipmentRoster DefaultBattleEquipmentRoster { get; set; }

        public MBEquipmentRoster DefaultStealthEquipmentRoster { get; set; }

        public List<CharacterObject> LordTemplates { get; } = new List<CharacterObject>();
    }
}
