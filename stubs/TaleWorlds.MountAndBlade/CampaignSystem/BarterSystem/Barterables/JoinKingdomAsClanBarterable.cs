// Stand-in for the engine's barter of a clan joining a kingdom: the clan is worth 1000 a tier to the
// kingdom, and costs its own side the same.
namespace TaleWorlds.CampaignSystem.BarterSystem.Barterables
{
    public class JoinKingdomAsClanBarterable : Barterable
    {
        public JoinKingdomAsClanBarterable(Hero owner, Kingdom targetKingdom, bool isDefecting = false) : base(owner)
        {
            TargetKingdom = targetKingdom;
        }

        public Kingdom TargetKingdom { get; }

        public override int GetUnitValueForFaction(IFaction faction)
        {
            var worth = 1000 * (OriginalOwner.Clan.Tier + 1);
            return faction == TargetKingdom ? worth : -worth;
        }
    }
}
