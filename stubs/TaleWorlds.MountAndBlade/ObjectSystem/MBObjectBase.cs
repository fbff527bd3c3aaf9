// Stand-in for the engine's base of game objects: an object known by its string id.
namespace TaleWorlds.ObjectSystem
{
    public abstract class MBObjectBase
    {
        protected MBObjectBase(string stringId)
        {
            StringId = stringId;
        }

        public string StringId { get; set; }
    }
}
