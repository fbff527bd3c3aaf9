// Stand-in for the engine's ship: the party that owns it, its hull's hit points and its worth.
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.ObjectSystem;

namespace TaleWorlds.CampaignSystem.Naval
{
    public sealed class Ship : MBObjectBase
    {
        private PartyBase _owner;

        public Ship(string stringId) : base(stringId)
        {
        }

        // A ship is on its owner's list of ships.
        public PartyBase Owner
        {
            get => _owner;
            set
            {
                _owner?.ShipList.Remove(this);
                _owner = value;
                value?.ShipList.Add(this);
            }
        }

        public float HitPoints { get; set; }

        public float MaxHitPoints { get; set; }

        public int Value { get; set; }
    }
}
