// Stand-in for the engine's answer whether an action on the port screen may be taken.
namespace TaleWorlds.Core
{
    public sealed class PortActionInfo
    {
        public PortActionInfo(bool isEnabled)
        {
            IsEnabled = isEnabled;
        }

        public bool IsEnabled { get; }

        public static PortActionInfo CreateInvalid() => new PortActionInfo(false);
    }
}
