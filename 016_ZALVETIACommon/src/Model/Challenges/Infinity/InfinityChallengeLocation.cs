/*
 * Builds a location from LocationInfo with one Board for each board entry, then refreshes it from
 * progress responses. UpdateProgressInfo sets the status and skip card info and, unless the
 * location is completed, passes each board's progress to the Board with the same id. Status is
 * null until the first update, so it is nullable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evtero.Ext;
using Slots.Common.API.Model.InfinityChallenge;

namespace ZALVETIA.Common.Model.Challenges.Infinity
{
    /// <summary>
    /// Data for infinity challenge location 
    /// </summary>
    public class InfinityChallengeLocation
    {
        public int Id { get; }
        public InfinityChallengeLocationType LocationType { get; }
        public string Name { get; }
        public InfinityChallengeStatus? Status { get; private set; }
        public IList<Board> Boards { get; } = new List<Board>();
        public int SkipCardsCount { get; private set; }
        public SkipCardsInfo SkipCardsInfo { get; private set; }

        public InfinityChallengeLocation(LocationInfo locationInfo)
        {
            Id = locationInfo.Id;
            // The location type is the id itself cast to the enum; ids with no matching member map
            // to Undefined instead of a number with no member.
            LocationType = Enum.IsDefined(typeof(InfinityChallengeLocationType), locationInfo.Id) ? (InfinityChallengeLocationType)locationInfo.Id : InfinityChallengeLocationType.Undefined;
            Name = locationInfo.Name;
            Status = null;

            // Boards keep the order of locationInfo.Boards.
            foreach (var board in locationInfo.Boards)
            {
                Boards.Add(new Board(board));
            }
        }

        public void UpdateProgressInfo(LocationProgressInfoResponse locationProgressInfo)
        {
            // Status text that cannot be parsed counts as Completed, which also skips the board
            // updates below.
            Status = locationProgressInfo.Status.ParseValuedEnum(InfinityChallengeStatus.Completed);
            SkipCardsInfo = locationProgressInfo.SkipCard;

            // A completed location keeps its last board progress, although SkipCardsInfo above is
            // still refreshed.
            if (Status == InfinityChallengeStatus.Completed)
            {
                return;
            }

            // Boards absent from the response keep their old progress, and response boards whose
            // id matches no Board are ignored. If ids repeat, only the first matching Board is
            // updated.
            foreach (var board in locationProgressInfo.Boards)
            {
                Boards.FirstOrDefault(c => c.Id == board.Id)?.UpdateProgress(board);
            }
        }
    }
}
