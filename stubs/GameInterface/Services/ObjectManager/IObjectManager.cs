// Stand-in for the coop framework's object manager: game objects by their network id.
namespace GameInterface.Services.ObjectManager
{
    public interface IObjectManager
    {
        bool TryGetObject<T>(string id, out T obj);

        bool TryGetId(object obj, out string id);
    }
}
