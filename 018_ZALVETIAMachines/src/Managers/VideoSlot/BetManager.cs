using System;
using Slots.Common;

namespace ZALVETIA.Machines.Managers.VideoSlot
{
    /// <summary>
    /// The video slots' bet: the slots' feature manager whose lines change by a fixed step (a slot of 10, 20, 30 and
    /// 40 lines steps by 10), within the line counts the player's level unlocks.
    /// </summary>
    public class BetManager : GameFeatureManager
    {
        public BetManager(int gameSubTypeId, GameSession gameSession, IEventAggregator eventAggregator, int linesCountOnChange)
            : base(gameSubTypeId, gameSession, eventAggregator)
        {
            LinesCountOnChange = linesCountOnChange;
        }

        /// <summary>The lines one press adds or takes away.</summary>
        public int LinesCountOnChange { get; }

        public override void IncreaseLines()
        {
            SetLinesCount(Math.Min(LinesCount + LinesCountOnChange, MaxLinesCount));
        }

        public override void DecreaseLines()
        {
            SetLinesCount(Math.Max(LinesCount - LinesCountOnChange, Math.Min(LinesCountOnChange, MaxLinesCount)));
        }
    }
}
