// Stand-in for the engine's save metadata: named text values.
namespace TaleWorlds.SaveSystem
{
    public class MetaData : Dictionary<string, string>
    {
    }
}
