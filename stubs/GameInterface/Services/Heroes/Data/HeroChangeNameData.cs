// Stand-in for the coop framework's message of a hero's new name, as it is sent to the players.
using TaleWorlds.CampaignSystem;
using TaleWorlds.Localization;

namespace GameInterface.Services.Heroes.Data
{
    public sealed class HeroChangeNameData
    {
        public HeroChangeNameData(Hero hero, TextObject fullName, TextObject firstName)
        {
            HeroId = hero.StringId;
            FullName = fullName.ToString();
            FirstName = firstName.ToString();
        }

        public string HeroId { get; }

        public string FullName { get; }

        public string FirstName { get; }
    }
}
