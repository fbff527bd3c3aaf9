// Stand-in for the dedicated server's ImGui host: the one console window the server draws, which
// has no render device where no display is.
namespace Solromex.Bannerlord.Server_ImGuiRendering
{
    public sealed class ImGuiHost
    {
        public static ImGuiHost Current { get; } = new ImGuiHost();

        public object Device { get; private set; }
    }
}
