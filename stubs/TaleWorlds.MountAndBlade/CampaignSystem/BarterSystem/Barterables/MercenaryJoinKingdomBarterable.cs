// Stand-in for the engine's barter of a clan taking mercenary service with a kingdom: the clan is
// worth 500 a tier to the kingdom, and costs its own side the same.
namespace TaleWorlds.CampaignSystem.BarterSystem.Barterables
{
    public class MercenaryJoinKingdomBarterable : Barterable
    {
        private readonly Kingdom _targetKingdom;

        public MercenaryJoinKingdomBarterable(Hero owner, Kingdom targetKingdom) : base(owner)
        {
            _targetKingdom = targetKingdom;
        }

        public override int GetUnitValueForFaction(IFaction faction)
        {
            var worth = 500 * (OriginalOwner.Clan.Tier + 1);
            return faction == _targetKingdom ? worth : -worth;
        }
    }
}
