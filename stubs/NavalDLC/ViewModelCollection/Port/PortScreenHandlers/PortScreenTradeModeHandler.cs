// Stand-in for the naval DLC's port screen where a party trades ships with a port.
using TaleWorlds.CampaignSystem.Party;

namespace NavalDLC.ViewModelCollection.Port.PortScreenHandlers
{
    public class PortScreenTradeModeHandler : PortScreenHandler
    {
        public PartyBase _leftOwner;
        public PartyBase _rightOwner;

        public PortScreenTradeModeHandler(PartyBase leftOwner, PartyBase rightOwner)
        {
            _leftOwner = leftOwner;
            _rightOwner = rightOwner;
        }

        public override void OnConfirmChanges() => ApplyChanges(_rightOwner, _leftOwner);
    }
}
