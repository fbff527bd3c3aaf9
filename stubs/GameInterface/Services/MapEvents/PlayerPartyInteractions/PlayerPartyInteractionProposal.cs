// Stand-in for the coop framework's kinds of proposal one player's party makes to another's.
namespace GameInterface.Services.MapEvents.PlayerPartyInteractions
{
    public enum PlayerPartyInteractionProposal
    {
        HostileDemand,
        Trade,
    }
}
