// Stand-in for the engine's item.
using TaleWorlds.ObjectSystem;

namespace TaleWorlds.Core
{
    public class ItemObject : MBObjectBase
    {
        public ItemObject(string stringId) : base(stringId)
        {
        }

        public bool IsBannerItem { get; set; }
    }
}
