/*
 * Scatter line action for the start of free spins that keeps all of ScatterLineAction's behavior
 * and changes only which lines get colored, taking them from NoWinLinesUtils.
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
    internal class BeginFreeSpinNoWinLineAction : ScatterLineAction
    {
        public BeginFreeSpinNoWinLineAction(ReelEngine engine, List<List<int>> viewReels, IEnumerable<Line> winLines,
            ILineModel lineModel, IReelsLinesObject lineRenderer, ISpinConfig config, string animation,
            ISoundPlayerWrapper winLinesSound, ISoundPlayerWrapper spinSound, IEnumerable<int> scatterIcons)
            : base(engine, viewReels, winLines, lineModel, lineRenderer, config, animation, winLinesSound, spinSound,
                scatterIcons)
        {
        }

        /// <summary>
        /// ViewReels, Engine and LineModel come from the base class; only the source of the
        /// coloring lines changes.
        /// </summary>
        protected override IEnumerable<ColoringLine> GetColoringLines()
        {
            return NoWinLinesUtils.GetColoringLines(WinLines, ViewReels, Engine, LineModel);
        }
    }
}
