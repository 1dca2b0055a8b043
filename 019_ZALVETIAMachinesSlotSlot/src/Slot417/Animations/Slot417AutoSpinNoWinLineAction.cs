/*
 * Supplies the per-icon start and stop actions used when win lines are shown during auto-spin.
 * Each action looks up a reel engine from the shared helper for the given reel and row only when
 * it runs, then plays or stops the fixed "repeated" animation on that engine's entity.
 */
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Slot.Slot.Slot355;
using ZALVETIA.Machines.Slot.Slot.Slot384.Animations;
using Evtero.Scene.V3;
using System.Collections.Generic;
using ReelsEngine.BaseGame.Config;
using ZALVETIA.Machines.Core.Lines;
using ZALVETIA.Machines.Core.ReelNetAPI.Model;
using ZALVETIA.Machines.Core.ReelsSceneObjects;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Line = ReelsEngine.BaseGame.ReelNetAPI.Line;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.Animations
{
    internal class Slot417AutoSpinNoWinLineAction : Slot384AutoSpinNoWinLineAction
    {
        /// <summary>
        /// The helper maps a reel and row position to its own reel engine, and both icon actions go
        /// through it instead of the base engine.
        /// </summary>
        private readonly Slot355ReelEngineHelper _reelEngineHelper;

        public Slot417AutoSpinNoWinLineAction(
            Slot355ReelEngineHelper reelEngineHelper,
            IReelEngine engine,
            List<List<int>> viewReels,
            IEnumerable<Line> winLines,
            ILineModel lineModel,
            IReelsLinesObject lineRenderer,
            ISpinConfig config,
            SoundPlayerNode winSound,
            SoundPlayerNode fsSound)
            : base(engine, viewReels, winLines, lineModel, lineRenderer, config, winSound, fsSound) =>
            _reelEngineHelper = reelEngineHelper;

        protected override AbstractIntervalAction StartAnimationOnIcon(int reelIndex, int lineIndex) =>
            new FuncIntervalAction(() =>
            {
                var reelEngine = _reelEngineHelper.GetEngine(reelIndex, lineIndex);
                // The entity at position 0,0 of the returned engine is the one animated. When that
                // slot holds nothing, the action returns without starting any animation.
                var entity = reelEngine.GetStopedEntity(0, 0);
           
                if (entity == null) return;
                
                reelEngine.StartAnimation(entity, "repeated", null);
            });

        protected override AbstractIntervalAction StopAnimationOnIcon(int reelIndex, int lineIndex) =>
            new FuncIntervalAction(() =>
            {
                var reelEngine = _reelEngineHelper.GetEngine(reelIndex, lineIndex);
                // This mirrors the start action, so stopping looks up the same engine and entity
                // that starting used.
                var entity = reelEngine.GetStopedEntity(0, 0);
           
                if (entity == null) return;

                reelEngine.StopAnimation(entity, "repeated");
            });
    }
}
