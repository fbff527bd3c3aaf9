// Stand-in for the naval DLC's veterans' wisdom behaviour: a boatswain perk that changes what a
// party carries renews the version of its items.
using NavalDLC.CharacterDevelopment;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.CharacterDevelopment;
using TaleWorlds.CampaignSystem.Party;

namespace NavalDLC.CampaignBehaviors
{
    public class NavalVeteransWisdomCampaignBehaviour
    {
        public void OnDailyTickParty(MobileParty mobileParty)
        {
        }

        public void OnPerkOpened(Hero hero, PerkObject perk)
        {
            if (perk == NavalPerks.Boatswain.NavalHorde || perk == NavalPerks.Boatswain.Optimization || perk == NavalPerks.Boatswain.GildedPurse)
                hero.PartyBelongedTo?.ItemRoster.UpdateVersion();
        }
    }
}
