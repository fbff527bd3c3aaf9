// Stand-in for the engine's behaviour that calls a kingdom's allies into the wars it declares.
using TaleWorlds.CampaignSystem.Election;

namespace TaleWorlds.CampaignSystem.CampaignBehaviors
{
    public sealed class AllianceCampaignBehavior
    {
        // The declaring kingdom's ruling clan proposes to call its allies into the war.
        public void OnWarDeclared(IFaction faction1, IFaction faction2)
        {
            if (faction1 is Kingdom kingdom)
                kingdom.AddDecision(new ProposeCallToWarAgreementDecision(kingdom.RulingClan, faction2));
        }
    }
}
