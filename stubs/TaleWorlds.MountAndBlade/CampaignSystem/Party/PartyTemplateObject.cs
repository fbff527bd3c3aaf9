// Stand-in for the engine's party template: the troop stacks and ship hulls a party is made with.
using TaleWorlds.ObjectSystem;

namespace TaleWorlds.CampaignSystem.Party
{
    public sealed class PartyTemplateObject : MBObjectBase
    {
        public PartyTemplateObject(string stringId) : base(stringId)
        {
        }

        public List<PartyTemplateStack> Stacks { get; } = new List<PartyTemplateStack>();

        public List<PartyTemplateStack> ShipHulls { get; } = new List<PartyTemplateStack>();

        public int GetLowerTroopLimit() => Stacks.Sum(stack => stack.MinValue);
    }
}
