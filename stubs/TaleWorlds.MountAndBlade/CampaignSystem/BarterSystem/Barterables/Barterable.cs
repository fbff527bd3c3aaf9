// Stand-in for the engine's thing that can be bartered: its owner, and what it is worth to a faction.
namespace TaleWorlds.CampaignSystem.BarterSystem.Barterables
{
    public abstract class Barterable
    {
        protected Barterable(Hero originalOwner)
        {
            OriginalOwner = originalOwner;
        }

        public Hero OriginalOwner { get; }

        public abstract int GetUnitValueForFaction(IFaction faction);
    }
}
