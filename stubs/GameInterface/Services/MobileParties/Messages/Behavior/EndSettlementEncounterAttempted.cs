// Stand-in for the coop framework's message that a party tries to leave the settlement it is in.
using Common.Messaging;
using TaleWorlds.CampaignSystem.Party;

namespace GameInterface.Services.MobileParties.Messages.Behavior
{
    public sealed class EndSettlementEncounterAttempted : ICommand
    {
        public EndSettlementEncounterAttempted(MobileParty party, SettlementLeaveType leaveType)
        {
            Party = party;
            LeaveType = leaveType;
        }

        public MobileParty Party { get; }

        public SettlementLeaveType LeaveType { get; }
    }
}
