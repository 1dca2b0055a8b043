/*
 * Immutable view objects for a maze mini-game's progress: a door's position and state, the overall
 * progress with its current board and round, and per-milestone reward data. A progress state holds
 * its milestones, and each milestone carries its board, whether it is completed, and its chest,
 * coin and crown rewards.
 */
using System.Collections.Generic;
using Slots.Common.API.Model.Collectibles;

namespace ZALVETIA.Common.UI.Model.Maze
{
    public class MazeDoorStateVo
    {
        public int Position { get; }

        public MazeDoorState State { get; }

        public MazeDoorStateVo(int position, MazeDoorState state)
        {
            Position = position;
            State = state;
        }
    }

    public class MazeGameProgressStateVo
    {
        public long CurrentBoardId { get; }

        public double Progress { get; }

        public int Round { get; }

        /// <summary>
        /// The constructor stores the given sequence reference as it is, so a lazily evaluated
        /// sequence is re-enumerated on every read.
        /// </summary>
        public IEnumerable<MazeMilestoneVo> Milestones { get; }

        public MazeGameProgressStateVo(long currentBoardId, double progress, int round,
            IEnumerable<MazeMilestoneVo> milestones)
        {
            CurrentBoardId = currentBoardId;
            Progress = progress;
            Round = round;
            Milestones = milestones;
        }
    }

    public class MazeMilestoneVo
    {
        public int NumberInOrder { get; }

        public long BoardId { get; }

        public bool Completed { get; }

        public ChestInfo ChestInfo { get; }

        public double CoinsAmount { get; }

        public long CrownsCount { get; }

        public MazeMilestoneVo(int numberInOrder, long boardId, bool completed, ChestInfo chestInfo, double coinsAmount, long crownsCount)
        {
            NumberInOrder = numberInOrder;
            BoardId = boardId;
            Completed = completed;
            ChestInfo = chestInfo;
            CoinsAmount = coinsAmount;
            CrownsCount = crownsCount;
        }
    }
}
