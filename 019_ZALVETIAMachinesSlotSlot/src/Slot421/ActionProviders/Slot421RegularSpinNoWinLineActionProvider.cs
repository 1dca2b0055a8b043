/*
 * Chooses which "no win line" animation follows a spin, based on the current spin response and the
 * slot state. Checks run in this order: scatter, bonus, free spins, then autospins. The regular
 * Slot377 line animation is used only for a plain manual spin. Every other case uses
 * Slot421AutoSpinNoWinLineAction, and a scatter spin appends the Slot377 scatter animation after
 * it in a SeriesAction. Each builder reads the view reels and win lines from the response and
 * takes a spin config picked by the autospin flag.
 */
using System.Linq;
using ZALVETIA.Machines.Core;
using ReelsEngine.BaseGame.Config;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.ReelNetAPI.Model;
using ZALVETIA.Machines.Core.ReelsSceneObjects;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Actions.Lines;
using ZALVETIA.Machines.Slot.Common.Infra;
using ZALVETIA.Machines.Slot.Slot.Slot377.Animations;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Scene.V3;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.ActionProviders
{
    public class Slot421RegularSpinNoWinLineActionProvider : ISlotActionProvider<WinLineActionType>
    {
        private readonly IResponseProvider<SpinResponse> _spinResponseProvider;
        private readonly IReelSoundModel _soundModel;
        private readonly IReelEngine _reelEngine;
        private readonly ILineModelProvider _lineModelProvider;
        private readonly IReelsLinesObject _reelsLinesObject;
        private readonly IGameConfig _gameConfig;
        private readonly ISlotStateProvider _slotState;
        private readonly IGraphicsSlotParams _slotParams;

        /// <summary>
        /// Registers this provider under the AllLines kind of win-line action.
        /// </summary>
        public WinLineActionType ActionType => WinLineActionType.AllLines;

        public Slot421RegularSpinNoWinLineActionProvider(IResponseProvider<SpinResponse> spinResponseProvider, IReelSoundModel soundModel,
            ILineModelProvider lineModelProvider, IReelsLinesObject reelsLinesObject, IGameConfig gameConfig,
            ISlotStateProvider slotState, IGraphicsSlotParams slotParams, IReelEngine reelEngine)
        {
            _spinResponseProvider = spinResponseProvider;
            _soundModel = soundModel;
            _lineModelProvider = lineModelProvider;
            _reelsLinesObject = reelsLinesObject;
            _gameConfig = gameConfig;
            _slotState = slotState;
            _slotParams = slotParams;
            _reelEngine = reelEngine;
        }

        /// <summary>
        /// Current is read again on each call, so the action always reflects the latest response
        /// held by the provider.
        /// </summary>
        public AbstractIntervalAction GetAction()
        {
            // A scatter result takes priority over every state check below. The line animation
            // runs first, then the scatter animation.
            if (_spinResponseProvider.Current.IsScatter)
            {
                return new SeriesAction(
                    CreateAutoSpinsLineAnimation(_spinResponseProvider.Current, _soundModel), CreateScatterAnimation(_spinResponseProvider.Current, _soundModel));
            }
            
            // A bonus result uses the auto-spin style animation even during a manual spin.
            if (_spinResponseProvider.Current.IsBonus)
            {
                return CreateAutoSpinsLineAnimation(_spinResponseProvider.Current, _soundModel);
            }
            
            if (_slotState.IsFreespins)
            {
                return CreateAutoSpinsLineAnimation(_spinResponseProvider.Current, _soundModel);
            }
            
            // Reached only when the result is neither scatter nor bonus and free spins are off. A
            // manual spin gets the full Slot377 line animation; an autospin falls through to the
            // auto-spin style.
            if (!_slotState.IsAutospins)
            {
                return CreateLineAnimation(_spinResponseProvider.Current, _soundModel);
            }
            return CreateAutoSpinsLineAnimation(_spinResponseProvider.Current, _soundModel);
        }

        /// <summary>
        /// Passes the "repeated" animation name and the scatter symbol ids from the graphics
        /// params. The win sound and the start-spin sound fill the two sound slots.
        /// </summary>
        private AbstractIntervalAction CreateScatterAnimation(SpinResponse response, IReelSoundModel soundModelFactory)
        {
            return new Slot377ScatterNoWinLineAction(
                _reelEngine,
                response.ViewReels,
                response.WinLines,
                _lineModelProvider.LineModel,
                _reelsLinesObject,
                GetRegularSpinConfig(),
                "repeated",
                soundModelFactory.GetWinSound(),
                soundModelFactory.GetStartSpinSound(),
                _slotParams.ScatterIcons
                    .Select(icon => icon.IconIndex)
                    .ToList());
        }

        /// <summary>
        /// Wild, bonus and scatter symbol ids are gathered from the graphics params as plain id
        /// lists for the Slot377 action.
        /// </summary>
        private AbstractIntervalAction CreateLineAnimation(SpinResponse response, IReelSoundModel soundModelFactory)
        {
            var wilds = _slotParams.WildIcons
                .Select(icon => icon.IconIndex)
                .ToList();
            
            var bonuses = _slotParams.BonusIcons
                .Select(icon => icon.IconIndex)
                .ToList();
            
            var scatter = _slotParams.ScatterIcons
                .Select(icon => icon.IconIndex)
                .ToList();
            
            return new Slot377RegularSpinNoWinLineAction(
                _reelEngine,
                response.ViewReels,
                response.WinLines,
                _lineModelProvider.LineModel,
                _reelsLinesObject,
                GetRegularSpinConfig(),
                "repeated",
                wilds,
                bonuses,
                scatter,
                GetWinSound(soundModelFactory));
        }

        private SoundPlayerNode GetWinSound(IReelSoundModel soundModelFactory)
        {
            return soundModelFactory.GetWinSound();
        }

        /// <summary>
        /// The win sound fills both sound parameters. freeSpinIconId is not passed, so the action
        /// keeps its default of -1.
        /// </summary>
        private AbstractIntervalAction CreateAutoSpinsLineAnimation(SpinResponse response, IReelSoundModel soundModelFactory)
        {
            return new Slot421AutoSpinNoWinLineAction(
                _reelEngine,
                response.ViewReels,
                response.WinLines,
                _lineModelProvider.LineModel,
                _reelsLinesObject,
                GetRegularSpinConfig(),
                GetWinSound(soundModelFactory),
                GetWinSound(soundModelFactory));
        }

        /// <summary>
        /// During autospins the free-spin config is used; otherwise the regular-spin config. This
        /// also sets the delays the auto-spin action compares.
        /// </summary>
        private ISpinConfig GetRegularSpinConfig()
        {
            return _slotState.IsAutospins
                ? _gameConfig.FreeSpinConfig
                : _gameConfig.RegularSpinConfig;
        }
    }
}
