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
    /// The details of a contest the user takes part in.
    /// </summary>
    public class ContestInfoResponse
    {
    }

    /// <summary>
    /// The contests' settings.
    /// </summary>
    public class ContestsSettingsResponse
    {
    }
}
