// Stand-in for the application kinds of the coop framework's file-system settings.
namespace TaleWorlds.Core
{
    internal enum ApplicationType
    {
    }
}
