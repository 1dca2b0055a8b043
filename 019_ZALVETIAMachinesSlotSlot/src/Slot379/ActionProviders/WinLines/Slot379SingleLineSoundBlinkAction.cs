using System.Collections.Generic;
using Evtero.Actions;
using Evtero.Actions.Interval;
using ReelsEngine.BaseGame.Config;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Core.BaseGame;
using ZALVETIA.Machines.Core.Lines;
using ZALVETIA.Machines.Core.ReelsSceneObjects;
using ZALVETIA.Machines.Slot.Slot.Slot355;
using Line = ReelsEngine.BaseGame.ReelNetAPI.Line;

namespace ZALVETIA.Machines.Slot.Slot.Slot379.ActionProviders.WinLines
{
    /// <summary>
    /// A win line shown on its own with its sound on the 355 family's engines (one a cell, 417 takes it): each of the
    /// line's icons plays the single animation on its cell's engine, whose one stopped icon it is, as 417's auto-spin
    /// lines play theirs.
    /// </summary>
    public class Slot379SingleLineSoundBlinkAction : SingleLineSoundBlinkAction
    {
        private readonly Slot355ReelEngineHelper _reelEngineHelper;

        public Slot379SingleLineSoundBlinkAction(Slot355ReelEngineHelper reelEngineHelper, IReelEngine engine, IEnumerable<Line> winLines,
            AnimationLinesDataItem animationData, IEnumerable<int> wildIcons, AbstractIntervalAction noSoundAction = null,
            ILineModel lineModel = null, IReelsLinesObject lineRenderer = null, ISpinConfig config = null, string animation = null,
            string singleAnimName = null)
            : base(engine, winLines, animationData, wildIcons, noSoundAction, lineModel, lineRenderer, config, animation, singleAnimName)
        {
            _reelEngineHelper = reelEngineHelper;
        }

        protected override AbstractIntervalAction StartAnimationOnIcon(int reelIndex, int lineIndex) =>
            CellAnimation(reelIndex, lineIndex, true);

        protected override AbstractIntervalAction StopAnimationOnIcon(int reelIndex, int lineIndex) =>
            CellAnimation(reelIndex, lineIndex, false);

        private AbstractIntervalAction CellAnimation(int reelIndex, int lineIndex, bool start) =>
            new FuncIntervalAction(() =>
            {
                var reelEngine = _reelEngineHelper.GetEngine(reelIndex, lineIndex);
                var entity = reelEngine.GetStopedEntity(0, 0);
                if (entity == null || string.IsNullOrEmpty(_singleAnimName))
                    return;
                if (start)
                    reelEngine.StartAnimation(entity, _singleAnimName, null);
                else
                    reelEngine.StopAnimation(entity, _singleAnimName);
            }, true);
    }
}
