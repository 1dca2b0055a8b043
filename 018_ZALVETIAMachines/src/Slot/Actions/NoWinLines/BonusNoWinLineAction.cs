/*
 * Bonus line action that keeps BonusLineAction's behavior and takes its colored lines from
 * NoWinLinesUtils, working from the win lines and the visible reels.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Actions.Lines;
using ReelsEngine;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Actions.NoWinLines
{
    internal class BonusNoWinLineAction : BonusLineAction
    {
        public BonusNoWinLineAction(ReelEngine engine, List<List<int>> viewReels, IEnumerable<Line> winLines,
            ILineModel lineModel, IReelsLinesObject lineRenderer, ISpinConfig config, string animation,
            ISoundPlayerWrapper sound, List<int> bonusIcons) : base(
                engine, viewReels, winLines, lineModel, lineRenderer, config, animation, sound, bonusIcons)
        {
        }

        /// <summary>
        /// The members are inherited from BonusLineAction, so no state of its own is stored here.
        /// </summary>
        protected override IEnumerable<ColoringLine> GetColoringLines()
        {
            return NoWinLinesUtils.GetColoringLines(WinLines, ViewReels, Engine, LineModel);
        }
    }
}
