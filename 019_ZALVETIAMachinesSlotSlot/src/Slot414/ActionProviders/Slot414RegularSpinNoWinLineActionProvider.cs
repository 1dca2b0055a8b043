/*
 * Picks and builds the animation played after a spin on the Slot414 machine, as an interval action
 * made from the current spin response. GetAction tests the state in a fixed order and hands off to
 * one of three builders, which differ in the action class they create. All three share the same
 * line model, lines object and spin config chosen by GetRegularSpinConfig. The response is read
 * from the provider on each call, so the action matches whatever spin is current when GetAction
 * runs.
 */
using System.Linq;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Core.BaseGame;
using ReelsEngine.BaseGame.Config;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.ReelsSceneObjects;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Actions.Lines;
using ZALVETIA.Machines.Slot.Common.Infra;
using ZALVETIA.Machines.Slot.Slot.Slot414.Actions;
using ZALVETIA.Machines.Slot.Slot.Slot414.Configs;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero.Actions.Interval;

namespace ZALVETIA.Machines.Slot.Slot.Slot414.ActionProviders
{
    public class Slot414RegularSpinNoWinLineActionProvider : ISlotActionProvider<WinLineActionType>
    {
        private readonly IResponseProvider<SpinResponse> _spinResponseProvider;
        private readonly IReelSoundModel _soundModel;
        private readonly IReelEngine _reelEngine;
        private readonly ILineModelProvider _lineModelProvider;
        private readonly IReelsLinesObject _reelsLinesObject;
        private readonly IGameConfig _gameConfig;
        private readonly ISlotStateProvider _slotState;
        private readonly IGraphicsSlotParams _slotParams;
        private readonly ICondition _isRsStart;
        private readonly IMultiReelEngine _multiReelEngine;
        private readonly Slot414SwitcherConfig _switcherConfig;

        public WinLineActionType ActionType { get; }

        public Slot414RegularSpinNoWinLineActionProvider(
            IResponseProvider<SpinResponse> spinResponseProvider,
            IConditionProvider conditionProvider,
            IReelSoundModel soundModel,
            IReelEngine reelEngine,
            ILineModelProvider lineModelProvider,
            IReelsLinesObject reelsLinesObject,
            IGameConfig gameConfig,
            ISlotStateProvider slotState,
            IGraphicsSlotParams slotParams,
            IReelsLinesObject lineRenderer,
            IMultiReelEngine multiReelEngine,
            Slot414SwitcherConfig switcherConfig)
        {
            _spinResponseProvider = spinResponseProvider;
            _soundModel = soundModel;
            _reelEngine = reelEngine;
            _lineModelProvider = lineModelProvider;
            _reelsLinesObject = reelsLinesObject;
            _gameConfig = gameConfig;
            _slotState = slotState;
            _slotParams = slotParams;
            _multiReelEngine = multiReelEngine;
            _switcherConfig = switcherConfig;

            // The condition is looked up once by name here, but it is only evaluated in GetAction,
            // so its state is read fresh on every call.
            _isRsStart = conditionProvider.GetCondition<ICondition>("IsReSpinsStart");
        }

        /// <summary>
        /// Order matters: a scatter response wins over every state, so a scatter during free spins
        /// still gets the scatter action. Free spins and the IsReSpinsStart condition both lead to
        /// the auto-spin action before the autospin flag is checked. Only a non-scatter spin
        /// outside free spins, with the condition unsatisfied and autospins off, gets the regular
        /// line action.
        /// </summary>
        public AbstractIntervalAction GetAction()
        {
            if (_spinResponseProvider.Current.IsScatter)
            {
                return CreateScatterAnimation(_spinResponseProvider.Current, _soundModel);
            }

            if (_slotState.IsFreespins)
            {
                return CreateAutoSpinsLineAnimation(_spinResponseProvider.Current, _soundModel);
            }

            if (_isRsStart.IsSatisfied())
            {
                return CreateAutoSpinsLineAnimation(_spinResponseProvider.Current, _soundModel);
            }

            return _slotState.IsAutospins == false
                ? CreateLineAnimation(_spinResponseProvider.Current, _soundModel)
                : CreateAutoSpinsLineAnimation(_spinResponseProvider.Current, _soundModel);
        }

        private AbstractIntervalAction CreateScatterAnimation(SpinResponse response,
            IReelSoundModel soundModelFactory)
        {
            // During free spins the scatter action runs on the engine at FreeSpinsEngineIndex in
            // the multi-engine list; otherwise it runs on the main engine.
            var engine = _slotState.IsFreespins ? _multiReelEngine.ReelEngines[_switcherConfig.FreeSpinsEngineIndex] : _reelEngine;
            // The scatter icon indexes are what the scatter action matches against the first cell
            // of a scatter line.
            return new Slot414ScatterNoWinLineAction(engine, response.ViewReels,
                response.WinLines, _lineModelProvider.LineModel, _reelsLinesObject,
                GetRegularSpinConfig(),
                "repeated", soundModelFactory.GetWinSound(),
                soundModelFactory.GetStartSpinSound(),
                _slotParams.ScatterIcons.Select(icon => icon.IconIndex).ToList());
        }

        private AbstractIntervalAction CreateLineAnimation(SpinResponse response,
            IReelSoundModel soundModelFactory)
        {
            // The icon index lists are built fresh from the graphics params on each call. The
            // trailing null is the exclude list, which the action's constructor also defaults to
            // null.
            var wildIndexes = _slotParams.WildIcons.Select(icon => icon.IconIndex).ToList();
            var bonusIndexes = _slotParams.BonusIcons.Select(icon => icon.IconIndex).ToList();
            var scatterIndexes = _slotParams.ScatterIcons.Select(icon => icon.IconIndex).ToList();
            return new Slot414RegularSpinNoWinLineAction(_reelEngine,
                response.ViewReels, response.WinLines, _lineModelProvider.LineModel, _reelsLinesObject,
                GetRegularSpinConfig(),
                "repeated", wildIndexes, bonusIndexes, scatterIndexes, soundModelFactory.GetWinSound(), null);
        }

        private AbstractIntervalAction CreateAutoSpinsLineAnimation(SpinResponse response,
            IReelSoundModel soundModelFactory)
        {
            // This builder always uses the main engine and passes the multi-engine along as well,
            // even during free spins.
            return new Slot414AutoSpinNoWinLineAction(_reelEngine,
                response.ViewReels, response.WinLines, _lineModelProvider.LineModel, _reelsLinesObject,
                GetRegularSpinConfig(), soundModelFactory.GetWinSound(), soundModelFactory.GetWinSound(),
                _multiReelEngine);
        }

        private ISpinConfig GetRegularSpinConfig()
        {
            // The config follows only the autospin flag: FreeSpinConfig is used when autospins are
            // on, so a free spin with autospins off still gets RegularSpinConfig.
            return _slotState.IsAutospins ? _gameConfig.FreeSpinConfig : _gameConfig.RegularSpinConfig;
        }
    }
}
