// Stand-in for the engine's request for a character thumbnail.
using TaleWorlds.Core;
using TaleWorlds.Engine;

namespace TaleWorlds.MountAndBlade.View.Tableaus.Thumbnails
{
    public class CharacterThumbnailCreationData : ThumbnailCreationData
    {
        public CharacterThumbnailCreationData(CharacterCode characterCode, Action<Texture> setAction, Action cancelAction, bool isBig, int customWidth, int customHeight)
            : base(setAction, cancelAction)
        {
        }
    }
}
