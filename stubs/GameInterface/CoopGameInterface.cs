// Stand-in for the coop framework's game interface: it has no game patches of its own, so a game
// start is only noted.
namespace GameInterface
{
    public sealed class CoopGameInterface : IGameInterface
    {
        public int GamesStarted { get; private set; }

        public void PatchGameStarted() => GamesStarted++;
    }
}
