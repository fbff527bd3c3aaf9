using ProtoBuf;

namespace Coop.Naval.PortScreen.Data
{
    /// <summary>
    /// A piece picked for a ship, by the piece's id, with the ship as its handle.
    /// </summary>
    [ProtoContract(SkipConstructor = true)]
    public record ShipUpgradePieceData([property: ProtoMember(1)] uint ShipHandle, [property: ProtoMember(2)] string PieceId);
}
