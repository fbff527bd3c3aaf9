// Stand-in for Improved Garrisons' (ImprovedGarrisons.dll) behaviour that keeps each town's garrison settings.
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.Settlements;

namespace ImprovedGarrisons.SaveSystem
{
    public sealed class GarrisonBehavior
    {
        public const string DefaultSettings = "";

        public GarrisonBehavior()
        {
            Instance = this;
        }

        // The behaviour of the running game.
        public static GarrisonBehavior Instance { get; private set; }

        // Each town's or castle's settings, by its name.
        public Dictionary<string, string> SettlementSettingsData = new Dictionary<string, string>();

        // Every town and castle starts from the default settings.
        public void InitializeSettlements()
        {
            SettlementSettingsData.Clear();
            foreach (var settlement in Settlement.All.Where(s => s.Town != null))
                SettlementSettingsData[settlement.Town.Name.ToString()] = DefaultSettings;
        }

        // A town that changes hands loses its settings.
        public void onSettlementOwnerChanged(Settlement settlement, bool openToClaim, Hero newOwner, Hero oldOwner, Hero capturerHero,
            ChangeOwnerOfSettlementAction.ChangeOwnerOfSettlementDetail detail)
        {
            if (settlement.Town != null)
                SettlementSettingsData.Remove(settlement.Town.Name.ToString());
        }
    }
}
