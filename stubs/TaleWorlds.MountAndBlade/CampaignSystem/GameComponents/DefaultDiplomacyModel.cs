// Stand-in for the engine's diplomacy model: how a faction weighs a war between two others.
namespace TaleWorlds.CampaignSystem.GameComponents
{
    public class DefaultDiplomacyModel
    {
        // The evaluating leader's relation with the declaring leader, against his relation with
        // the leader the war is declared on.
        public float GetRelationScore(IFaction factionDeclaresWar, IFaction factionDeclaredWar, IFaction evaluatingFaction)
        {
            var evaluator = evaluatingFaction.Leader;
            return evaluator.GetRelation(factionDeclaresWar.Leader) - evaluator.GetRelation(factionDeclaredWar.Leader);
        }
    }
}
