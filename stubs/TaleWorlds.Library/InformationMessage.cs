// Stand-in for the engine's on-screen message.
namespace TaleWorlds.Library
{
    public class InformationMessage
    {
        public InformationMessage(string information)
        {
            Information = information;
        }

        public string Information { get; }
    }
}
