/*
 * Mutable record of a contest the user takes part in. Only Duration is fixed at construction, and
 * callers assign every other field afterwards.
 */
using Slots.Common.API.Model.Contests;

namespace ZALVETIA.Common.Model.Contests
{
    public class EnvolvedContest
    {
        public EnvolvedContest(long duration)
        {
            Duration = duration;
        }

        public double TimeToFinish { get; set; }
        public long Duration { get; }
        public int Rank { get; set; }
        public double Prize { get; set; }
        public int ContestId { get; set; }
        /// <summary>
        /// Read through ListInfo on each access, so it throws NullReferenceException while ListInfo
        /// is unset.
        /// </summary>
        public int GameSubTypeId => ListInfo.ContestListEntity.LogoGameSubTypeId;
        public int PrizesCount { get; set; }
        public ContestUserListResponse ListInfo { get; set; }

        public ContestInfoResponse Info { get; set; }
    }
}
