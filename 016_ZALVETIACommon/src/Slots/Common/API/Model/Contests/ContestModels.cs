namespace Slots.Common.API.Model.Contests
{
    /// <summary>
    /// A contest the user won a prize in: the prize, the place and when the contest ended
    /// (milliseconds since the epoch).
    /// </summary>
    public class WinningHistoryItem
    {
        public double Amount { get; set; }

        public int Rank { get; set; }

        public long ContestEndTs { get; set; }
    }

    /// <summary>
    /// A contest of the user's list, as the contests service lists it.
    /// </summary>
    public class ContestUserListResponse
    {
        public ContestListEntity ContestListEntity { get; set; }
    }

    /// <summary>
    /// The contest itself: the machine whose logo it shows.
    /// </summary>
    public class ContestListEntity
    {
        public int LogoGameSubTypeId { get; set; }
    }

    /// <summary>
    /// The details of a contest the user takes part in: its players, its prize pool, its length and
    /// the time left (seconds).
    /// </summary>
    public class ContestInfoResponse
    {
        public int PlayersCount { get; set; }

        public double PrizePool { get; set; }

        public long Duration { get; set; }

        public double TimeToFinish { get; set; }
    }

    /// <summary>
    /// The contests' settings.
    /// </summary>
    public class ContestsSettingsResponse
    {
    }
}
