using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Slot.SlotCommon;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot85
{
    /// <summary>
    /// The grill master's run read from a spin's answer (a reading of its runner's and constants' names; the answer
    /// carries no field of its own for it): the grill is where the view shows the grill icon; its items' values are the
    /// spin's line wins, one throw each; the cells it blows up are those showing the icons that turn into wilds, the
    /// cells it doubles or triples those showing the x2 and x3 wilds.
    /// </summary>
    internal class KingOfGrillManDto
    {
        public class Position
        {
            public int Reel { get; }

            public int Line { get; }

            public Position(int reel, int line)
            {
                Reel = reel;
                Line = line;
            }
        }

        public Position GrillPosition { get; private set; }

        public List<long> Values { get; private set; }

        public List<Position> BoomPositions { get; private set; }

        public List<Position> X2Positions { get; private set; }

        public List<Position> X3Positions { get; private set; }

        public long WinAmount { get; private set; }

        /// <summary>The run of the answer, or null when the grill master does not run on it.</summary>
        public static KingOfGrillManDto Read(SpinResponse response, SlotStateListener slotStateListener)
        {
            if (!KingOfGrillUtils.IsGrillMasterRun(response))
            {
                return null;
            }

            return new KingOfGrillManDto
            {
                GrillPosition = Find(response, icon => icon == KingOfGrillConstants.GRILL_ICON_INDEX).First(),
                Values = response.WinLines.Select(line => line.WinAmount).ToList(),
                BoomPositions = Find(response, KingOfGrillConstants.ICONS_TRANSFORM_TO_WILD.Contains).ToList(),
                X2Positions = Find(response, icon => icon == KingOfGrillConstants.WILD_MULTIPLIER_X2).ToList(),
                X3Positions = Find(response, icon => icon == KingOfGrillConstants.WILD_MULTIPLIER_X3).ToList(),
                WinAmount = response.WinAmount,
            };
        }

        /// <summary>The cells of the view (read row by row) whose icon matches, reel by reel.</summary>
        private static IEnumerable<Position> Find(SpinResponse response, System.Func<int, bool> match)
        {
            var view = response.ViewReels;
            return Enumerable.Range(0, view[0].Count)
                .SelectMany(reel => Enumerable.Range(0, view.Count).Where(line => match(view[line][reel]))
                    .Select(line => new Position(reel, line)));
        }
    }
}
