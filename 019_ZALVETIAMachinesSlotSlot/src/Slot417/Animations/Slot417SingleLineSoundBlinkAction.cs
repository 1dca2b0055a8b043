/*
 * Extends the single-line sound blink with a minimum duration. The base line animation runs in
 * parallel with an empty interval of the given length, so the action lasts at least that long. All
 * other arguments pass straight to the base class.
 */
using ZALVETIA.Machines.Core;
using System.Collections.Generic;
using ZALVETIA.Machines.Core.ReelNetAPI.Model;
using ZALVETIA.Machines.Core.ReelsSceneObjects;
using ZALVETIA.Machines.Core.Lines;
using ZALVETIA.Machines.Core.BaseGame;
using ReelsEngine.BaseGame.Config;
using ZALVETIA.Machines.Slot.Slot.Slot355;
using ZALVETIA.Machines.Slot.Slot.Slot379.ActionProviders.WinLines;
using Evtero.Actions.Interval;
using Line = ReelsEngine.BaseGame.ReelNetAPI.Line;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.Animations
{
    internal class Slot417SingleLineSoundBlinkAction : Slot379SingleLineSoundBlinkAction
    {
        /// <summary>
        /// Length in milliseconds of the padding interval. The default of 0 leaves the base
        /// animation's length unchanged.
        /// </summary>
        private readonly int _soundDuration;
        
        public Slot417SingleLineSoundBlinkAction(
            Slot355ReelEngineHelper reelEngineHelper,
            IReelEngine engine,
            IEnumerable<Line> winLines,
            AnimationLinesDataItem animationData,
            IEnumerable<int> wildIcons,
            int soundDuration = 0,
            AbstractIntervalAction noSoundAction = null,
            ILineModel lineModel = null,
            IReelsLinesObject lineRenderer = null,
            ISpinConfig config = null,
            string animation = null,
            string singleAnimName = null)
            : base(
                reelEngineHelper,
                engine,
                winLines,
                animationData,
                wildIcons,
                noSoundAction,
                lineModel,
                lineRenderer,
                config,
                animation,
                singleAnimName)
        {
            _soundDuration = soundDuration;
        }
        
        /// <summary>
        /// For example, a 1200 ms line animation with a 1750 ms sound duration lasts 1750 ms. A
        /// 2000 ms animation is not lengthened.
        /// </summary>
        protected override AbstractIntervalAction CreateLineAnimation() =>
            new ParallelInterval(
                base.CreateLineAnimation(),
                new EmptyIntervalAction(_soundDuration)
            );
    }
}
