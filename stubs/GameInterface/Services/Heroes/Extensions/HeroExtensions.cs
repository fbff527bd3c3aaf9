// Stand-in for the coop framework's hero helpers: a player hero is one that a known player controls.
using GameInterface.Services.Players;
using TaleWorlds.CampaignSystem;

namespace GameInterface.Services.Heroes.Extensions
{
    public static class HeroExtensions
    {
        public static bool IsPlayerHero(this Hero hero) =>
            hero != null && ContainerProvider.TryResolve(out IPlayerManager players) && players.TryGetPlayer(hero, out _);
    }
}
