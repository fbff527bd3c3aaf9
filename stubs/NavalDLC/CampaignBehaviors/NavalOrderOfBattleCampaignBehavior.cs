// Stand-in for the naval DLC's order of battle behaviour: it keeps the formations set for a fleet
// alone and for a fleet in an army.
namespace NavalDLC.CampaignBehaviors
{
    public class NavalOrderOfBattleCampaignBehavior
    {
        private readonly Dictionary<bool, List<NavalOrderOfBattleFormationData>> _formationInfos = new Dictionary<bool, List<NavalOrderOfBattleFormationData>>();

        public void SetFormationInfos(List<NavalOrderOfBattleFormationData> formationInfos, bool isInArmy)
        {
            _formationInfos[isInArmy] = formationInfos;
        }

        public class NavalOrderOfBattleFormationData
        {
        }
    }
}
