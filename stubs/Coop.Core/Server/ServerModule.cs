// Stand-in for the coop framework's set of the server's services; the stand-in server registers
// them itself when it is made (CoopServer).
namespace Coop.Core.Server
{
    public sealed class ServerModule
    {
    }
}
