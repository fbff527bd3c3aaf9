// Stand-in for the engine's request for an item thumbnail.
using TaleWorlds.Core;
using TaleWorlds.Engine;

namespace TaleWorlds.MountAndBlade.View.Tableaus.Thumbnails
{
    public class ItemThumbnailCreationData : ThumbnailCreationData
    {
        public ItemThumbnailCreationData(ItemObject itemObject, string additionalArgs, Action<Texture> setAction, Action cancelAction)
            : base(setAction, cancelAction)
        {
        }
    }
}
