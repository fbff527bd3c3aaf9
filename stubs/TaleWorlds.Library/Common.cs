// Stand-in for the engine's common services: the file helper that places the game's files.
namespace TaleWorlds.Library
{
    public static class Common
    {
        public static IPlatformFileHelper PlatformFileHelper { get; set; } = new PlatformFileHelperPC("Mount and Blade II Bannerlord");
    }
}
