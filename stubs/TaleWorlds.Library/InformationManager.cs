// Stand-in for the engine's on-screen message log: each message is printed to the console.
namespace TaleWorlds.Library
{
    public static class InformationManager
    {
        public static void DisplayMessage(InformationMessage message)
        {
            Console.WriteLine(message.Information);
        }
    }
}
