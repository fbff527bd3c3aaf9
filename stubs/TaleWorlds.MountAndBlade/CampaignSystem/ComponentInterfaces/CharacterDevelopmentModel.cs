// Stand-in for the engine's character development model: how much focus a skill can hold.
namespace TaleWorlds.CampaignSystem.ComponentInterfaces
{
    public class CharacterDevelopmentModel
    {
        public virtual int MaxFocusPerSkill => 5;
    }
}
