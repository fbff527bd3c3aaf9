// Stand-in for the engine's body range of a character, the bodies its heroes are drawn from.
using TaleWorlds.ObjectSystem;

namespace TaleWorlds.Core
{
    public sealed class MBBodyProperty : MBObjectBase
    {
        public MBBodyProperty(string stringId) : base(stringId)
        {
        }
    }
}
