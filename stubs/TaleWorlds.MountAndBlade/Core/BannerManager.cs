// Stand-in for the engine's banner manager: the colours of banners, once its icons are loaded.
namespace TaleWorlds.Core
{
    public class BannerManager
    {
        private readonly Dictionary<int, uint> _colors = new Dictionary<int, uint>();

        public static BannerManager Instance { get; private set; }

        public static void Initialize()
        {
            Instance ??= new BannerManager();
        }

        // The stand-in palette: each colour id gets an opaque grey of its own.
        public void LoadBannerIcons()
        {
            for (int id = 0; id < 256; id++)
                _colors[id] = 0xFF000000u | (uint)(id * 0x010101);
        }

        public static uint GetColor(int id) => Instance != null && Instance._colors.TryGetValue(id, out var color) ? color : 0u;
    }
}
