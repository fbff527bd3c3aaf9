// Stand-in for the coop framework's ends of a meeting of two players' parties.
namespace GameInterface.Services.MapEvents.PlayerPartyInteractions
{
    public enum PlayerPartyInteractionOutcome
    {
        Left,
        HostileDemandAccepted,
        TradeAccepted,
    }
}
