// Stand-in for the engine's Helpers namespace, which the tools module's commands import; they call
// nothing in it.
namespace Helpers
{
    public static class HeroHelper
    {
    }
}
