/*
 * Passes every setting to the base sound blink and only swaps in a tall wild sound when one is
 * given.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Core.BaseGame;
using ReelsEngine.BaseGame.Config;
using ZALVETIA.Machines.Core.Lines;
using ZALVETIA.Machines.Core.ReelNetAPI.Model;
using ZALVETIA.Machines.Core.ReelsSceneObjects;
using Evtero.Actions.Interval;
using Evtero.Scene.V3;
using Line = ReelsEngine.BaseGame.ReelNetAPI.Line;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.WinLines
{
    internal class Slot442SingleLineSoundBlinkAction : SingleLineSoundBlinkAction
    {
        public Slot442SingleLineSoundBlinkAction(
            IReelEngine engine,
            IEnumerable<Line> winLines,
            AnimationLinesDataItem animationData,
            IEnumerable<int> wildIcons,
            SoundPlayerNode tallWildSound = null,
            AbstractIntervalAction noSoundAction = null,
            ILineModel lineModel = null,
            IReelsLinesObject lineRenderer = null,
            ISpinConfig config = null,
            string animation = null,
            string singleAnimName = null
        ) : base(engine, winLines, animationData, wildIcons, noSoundAction, lineModel, lineRenderer, config,
            animation, singleAnimName)
        {
            // A null tallWildSound keeps the Sound set by the base; the regular-spin action passes
            // null for lines without the tall wild symbol.
            if (tallWildSound != null)
            {
                Sound = tallWildSound;
            }
        }
    }
}
