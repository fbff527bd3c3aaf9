// Stand-in for the engine's change of a clan's kingdom: a clan joins a kingdom as a vassal, by
// defection or as a mercenary.
namespace TaleWorlds.CampaignSystem.Actions
{
    public static class ChangeKingdomAction
    {
        public enum ChangeKingdomActionDetail
        {
            JoinAsMercenary,
            JoinKingdom,
            JoinKingdomByDefection,
        }

        public static void ApplyByJoinToKingdom(Clan clan, Kingdom newKingdom, bool showNotification = true)
        {
            ApplyInternal(clan, newKingdom, ChangeKingdomActionDetail.JoinKingdom);
        }

        public static void ApplyByJoinToKingdomByDefection(Clan clan, Kingdom newKingdom, bool showNotification = true)
        {
            ApplyInternal(clan, newKingdom, ChangeKingdomActionDetail.JoinKingdomByDefection);
        }

        public static void ApplyByJoinFactionAsMercenary(Clan clan, Kingdom newKingdom)
        {
            ApplyInternal(clan, newKingdom, ChangeKingdomActionDetail.JoinAsMercenary);
        }

        /// <summary>
        /// The stub only sets the mercenary flag and the kingdom, and ignores showNotification,
        /// unlike the game's action, which also raises the clan-changed-kingdom campaign event.
        /// </summary>
        private static void ApplyInternal(Clan clan, Kingdom newKingdom, ChangeKingdomActionDetail detail)
        {
            clan.IsUnderMercenaryService = detail == ChangeKingdomActionDetail.JoinAsMercenary;
            clan.Kingdom = newKingdom;
        }
    }
}
