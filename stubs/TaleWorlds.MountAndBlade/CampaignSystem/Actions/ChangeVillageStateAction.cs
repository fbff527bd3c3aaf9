// Stand-in for the engine's change of a village's state: back to normal.
using TaleWorlds.CampaignSystem.Settlements;

namespace TaleWorlds.CampaignSystem.Actions
{
    public static class ChangeVillageStateAction
    {
        public static void ApplyBySettingToNormal(Settlement settlement)
        {
            settlement.Village.VillageState = Village.VillageStates.Normal;
        }
    }
}
