// Stand-in for the coop adapter's (CoopModPatch.dll) Improved Garrisons request that a client sends about a town.
namespace CoopModPatch.Adapters.ImprovedGarrisons
{
    public sealed class IGRequest
    {
        // What to do: Set, CopySpecific or CopyAll.
        public string Kind { get; set; }

        public string SettlementId { get; set; }

        // The settings to set, the ids to copy to (joined by semicolons), or "towns" or "castles".
        public string StrArg { get; set; }
    }
}
