/*
 * Regular spin line animation for one Slot158 reel engine that leaves out the win line with index
 * 0.
 */
using System.Collections.Generic;
using ReelsEngine.BaseGame;
using ReelsEngine.ReelsSceneObjects;
using ReelsEngine.BaseGame.Config;
using Evtero.Actions.Interval;
using ZALVETIA.Machines.Slot.Actions.Lines;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Lines;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot158.Animations
{
    internal class Slot158RegularSpinLineAction(ReelsEngine.ReelEngine engine, List<List<int>> viewReels, IEnumerable<Line> winLines, ILineModel lineModel, IReelsLinesObject lineRenderer, ISpinConfig config, string animation, List<int> wildIndexes, List<int> bonusIndexes, List<int> scatterIndexes, ISoundPlayerWrapper sound) : RegularSpinLineAction(engine, viewReels, winLines, lineModel, lineRenderer, config, animation, wildIndexes, bonusIndexes, scatterIndexes, sound)
    {
        protected override AnimationLinesDataItem CreateAnimationItem(Line winLine, int wildIconIndex = -1)
        {
            // For LineIndex 0, a default AnimationLinesDataItem is returned instead of the base
            // item. Every other line, along with its wild icon index, goes to the base unchanged.
            return winLine.LineIndex != 0 ? base.CreateAnimationItem(winLine, wildIconIndex) : new AnimationLinesDataItem();
        }
    }
}
