// Stand-in for the engine's thumbnail renderer: each thumbnail is drawn at once, all as the same
// small picture.
using TaleWorlds.Engine;
using TaleWorlds.MountAndBlade.View.Tableaus.Thumbnails;

namespace TaleWorlds.MountAndBlade.View.Tableaus
{
    public class ThumbnailCacheManager
    {
        // 2x2 pixels, RGBA, rows from the top.
        internal static readonly byte[] Picture = [200, 30, 10, 255, 10, 180, 40, 255, 20, 60, 220, 255, 250, 240, 5, 128];

        public static ThumbnailCacheManager Current { get; } = new ThumbnailCacheManager();

        public void CreateTexture(ThumbnailCreationData thumbnailCreationData)
        {
            thumbnailCreationData.SetAction(new Texture(2, 2, Picture));
        }

        // A drawn picture holds nothing to free.
        public void DestroyTexture(ThumbnailCreationData thumbnailCreationData)
        {
        }
    }
}
