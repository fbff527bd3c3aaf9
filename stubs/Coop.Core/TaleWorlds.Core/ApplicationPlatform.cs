// Stand-in for the platform kinds of the coop framework's file-system settings.
namespace TaleWorlds.Core
{
    internal enum ApplicationPlatform
    {
    }
}
