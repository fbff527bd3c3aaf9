using TaleWorlds.CampaignSystem.Naval;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.Library;

namespace Coop.Naval.PortScreen.Data
{
    /// <summary>
    /// A port screen edit as it is priced: the ships the right owner buys from the left owner or
    /// sells to it, and the ships it repairs or fits with pieces.
    /// </summary>
    public record PortScreenChanges(
        PartyBase RightOwner,
        PartyBase LeftOwner,
        MBReadOnlyList<Ship> ShipsToBuy,
        MBReadOnlyList<Ship> ShipsToSell,
        MBReadOnlyList<Ship> ShipsToRepair,
        MBReadOnlyList<(Ship Ship, ShipUpgradePiece Piece)> SelectedShipPieces);
}
