/*
 * Prices a set of port screen changes and a party's full repair bill. Each individual value comes
 * from the injected cost interface.
 */
using System.Linq;
using Coop.Naval.PortScreen.Data;
using Coop.Naval.PortScreen.Interfaces;
using TaleWorlds.CampaignSystem.Naval;
using TaleWorlds.CampaignSystem.Party;

namespace Coop.Naval.PortScreen
{
    internal class PortTransactionPricer : IPortTransactionPricer
    {
        private readonly IShipCostInterface shipCostInterface;

        public PortTransactionPricer(IShipCostInterface shipCostInterface)
        {
            this.shipCostInterface = shipCostInterface;
        }

        /// <summary>
        /// Sums bought ship values, subtracts sold ship values, then adds repair and upgrade costs
        /// for ships the right owner holds after the trade. For example, buying for 500, selling
        /// for 200 and repairing for 50 yields 350. The result can be negative.
        /// </summary>
        public int GetTradeCost(PortScreenChanges changes)
        {
            // Only ships actually held by the seller side count, so stale entries in the lists add
            // nothing.
            var sold = changes.ShipsToSell.Where(ship => changes.RightOwner.Ships.Contains(ship)).ToList();
            var bought = changes.ShipsToBuy.Where(ship => changes.LeftOwner.Ships.Contains(ship)).ToList();

            var cost = bought.Sum(ship => shipCostInterface.GetTradeValue(ship, changes.LeftOwner, changes.RightOwner));
            cost -= sold.Sum(ship => shipCostInterface.GetTradeValue(ship, changes.RightOwner, changes.LeftOwner));
            // Repairs on a ship being sold away, or not owned by the right side, are not charged.
            cost += changes.ShipsToRepair.Where(ship => IsOwnedAfterTrade(ship, changes.RightOwner, bought, sold))
                .Sum(ship => shipCostInterface.GetRepairCost(ship, changes.RightOwner));

            // Entries with no selected piece are skipped before pricing.
            cost += changes.SelectedShipPieces
                .Where(info => info.Piece != null && IsOwnedAfterTrade(info.Ship, changes.RightOwner, bought, sold))
                .Sum(info => shipCostInterface.GetUpgradeCost(info.Ship, info.Piece, changes.RightOwner));

            return cost;
        }

        /// <summary>
        /// Only damaged ships contribute, so a fully repaired fleet or a party with no ships costs
        /// 0.
        /// </summary>
        public int GetRepairCost(PartyBase owner)
        {
            return owner.Ships.Where(ship => ship.HitPoints < ship.MaxHitPoints)
                .Sum(ship => shipCostInterface.GetRepairCost(ship, owner));
        }

        /// <summary>
        /// A ship counts as owned after the trade if it is being bought, or if its current owner is
        /// the right side and it is not being sold.
        /// </summary>
        private static bool IsOwnedAfterTrade(Ship ship, PartyBase rightOwner, System.Collections.Generic.List<Ship> bought, System.Collections.Generic.List<Ship> sold)
        {
            return bought.Contains(ship) || (ship.Owner == rightOwner && !sold.Contains(ship));
        }
    }
}
