// Stand-in for the engine's point in campaign time; the stand-in campaign's clock does not run.
namespace TaleWorlds.CampaignSystem
{
    public readonly struct CampaignTime
    {
        public const int HoursInDay = 24;
        /// <summary>
        /// This stub uses 30 days a season, unlike the game's 21-day seasons and 84-day years, so
        /// its year, season and day values differ from the game's.
        /// </summary>
        public const int DaysInSeason = 30;
        public const int SeasonsInYear = 4;

        private readonly long _hours;

        private CampaignTime(long hours)
        {
            _hours = hours;
        }

        /// <summary>
        /// Now is always time zero in this stub, unlike the game, where it follows the running
        /// campaign clock. So DaysFromNow counts from zero, and IsPast holds only for times before
        /// zero.
        /// </summary>
        public static CampaignTime Now => default;

        public static CampaignTime DaysFromNow(float days) => new CampaignTime(Now._hours + (long)(days * HoursInDay));

        private const int HoursInYear = HoursInDay * DaysInSeason * SeasonsInYear;

        public static CampaignTime YearsFromNow(float years) => new CampaignTime(Now._hours + (long)(years * HoursInYear));

        public float ElapsedYearsUntilNow => (Now._hours - _hours) / (float)HoursInYear;

        public bool IsPast => _hours < Now._hours;

        public static bool operator ==(CampaignTime x, CampaignTime y) => x._hours == y._hours;

        public static bool operator !=(CampaignTime x, CampaignTime y) => x._hours != y._hours;

        public override bool Equals(object obj) => obj is CampaignTime other && other == this;

        public override int GetHashCode() => _hours.GetHashCode();

        public int GetYear => (int)(_hours / HoursInDay / DaysInSeason / SeasonsInYear);

        public int GetSeasonOfYear => (int)(_hours / HoursInDay / DaysInSeason % SeasonsInYear);

        public int GetDayOfSeason => (int)(_hours / HoursInDay % DaysInSeason);

        public int GetHourOfDay => (int)(_hours % HoursInDay);

        public override string ToString() => $"year {GetYear} season {GetSeasonOfYear} day {GetDayOfSeason} hour {GetHourOfDay}";
    }
}
