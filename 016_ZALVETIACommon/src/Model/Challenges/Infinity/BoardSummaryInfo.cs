/*
 * Copies a completed board's id, count, package id and ticket package id from BoardCompletedInfo.
 * ChestType is not taken from the response and stays 0 until a caller sets it.
 */
using Slots.Common.API.Model.InfinityChallenge;

namespace ZALVETIA.Common.Model.Challenges.Infinity
{
    public class BoardSummaryInfo
    {
        public int Id { get; }
        public int Count { get; }
        public int PackageId { get; }
        public long TicketPackageId { get; }
        public int ChestType { get; set; }

        public BoardSummaryInfo(BoardCompletedInfo boardCompletedInfo)
        {
            Id = boardCompletedInfo.Id;
            Count = boardCompletedInfo.Count;
            PackageId = boardCompletedInfo.PackageId;
            TicketPackageId = boardCompletedInfo.TicketPackageId;
        }
    }
}
