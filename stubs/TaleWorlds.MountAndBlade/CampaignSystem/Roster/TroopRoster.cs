// Stand-in for the engine's troop list of a party: its entries in an array, changed by index.
using TaleWorlds.CampaignSystem.Party;

namespace TaleWorlds.CampaignSystem.Roster
{
    public sealed class TroopRoster
    {
        private TroopRosterElement[] _data = new TroopRosterElement[4];
        private int _count;

        internal TroopRoster(PartyBase ownerParty)
        {
            OwnerParty = ownerParty;
        }

        internal PartyBase OwnerParty { get; }

        public int Count => _count;

        public int TotalHealthyCount => GetTroopRoster().Sum(element => element.Number - element.WoundedNumber);

        public int TotalWounded => GetTroopRoster().Sum(element => element.WoundedNumber);

        public int TotalManCount => GetTroopRoster().Sum(element => element.Number);

        public int TotalHeroes => GetTroopRoster().Where(element => element.Character.IsHero).Sum(element => element.Number);

        public int TotalWoundedHeroes => GetTroopRoster().Where(element => element.Character.IsHero).Sum(element => element.WoundedNumber);

        public int GetTroopCount(CharacterObject troop) => GetTroopRoster().Where(element => element.Character == troop).Sum(element => element.Number);

        public int GetElementXp(CharacterObject character) => GetTroopRoster().Where(element => element.Character == character).Sum(element => element.Xp);

        public List<TroopRosterElement> GetTroopRoster() => _data.Take(_count).ToList();

        public int FindIndexOfTroop(CharacterObject character) =>
            Array.FindIndex(_data, 0, _count, element => element.Character == character);

        // A character not on the list yet gets an entry when men are added.
        public int AddToCounts(CharacterObject character, int count, int woundedCount = 0)
        {
            var index = FindIndexOfTroop(character);
            if (index < 0 && count > 0)
            {
                if (_count == _data.Length)
                    Array.Resize(ref _data, _count * 2);
                _data[index = _count++] = new TroopRosterElement(character);
            }
            return AddToCountsAtIndex(index, count, woundedCount, 0, true);
        }

        // A character not on the list yet gets an entry, at the front if asked, when men are added.
        public int AddToCounts(CharacterObject character, int count, bool insertAtFront, int woundedCount = 0, int xpChange = 0, bool removeDepleted = true, int index = -1)
        {
            index = index >= 0 ? index : FindIndexOfTroop(character);
            if (index < 0 && count > 0)
            {
                if (_count == _data.Length)
                    Array.Resize(ref _data, _count * 2);
                index = insertAtFront ? 0 : _count;
                Array.Copy(_data, index, _data, index + 1, _count++ - index);
                _data[index] = new TroopRosterElement(character);
            }
            return index < 0 ? -1 : AddToCountsAtIndex(index, count, woundedCount, xpChange, removeDepleted);
        }

        public void AddXpToTroop(CharacterObject character, int xpAmount)
        {
            var index = FindIndexOfTroop(character);
            if (index >= 0)
                AddToCountsAtIndex(index, 0, 0, xpAmount, false);
        }

        // Returns the entry's index, or -1 when the entry ran out of men and was removed.
        public int AddToCountsAtIndex(int index, int countChange, int woundedCountChange = 0, int xpChange = 0, bool removeDepleted = true)
        {
            ref var element = ref _data.AsSpan(0, _count)[index];
            element.Number += countChange;
            element.WoundedNumber = Math.Min(element.Number, element.WoundedNumber + woundedCountChange);
            element.Xp += xpChange;
            if (!removeDepleted || element.Number > 0)
                return index;
            Array.Copy(_data, index + 1, _data, index, --_count - index);
            _data[_count] = default;
            return -1;
        }
    }
}
