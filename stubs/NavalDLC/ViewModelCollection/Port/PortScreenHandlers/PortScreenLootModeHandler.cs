// Stand-in for the naval DLC's port screen where the main party takes the ships it won.
using TaleWorlds.CampaignSystem.Party;

namespace NavalDLC.ViewModelCollection.Port.PortScreenHandlers
{
    public class PortScreenLootModeHandler : PortScreenHandler
    {
        public override void OnConfirmChanges() => ApplyChanges(MobileParty.MainParty.Party, null);
    }
}
