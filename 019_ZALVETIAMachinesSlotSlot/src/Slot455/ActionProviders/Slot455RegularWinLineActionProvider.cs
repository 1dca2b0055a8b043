/*
 * Builds the win-line presentation for the regular engine from the current spin response.
 * GetAction takes the engine index from the params config and uses it to pick the game config, the
 * reel engine and the lines render object. It uses free spin timing while free spins or auto spins
 * run, and regular timing otherwise. Each call makes a new action, and the provider keeps no state
 * of its own.
 */
using Evtero.Actions.Interval;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.ReelsSceneObjects;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Actions.Lines;
using ZALVETIA.Machines.Slot.Common.Infra;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Slot.Slot455.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot455.WinLines;

namespace ZALVETIA.Machines.Slot.Slot.Slot455.ActionProviders
{
    /// <summary>
    /// The win lines of the last spin on the regular engine, as the machine's win lines worker asks for them (its
    /// auto-spin kind): each winning icon animated beside the lines, with the regular win sound; the free spins' timing
    /// in free spins and auto spins.
    /// </summary>
    public class Slot455RegularWinLineActionProvider : ISlotActionProvider<WinLineActionType>
    {
        private readonly IReelSoundModel _soundModel;
        private readonly IMultiReelEngine _reelEngines;
        private readonly IMultiEngineReelsLinesObject _reelsLinesObject;
        private readonly ILineModelProvider _lineModelProvider;
        private readonly IResponseProvider<SpinResponse> _responseProvider;
        private readonly Slot455ParamsConfig _paramsConfig;
        private readonly IMultiGameConfig _gameConfig;
        private readonly ISlotStateProvider _slotState;

        public Slot455RegularWinLineActionProvider(IReelSoundModel soundModel, IMultiReelEngine reelEngines,
            IMultiEngineReelsLinesObject reelsLinesObject, ILineModelProvider lineModelProvider,
            IResponseProvider<SpinResponse> responseProvider, Slot455ParamsConfig paramsConfig, IMultiGameConfig gameConfig,
            ISlotStateProvider slotState)
        {
            _soundModel = soundModel;
            _reelEngines = reelEngines;
            _reelsLinesObject = reelsLinesObject;
            _lineModelProvider = lineModelProvider;
            _responseProvider = responseProvider;
            _paramsConfig = paramsConfig;
            _gameConfig = gameConfig;
            _slotState = slotState;
        }

        /// <summary>
        /// Reported as the AutoSpin kind, so this provider is the one chosen for that win line
        /// action type.
        /// </summary>
        public WinLineActionType ActionType => WinLineActionType.AutoSpin;

        public AbstractIntervalAction GetAction()
        {
            // This one index selects from three collections (game configs, reel engines, render
            // objects), so all three must hold an entry at it.
            var engineIndex = _paramsConfig.RegularEngineIndex;
            var gameConfig = _gameConfig.GameConfigs[engineIndex];
            // For example, an auto spin outside free spins still takes FreeSpinConfig.
            // RegularSpinConfig applies only when neither flag is set.
            var spinConfig = _slotState.IsFreespins || _slotState.IsAutospins ? gameConfig.FreeSpinConfig : gameConfig.RegularSpinConfig;
            // Read once, so the view reels and win lines both come from the same response.
            var response = _responseProvider.Current;
            // One win sound is fetched and passed for all three sound arguments of the action.
            var winSound = _soundModel.GetWinSound();
            return new Slot455AutoSpinNoWinLineAction(_reelEngines.ReelEngines[engineIndex], response.ViewReels, response.WinLines,
                _lineModelProvider.LineModel, _reelsLinesObject.MultiLinesRenderObjects[engineIndex], spinConfig, winSound, winSound,
                winSound);
        }
    }
}
