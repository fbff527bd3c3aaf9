// Stand-in for the engine's action that gives a settlement a new owner: how the owner changed.
namespace TaleWorlds.CampaignSystem.Actions
{
    public static class ChangeOwnerOfSettlementAction
    {
        public enum ChangeOwnerOfSettlementDetail
        {
            Default,
            BySiege,
        }
    }
}
