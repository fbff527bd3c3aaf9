// Stand-in for the engine's thumbnail request: what to draw and whom to hand the texture; the
// stand-in renderer never cancels one.
using TaleWorlds.Engine;

namespace TaleWorlds.MountAndBlade.View.Tableaus.Thumbnails
{
    public abstract class ThumbnailCreationData
    {
        protected ThumbnailCreationData(Action<Texture> setAction, Action cancelAction)
        {
            SetAction = setAction;
        }

        public Action<Texture> SetAction { get; }
    }
}
