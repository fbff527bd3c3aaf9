// Stand-in for the coop framework's updateable: a part that the game loop pumps once a frame.
namespace Common
{
    public interface IUpdateable
    {
        void Update(TimeSpan frameTime);
    }
}
