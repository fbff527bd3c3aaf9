// Stand-in for the engine's clan tier model: tiers 0 to 6, tier T needs 150·T·(T+1)/2 renown.
namespace TaleWorlds.CampaignSystem.ComponentInterfaces
{
    public class ClanTierModel
    {
        public virtual int MinClanTier => 0;

        public virtual int MaxClanTier => 6;

        public virtual int GetRequiredRenownForTier(int tier) => 150 * tier * (tier + 1) / 2;

        public virtual int CalculateTier(Clan clan)
        {
            var tier = MinClanTier;
            while (tier < MaxClanTier && clan.Renown >= GetRequiredRenownForTier(tier + 1))
                tier++;
            return tier;
        }
    }
}
