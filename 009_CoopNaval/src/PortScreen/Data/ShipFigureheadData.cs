using ProtoBuf;

namespace Coop.Naval.PortScreen.Data
{
    /// <summary>
    /// A figurehead picked for a ship, by its id, with the ship as its handle.
    /// </summary>
    [ProtoContract(SkipConstructor = true)]
    public record ShipFigureheadData([property: ProtoMember(1)] uint ShipHandle, [property: ProtoMember(2)] string FigureheadId);
}
