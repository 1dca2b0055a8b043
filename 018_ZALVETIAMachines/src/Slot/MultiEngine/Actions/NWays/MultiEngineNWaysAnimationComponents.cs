using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.MultiEngine.Actions.Lines;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.SlotCommon.Slot49;

namespace ZALVETIA.Machines.Slot.MultiEngine.Actions.NWays
{
    /// <summary>
    /// The spin animations of a multi-engine slot that pays ways (162's builder makes them, its own regular and bonus
    /// spins build on them): as the lines' ones, but each engine that plays frames its ways' icons in their colours
    /// (its ways' plan, 49's <see cref="NWaysActionPlanBuilder"/>, on its frames' line model) instead of drawing lines
    /// (162's builder and components are their only callers).
    /// </summary>
    internal static class MultiEngineNWaysPlans
    {
        /// <summary>The ways' plan of one engine: its reels, its frames and lines object, its wild icons.</summary>
        public static NWaysActionPlanBuilder Create(ReelEngine engine, ReelsEngine.Lines.ILineModel lineModel,
            ReelsEngine.ReelsSceneObjects.IReelsLinesObject linesObject, IGraphicsSlotParams slotParams)
        {
            return new NWaysActionPlanBuilder(engine, lineModel, linesObject, "repeated", null, null, null, slotParams.WildIcons, null, null);
        }
    }

    /// <summary>A regular spin of a multi-engine ways slot: each engine that plays frames its ways, all at once.</summary>
    public class MultiEngineNWaysRegularSpinAnimationComponent : MultiEngineRegularSpinAnimationComponent
    {
        protected override AbstractIntervalAction CreateLineAnimation(SpinResponse response, IReelSoundModel soundModelFactory)
        {
            if (_reelEngines == null)
                return base.CreateLineAnimation(response, soundModelFactory);
            return _reelEngines.CreateAllEnginesParallelAction(i => WaysPlan(i).BuildRegularLineAnimation(_responseHolder.SubWinLines[i],
                _responseHolder.SubViewReels[i], _slotState.GetSpinConfig(_gameConfigs[i]), soundModelFactory));
        }

        protected override AbstractIntervalAction CreateAutoSpinsLineAnimation(SpinResponse response, IReelSoundModel soundModelFactory)
        {
            if (_reelEngines == null)
                return base.CreateAutoSpinsLineAnimation(response, soundModelFactory);
            return _reelEngines.CreateAllEnginesParallelAction(i => WaysPlan(i).BuildAutoSpinsLineAnimation(_responseHolder.SubWinLines[i],
                _responseHolder.SubViewReels[i], _gameConfigs[i].FreeSpinConfig, soundModelFactory));
        }

        private NWaysActionPlanBuilder WaysPlan(int engine) =>
            MultiEngineNWaysPlans.Create(_reelEngines[engine], _slotParams.MultiLineModels[engine], _linesRenderObjects[engine], _slotParams.Params[engine]);
    }

    /// <summary>A bonus spin of a multi-engine ways slot: each engine that plays frames its ways and its bonus icons.</summary>
    public class MultiEngineNWaysBonusAnimationComponent : MultiEngineBonusAnimationComponent
    {
        protected override AbstractIntervalAction CreateBonusAnimation(SpinResponse response)
        {
            if (_reelEngines == null)
                return base.CreateBonusAnimation(response);
            return _reelEngines.CreateAllEnginesParallelAction(i => MultiEngineNWaysPlans
                .Create(_reelEngines[i], _slotParams.MultiLineModels[i], _linesRenderObjects[i], _slotParams.Params[i])
                .BuildScatterLineAnimation(_responseHolder.SubWinLines[i], _responseHolder.SubViewReels[i],
                    _slotState.GetSpinConfig(_gameConfigs[i]), _gameConfigs[i].AnticipationConfig, GetRegularSoundModel()));
        }
    }

    /// <summary>A scatter spin of a multi-engine ways slot: each engine that plays frames its ways and its scatter icons.</summary>
    public class MultiEngineNWaysScatterAnimationComponent : MultiEngineScatterAnimationComponent
    {
        protected override AbstractIntervalAction BuildScatterLineAnimation(SpinResponse response)
        {
            if (_reelEngines == null)
                return base.BuildScatterLineAnimation(response);
            return _reelEngines.CreateAllEnginesParallelAction(i => MultiEngineNWaysPlans
                .Create(_reelEngines[i], _slotParams.MultiLineModels[i], _linesRenderObjects[i], _slotParams.Params[i])
                .BuildScatterLineAnimation(_responseHolder.SubWinLines[i], _responseHolder.SubViewReels[i],
                    _gameConfigs[i].FreeSpinConfig, _gameConfigs[i].AnticipationConfig, GetRegularSoundModel()));
        }
    }

    /// <summary>Free spins of a multi-engine ways slot: each free spin's engines frame their ways.</summary>
    public class MultiEngineNWaysFreeSpinAnimationComponent : MultiEngineFreeSpinAnimationComponent
    {
        protected override AbstractIntervalAction BuildFreeSpinLineAction(SpinResponse response, ISpinConfig spinConfig)
        {
            if (_reelEngines == null)
                return base.BuildFreeSpinLineAction(response, spinConfig);
            return _reelEngines.CreateAllEnginesParallelAction(i => MultiEngineNWaysPlans
                .Create(_reelEngines[i], _slotParams.MultiLineModels[i], _linesRenderObjects[i], _slotParams.Params[i])
                .BuildFreeSpinsLineAnimation(_responseHolder.SubWinLines[i], _responseHolder.SubViewReels[i], spinConfig,
                    MachineEnvironment.FreeSpinSoundModel));
        }
    }
}
