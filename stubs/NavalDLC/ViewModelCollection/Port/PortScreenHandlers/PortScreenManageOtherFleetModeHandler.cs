// Stand-in for the naval DLC's port screen where the main party manages another party's fleet.
using TaleWorlds.CampaignSystem.Party;

namespace NavalDLC.ViewModelCollection.Port.PortScreenHandlers
{
    public class PortScreenManageOtherFleetModeHandler : PortScreenHandler
    {
        public PartyBase _other;

        public PortScreenManageOtherFleetModeHandler(PartyBase other)
        {
            _other = other;
        }

        public override void OnConfirmChanges() => ApplyChanges(_other, null);
    }
}
