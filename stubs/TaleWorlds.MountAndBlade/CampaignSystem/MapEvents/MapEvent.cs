// Stand-in for the engine's battle: its two sides (defenders first), its rounds and its end. A new
// battle is in the current campaign's list until it ends.
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;

namespace TaleWorlds.CampaignSystem.MapEvents
{
    public sealed class MapEvent
    {
        public enum BattleTypes
        {
            FieldBattle,
            Raid,
            ForcingSupplies,
            ForcingVolunteers,
        }

        private enum MapEventState
        {
            Fighting,
            Finishing,
            Finished,
        }

        private readonly MapEventSide[] _sides;
        private readonly BattleTypes _type;
        private MapEventState _state;
        private bool _isFinishCalled;
        private BattleSideEnum _overrideWinner = BattleSideEnum.None;

        public MapEvent(BattleTypes type, Settlement mapEventSettlement = null)
        {
            _type = type;
            MapEventSettlement = mapEventSettlement;
            _sides = new[] { new MapEventSide(this), new MapEventSide(this) };
            Campaign.Current?.MapEventManager.MapEvents.Add(this);
        }

        public MapEventSide DefenderSide => _sides[0];

        public MapEventSide AttackerSide => _sides[1];

        public Settlement MapEventSettlement { get; }

        public bool IsRaid => _type == BattleTypes.Raid;

        public bool IsForcingSupplies => _type == BattleTypes.ForcingSupplies;

        public bool IsForcingVolunteers => _type == BattleTypes.ForcingVolunteers;

        public bool IsFinalized => _state == MapEventState.Finished;

        public BattleSideEnum WinningSide { get; private set; } = BattleSideEnum.None;

        public void SetOverrideWinner(BattleSideEnum winner)
        {
            _overrideWinner = winner;
        }

        // One round: a party that has left a side is dropped from it, and a battle whose finish was
        // called ends.
        public void Update()
        {
            foreach (var side in _sides)
                side.Parties.RemoveAll(party => party.Party.MapEventSide != side);
            if (_isFinishCalled)
                FinalizeEvent();
        }

        // The end: the side set to win wins, every party leaves and the campaign drops the battle.
        public void FinalizeEvent()
        {
            _isFinishCalled = true;
            _state = MapEventState.Finishing;
            foreach (var side in _sides)
                foreach (var party in side.Parties.ToList())
                    party.Party.MapEventSide = null;
            WinningSide = _overrideWinner;
            _state = MapEventState.Finished;
            Campaign.Current?.MapEventManager.MapEvents.Remove(this);
        }
    }
}
