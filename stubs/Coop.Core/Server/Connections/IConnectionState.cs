// Stand-in for the coop framework's state of a player's connection (joining, loading, playing...).
namespace Coop.Core.Server.Connections
{
    public interface IConnectionState
    {
    }
}
