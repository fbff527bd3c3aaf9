// Stand-in for the engine's skill: its name and the attributes that govern it.
using TaleWorlds.Localization;
using TaleWorlds.ObjectSystem;

namespace TaleWorlds.Core
{
    public sealed class SkillObject : MBObjectBase
    {
        public SkillObject(string stringId) : base(stringId)
        {
        }

        public TextObject Name { get; set; }

        public CharacterAttribute[] Attributes { get; set; } = Array.Empty<CharacterAttribute>();
    }
}
