// Stand-in for the engine's item.
using TaleWorlds.Localization;
using TaleWorlds.ObjectSystem;

namespace TaleWorlds.Core
{
    public class ItemObject : MBObjectBase
    {
        public ItemObject(string stringId) : base(stringId)
        {
        }

        public bool IsBannerItem { get; set; }

        /// <summary>
        /// The stub lists only four item types, so Goods is 3 here, while the game's enum has more
        /// types, some of them before Goods, and so different numbers.
        /// </summary>
        public enum ItemTypeEnum
        {
            Invalid,
            Horse,
            OneHandedWeapon,
            Goods,
        }

        public TextObject Name { get; set; }

        public ItemTypeEnum ItemType { get; set; }

        public int Value { get; set; }

        public int Tier { get; set; }

        public BasicCultureObject Culture { get; set; }

        public bool IsCivilian { get; set; }

        public bool IsFood { get; set; }

        public bool IsTradeGood => ItemType == ItemTypeEnum.Goods;

        // The weapon data of a weapon; none for other items.
        public WeaponComponentData PrimaryWeapon { get; set; }

        public float Weight { get; set; }
    }
}
