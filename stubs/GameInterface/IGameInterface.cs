// Stand-in for the coop framework's game interface: its hold on the running game.
namespace GameInterface
{
    public interface IGameInterface
    {
        void PatchGameStarted();
    }
}
