/*
 * Supplies the ScatterLine kind of "no win line" animation. GetAction always returns a
 * Slot384AutoSpinNoWinLineAction built from the current response's view reels and win lines,
 * whatever the spin state. The spin config is the free-spin config during autospins and the
 * regular one otherwise. The win sound fills both of the action's sound parameters.
 */
using ZALVETIA.Machines.Core;
using ReelsEngine.BaseGame.Config;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.ReelsSceneObjects;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Actions.Lines;
using ZALVETIA.Machines.Slot.Common.Infra;
using ZALVETIA.Machines.Slot.Slot.Slot384.Animations;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero.Actions.Interval;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.ActionProviders
{
    public class Slot421ScatterNoWinLineActionProvider : ISlotActionProvider<WinLineActionType>
    {
        private readonly IResponseProvider<SpinResponse> _spinResponseProvider;
        private readonly IReelSoundModel _soundModel;
        private readonly IReelEngine _reelEngine;
        private readonly ILineModelProvider _lineModelProvider;
        private readonly IReelsLinesObject _reelsLinesObject;
        private readonly IGameConfig _gameConfig;
        private readonly ISlotStateProvider _slotState;
        private readonly IGraphicsSlotParams _slotParams;

        public WinLineActionType ActionType => WinLineActionType.ScatterLine;
        
        public Slot421ScatterNoWinLineActionProvider(IResponseProvider<SpinResponse> spinResponseProvider, IReelSoundModel soundModel,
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
        /// Makes no scatter, bonus or free-spin checks; the same action type is built every time.
        /// </summary>
        public AbstractIntervalAction GetAction()
        {
            return CreateAutoSpinsLineAnimation(_spinResponseProvider.Current, _soundModel);
        }

        private AbstractIntervalAction CreateAutoSpinsLineAnimation(SpinResponse response, IReelSoundModel soundModelFactory)
        {
            return new Slot384AutoSpinNoWinLineAction(
                _reelEngine,
                response.ViewReels,
                response.WinLines,
                _lineModelProvider.LineModel,
                _reelsLinesObject,
                GetRegularSpinConfig(),
                GetWinSound(soundModelFactory),
                GetWinSound(soundModelFactory));
        }
        
        private Evtero.Scene.V3.SoundPlayerNode GetWinSound(IReelSoundModel soundModelFactory)
        {
            return soundModelFactory.GetWinSound();
        }

        /// <summary>
        /// The same autospin-based choice as in the regular-spin provider, so both providers time
        /// their delays alike.
        /// </summary>
        private ISpinConfig GetRegularSpinConfig()
        {
            return _slotState.IsAutospins
                ? _gameConfig.FreeSpinConfig
                : _gameConfig.RegularSpinConfig;
        }
    }
}
