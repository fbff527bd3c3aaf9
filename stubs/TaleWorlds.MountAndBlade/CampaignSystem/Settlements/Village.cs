// Stand-in for the engine's village: its state.
namespace TaleWorlds.CampaignSystem.Settlements
{
    public sealed class Village
    {
        public enum VillageStates
        {
            Normal,
            BeingRaided,
            ForcingSupplies,
            ForcingVolunteers,
            Looted,
        }

        public VillageStates VillageState { get; set; }
    }
}
