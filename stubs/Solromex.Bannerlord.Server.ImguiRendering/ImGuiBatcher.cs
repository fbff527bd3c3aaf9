// Stand-in for the dedicated server's ImGui batcher: it asks for a restart while its host has no
// render device.
namespace Solromex.Bannerlord.Server_ImGuiRendering
{
    public static class ImGuiBatcher
    {
        public static bool IsForcedToRestart => ImGuiHost.Current?.Device == null;
    }
}
