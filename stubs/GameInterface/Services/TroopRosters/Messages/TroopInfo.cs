// Stand-in for the coop framework's troop bought from a recruiter: the recruiting hero, the troop
// and the slot it was offered in.
namespace GameInterface.Services.TroopRosters.Messages
{
    public sealed class TroopInfo
    {
        public string RecruiterHeroId;
        public string CharacterObjectId;
        public int TroopIndex;

        public TroopInfo(string recruiterHeroId, string characterObjectId, int troopIndex)
        {
            RecruiterHeroId = recruiterHeroId;
            CharacterObjectId = characterObjectId;
            TroopIndex = troopIndex;
        }
    }
}
