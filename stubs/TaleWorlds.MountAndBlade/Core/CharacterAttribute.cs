// Stand-in for the engine's character attribute.
using TaleWorlds.Localization;
using TaleWorlds.ObjectSystem;

namespace TaleWorlds.Core
{
    public sealed class CharacterAttribute : MBObjectBase
    {
        public CharacterAttribute(string stringId) : base(stringId)
        {
        }

        public TextObject Name { get; set; }
    }
}
