// Stand-in for the engine's game model: a model that replaces another keeps it as its base model.
namespace TaleWorlds.Core
{
    public abstract class MBGameModel<T>
    {
        public T BaseModel { get; internal set; }
    }
}
