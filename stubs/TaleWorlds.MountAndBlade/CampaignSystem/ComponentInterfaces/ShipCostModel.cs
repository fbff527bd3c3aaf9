// Stand-in for the engine's ship price model: a ship is worth its value in the share of its hull
// that is whole, a repair costs the worth of the share that is missing, a part costs its value.
using TaleWorlds.CampaignSystem.Naval;
using TaleWorlds.CampaignSystem.Party;

namespace TaleWorlds.CampaignSystem.ComponentInterfaces
{
    public class ShipCostModel
    {
        public virtual float GetShipTradeValue(Ship ship, PartyBase party) => ship.Value * ship.HitPoints / ship.MaxHitPoints;

        // The share of its worth that a sold ship fetches.
        public virtual float GetShipSellingPenalty() => 0.5f;

        public virtual int GetShipRepairCost(Ship ship, PartyBase party) =>
            (int)(ship.Value * (ship.MaxHitPoints - ship.HitPoints) / ship.MaxHitPoints);

        public virtual int GetShipUpgradeCost(Ship ship, ShipUpgradePiece piece, PartyBase party) => piece.Value;
    }
}
