// Stand-in for the coop framework's handler of barters with lords: a barter with a living lord may
// be authorized, with no reason against it.
using Common.Messaging;
using LiteNetLib;
using TaleWorlds.CampaignSystem;

namespace GameInterface.Services.Barters.Handlers
{
    public class LordBarterHandler : IHandler
    {
        public bool CanAuthorizeKind(NetPeer peer, string kind, Hero targetHero, Kingdom targetKingdom, out string reason)
        {
            reason = targetHero?.IsAlive == true ? null : "the lord is not there";
            return reason == null;
        }
    }
}
