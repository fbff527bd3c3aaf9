using Common.Messaging;
using Coop.Naval.PortScreen.Data;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Naval;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.Library;

namespace Coop.Naval.PortScreen.Messages
{
    /// <summary>
    /// A confirmed port screen edit, asked for by this machine's hero, clan and party. Sides that a
    /// mode does not have are null.
    /// </summary>
    public record PortScreenChangesRequested(
        PortScreenMode Mode,
        PartyBase RightOwner,
        PartyBase LeftOwner,
        Hero MainHero,
        Clan PlayerClan,
        MobileParty MainParty,
        MBReadOnlyList<Ship> ShipsToBuy,
        MBReadOnlyList<Ship> ShipsToSell,
        MBReadOnlyList<Ship> ShipsToRepair,
        MBReadOnlyList<(Ship Ship, string Name)> ShipsToRename,
        MBReadOnlyList<(Ship Ship, ShipUpgradePiece Piece)> SelectedShipPieces,
        MBReadOnlyList<(Ship Ship, ShipUpgradePiece Figurehead)> SelectedFigureheads,
        MBReadOnlyList<Ship> ShipsToSend) : ICommand;
}
