// Stand-in for another mod's PvP countdown on the server: a count, or its end, is sent to the
// player's peer through the coop network, to be shown on his screen.
using Common.Messaging;
using Common.Network;
using GameInterface;
using LiteNetLib;

namespace GarreVan
{
    public static class PvpCountdownServer
    {
        // False when there is no peer or no network to send it through.
        public static bool Countdown(object peer, string sessionId, int secondsLeft, int role)
        {
            if (peer is not NetPeer netPeer || !ContainerProvider.TryResolve(out INetwork network))
                return false;
            network.Send(netPeer, new CountdownMessage(sessionId, secondsLeft, role));
            return true;
        }

        // A count of no seconds takes the count down.
        public static bool Stop(object peer, string sessionId) => Countdown(peer, sessionId, 0, 0);

        public sealed record CountdownMessage(string SessionId, int SecondsLeft, int Role) : IMessage;
    }
}
