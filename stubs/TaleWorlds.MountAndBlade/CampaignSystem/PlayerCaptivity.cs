// Stand-in for the engine's captivity of the player's hero: his captor, and the captivity menu its
// update keeps open while he is held.
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.Party;

namespace TaleWorlds.CampaignSystem
{
    public static class PlayerCaptivity
    {
        public static PartyBase CaptorParty { get; private set; }

        public static bool IsCaptive => CaptorParty != null;

        public static void StartCaptivity(PartyBase captorParty)
        {
            CaptorParty = captorParty;
        }

        public static void Update(float dt)
        {
            if (IsCaptive && Campaign.Current.CurrentMenuContext?.GameMenu.StringId != "captivity")
                GameMenu.ActivateGameMenu("captivity");
        }
    }
}
