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

        public float Hearth { get; set; }

        // The town or castle that the village belongs to.
        public Settlement Bound { get; set; }

        // The current campaign's villages, and the settlement that each is.
        public static IEnumerable<Village> All => Settlement.All?.Select(s => s.Village).Where(v => v != null) ?? Enumerable.Empty<Village>();

        public Settlement Settlement => Settlement.All?.FirstOrDefault(s => s.Village == this);
    }
}
