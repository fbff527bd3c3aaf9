// Stand-in for the coop framework's phases of a meeting of two players' parties.
namespace GameInterface.Services.MapEvents.PlayerPartyInteractions
{
    public enum PlayerPartyInteractionState
    {
        HostileDemandPending,
        ProposalPending,
        WaitingForResponse,
    }
}
