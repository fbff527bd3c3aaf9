using TaleWorlds.CampaignSystem.Naval;
using TaleWorlds.CampaignSystem.Party;

namespace Coop.Naval.PortScreen.Interfaces
{
    /// <summary>
    /// The game's ship prices, in whole gold.
    /// </summary>
    public interface IShipCostInterface
    {
        int GetTradeValue(Ship ship, PartyBase seller, PartyBase buyer);

        int GetRepairCost(Ship ship, PartyBase owner);

        int GetUpgradeCost(Ship ship, ShipUpgradePiece piece, PartyBase owner);
    }
}
