// Stand-in for the coop framework's way a party leaves a settlement: by sea.
namespace GameInterface.Services.MobileParties.Messages.Behavior
{
    public enum SettlementLeaveType
    {
        Sea,
    }
}
