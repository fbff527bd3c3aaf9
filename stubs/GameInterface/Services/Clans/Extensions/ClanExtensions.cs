// Stand-in for the coop framework's clan helpers: a player clan is one that a player hero leads.
using GameInterface.Services.Heroes.Extensions;
using TaleWorlds.CampaignSystem;

namespace GameInterface.Services.Clans.Extensions
{
    public static class ClanExtensions
    {
        public static bool IsPlayerClan(this Clan clan) => clan?.Leader?.IsPlayerHero() == true;
    }
}
