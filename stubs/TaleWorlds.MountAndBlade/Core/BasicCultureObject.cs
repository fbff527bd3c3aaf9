// Stand-in for the engine's culture base.
using TaleWorlds.Localization;
using TaleWorlds.ObjectSystem;

namespace TaleWorlds.Core
{
    public class BasicCultureObject : MBObjectBase
    {
        public BasicCultureObject(string stringId) : base(stringId)
        {
        }

        public TextObject Name { get; set; }
    }
}
