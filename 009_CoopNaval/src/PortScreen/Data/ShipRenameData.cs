using ProtoBuf;

namespace Coop.Naval.PortScreen.Data
{
    /// <summary>
    /// A ship's new name, with the ship as its handle.
    /// </summary>
    [ProtoContract(SkipConstructor = true)]
    public record ShipRenameData([property: ProtoMember(1)] uint ShipHandle, [property: ProtoMember(2)] string Name);
}
