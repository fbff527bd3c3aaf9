// Stand-in for the naval DLC's port screen: the changes picked on it, what may be done there, and
// the confirm that carries out the trades and repairs.
using TaleWorlds.CampaignSystem.Naval;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.Library;

namespace NavalDLC.ViewModelCollection.Port.PortScreenHandlers
{
    public abstract class PortScreenHandler
    {
        public MBReadOnlyList<(Ship Ship, int Price)> ShipsToBuy { get; set; } = new MBReadOnlyList<(Ship Ship, int Price)>();

        public MBReadOnlyList<(Ship Ship, int Price)> ShipsToSell { get; set; } = new MBReadOnlyList<(Ship Ship, int Price)>();

        public MBReadOnlyList<Ship> ShipsToRepair { get; set; } = new MBReadOnlyList<Ship>();

        public MBReadOnlyList<(Ship Ship, string Name)> ShipsToRename { get; set; } = new MBReadOnlyList<(Ship Ship, string Name)>();

        public MBReadOnlyList<(Ship Ship, ShipUpgradePiece Piece)> SelectedShipPieces { get; set; } = new MBReadOnlyList<(Ship Ship, ShipUpgradePiece Piece)>();

        public MBReadOnlyList<(Ship Ship, ShipUpgradePiece Figurehead)> SelectedFigureheads { get; set; } = new MBReadOnlyList<(Ship Ship, ShipUpgradePiece Figurehead)>();

        public MBReadOnlyList<Ship> ShipsToSend { get; set; } = new MBReadOnlyList<Ship>();

        public abstract void OnConfirmChanges();

        // Ships are stashed, and the stash is seen, in a settlement.
        public PortActionInfo GetCanStashShip(Ship ship) => new PortActionInfo(ship != null && Settlement.CurrentSettlement != null);

        public PortActionInfo GetCanViewStash() => new PortActionInfo(Settlement.CurrentSettlement != null);

        // Bought ships go to the right side and sold ships to the left; repaired ships are whole.
        protected void ApplyChanges(PartyBase rightSide, PartyBase leftSide)
        {
            foreach (var (ship, _) in ShipsToBuy)
                ship.Owner = rightSide;
            foreach (var (ship, _) in ShipsToSell)
                ship.Owner = leftSide;
            foreach (var ship in ShipsToRepair)
                ship.HitPoints = ship.MaxHitPoints;
        }
    }
}
