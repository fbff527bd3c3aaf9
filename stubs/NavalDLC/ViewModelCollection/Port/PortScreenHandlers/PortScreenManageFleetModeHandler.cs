// Stand-in for the naval DLC's port screen where a party manages its own fleet.
using TaleWorlds.CampaignSystem.Party;

namespace NavalDLC.ViewModelCollection.Port.PortScreenHandlers
{
    public class PortScreenManageFleetModeHandler : PortScreenHandler
    {
        public PartyBase _rightSide;

        public PortScreenManageFleetModeHandler(PartyBase rightSide)
        {
            _rightSide = rightSide;
        }

        public override void OnConfirmChanges() => ApplyChanges(_rightSide, null);
    }
}
