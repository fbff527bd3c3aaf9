// Stand-in for the coop framework's Steam start: it opens the session and makes it the server's
// advertiser.
using Common;
using Common.Network.Session;
using Coop.Core.Common.Session;
using GameInterface;

namespace Coop.Steam
{
    public static class SteamIntegrationBoot
    {
        public static IUpdateable TryStartWithCallbackPump(bool isServer, string commandLine)
        {
            var session = new CoopSession();
            ContainerProvider.Register<ISessionAdvertiser>(session);
            return session;
        }
    }
}
