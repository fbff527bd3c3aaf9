// Stand-in for the coop framework's troop rosters on the server: a party's finished recruitment
// adds each bought troop to the party and empties the slot it was offered in; a troop the server
// does not know is skipped.
using GameInterface.Services.ObjectManager;
using GameInterface.Services.TroopRosters.Messages;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Party;

namespace GameInterface.Services.TroopRosters.Interfaces
{
    public class TroopRosterInterface
    {
        private readonly IObjectManager objectManager;

        public TroopRosterInterface(IObjectManager objectManager)
        {
            this.objectManager = objectManager;
        }

        public void HandleOnRecruitmentDone(string partyId, TroopInfo[] troops)
        {
            if (!objectManager.TryGetObject(partyId, out MobileParty party))
                return;
            foreach (var troop in troops)
            {
                if (!objectManager.TryGetObject(troop.CharacterObjectId, out CharacterObject character))
                    continue;
                party.MemberRoster.AddToCounts(character, 1);
                if (objectManager.TryGetObject(troop.RecruiterHeroId, out Hero recruiter) && troop.TroopIndex < recruiter.VolunteerTypes?.Length)
                    recruiter.VolunteerTypes[troop.TroopIndex] = null;
            }
        }
    }
}
