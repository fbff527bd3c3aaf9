using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.ComponentInterfaces;
using TaleWorlds.CampaignSystem.Naval;
using TaleWorlds.CampaignSystem.Party;

namespace Coop.Naval.PortScreen.Interfaces
{
    /// <summary>
    /// The campaign's ship cost model. A ship is traded at the value it has for its seller; a party
    /// that sells gets that value times the model's selling penalty, as it does for the ships left
    /// after a fleet is shared out, while a port sells at the full value.
    /// </summary>
    internal class ShipCostInterface : IShipCostInterface
    {
        private static ShipCostModel Model => Campaign.Current.Models.ShipCostModel;

        public int GetTradeValue(Ship ship, PartyBase seller, PartyBase buyer)
        {
            var value = Model.GetShipTradeValue(ship, seller);
            return (int)(seller.MobileParty != null ? value * Model.GetShipSellingPenalty() : value);
        }

        public int GetRepairCost(Ship ship, PartyBase owner) => Model.GetShipRepairCost(ship, owner);

        public int GetUpgradeCost(Ship ship, ShipUpgradePiece piece, PartyBase owner) => Model.GetShipUpgradeCost(ship, piece, owner);
    }
}
