// Stand-in for the engine's part that can be fitted to a ship, and its price.
using TaleWorlds.ObjectSystem;

namespace TaleWorlds.CampaignSystem.Naval
{
    public sealed class ShipUpgradePiece : MBObjectBase
    {
        public ShipUpgradePiece(string stringId) : base(stringId)
        {
        }

        public int Value { get; set; }
    }
}
