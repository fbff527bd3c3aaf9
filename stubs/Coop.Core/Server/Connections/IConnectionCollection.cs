// Stand-in for the coop framework's open connections.
namespace Coop.Core.Server.Connections
{
    public interface IConnectionCollection : IEnumerable<IConnectionLogic>
    {
    }
}
