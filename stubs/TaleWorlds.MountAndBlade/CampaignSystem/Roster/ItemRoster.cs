// Stand-in for the engine's item list of a party: its version, raised by each change.
namespace TaleWorlds.CampaignSystem.Roster
{
    public sealed class ItemRoster
    {
        public int VersionNo { get; private set; }

        public void UpdateVersion() => VersionNo++;
    }
}
