/*
 * Chooses the animation that plays after a base-game spin with no winning line. A scatter result
 * plays the auto-spin line animation and then the scatter animation in series; free spins and
 * autospins play the auto-spin line animation alone; a manual regular spin plays the plain line
 * animation. Every branch reads the current spin response, the shared sound model and a spin
 * config picked by the autospin flag, and each call builds fresh action objects.
 */
using System.Linq;
using ReelsEngine.BaseGame.Config;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.ReelsSceneObjects;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Actions.Lines;
using ZALVETIA.Machines.Slot.Common.Infra;
using ZALVETIA.Machines.Slot.Slot.Slot377.Animations;
using ZALVETIA.Machines.Slot.Slot.Slot408.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot408.NudgeIcons;
using ZALVETIA.Machines.Slot.Slot.Slot408.Providers;
using ZALVETIA.Machines.Slot.Slot.Slot408.WinLines;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Scene.V3;
using ReelsEngine;
using IReelSoundModel = ZALVETIA.Machines.Core.Sounds.IReelSoundModel;

namespace ZALVETIA.Machines.Slot.Slot.Slot408.ActionProviders
{
    public class Slot408RegularSpinNoWinLineActionProvider : ISlotActionProvider<WinLineActionType>
    {
        /// <summary>
        /// Animation mode string passed to both the scatter action and the plain line action.
        /// </summary>
        private const string RepeatedAnimationMode = "repeated";

        private readonly IResponseProvider<SpinResponse> _spinResponseProvider;
        private readonly IReelSoundModel _soundModel;
        private readonly ISlot408EngineProvider _engineProvider;
        private readonly ILineModelProvider _lineModelProvider;
        private readonly IReelsLinesObject _reelsLinesObject;
        private readonly IGameConfig _gameConfig;
        private readonly ISlotStateProvider _slotState;
        private readonly IGraphicsSlotParams _slotParams;
        private readonly Slot408IconsConfig _iconsConfig;
        private readonly Slot408NudgeController _nudgeController;
        private readonly ISlot408NudgeDataProvider _nudgeDataProvider;

        /// <summary>
        /// Action type this provider answers for.
        /// </summary>
        public WinLineActionType ActionType => WinLineActionType.BaseGameNoWinLine;

        public Slot408RegularSpinNoWinLineActionProvider(IResponseProvider<SpinResponse> spinResponseProvider,
            IReelSoundModel soundModel, ILineModelProvider lineModelProvider,
            IReelsLinesObject reelsLinesObject, IGameConfig gameConfig, ISlotStateProvider slotState,
            IGraphicsSlotParams slotParams, Slot408IconsConfig iconsConfig, Slot408NudgeController nudgeController, 
            ISlot408NudgeDataProvider nudgeDataProvider, ISlot408EngineProvider engineProvider)
        {
            _spinResponseProvider = spinResponseProvider;
            _soundModel = soundModel;
            _lineModelProvider = lineModelProvider;
            _reelsLinesObject = reelsLinesObject;
            _gameConfig = gameConfig;
            _slotState = slotState;
            _slotParams = slotParams;
            _iconsConfig = iconsConfig;
            _nudgeController = nudgeController;
            _nudgeDataProvider = nudgeDataProvider;
            _engineProvider = engineProvider;
        }
        
        public AbstractIntervalAction GetAction()
        {
            // Scatter is checked first, so a scatter result takes this branch even during free
            // spins or autospins.
            if (_spinResponseProvider.Current.IsScatter)
                return new SeriesAction(CreateAutoSpinsLineAnimation(_spinResponseProvider.Current, _soundModel),
                    CreateScatterAnimation(_spinResponseProvider.Current, _soundModel));
            
            // Free spins never reach the plain line animation, whatever the autospin flag says.
            if (_slotState.IsFreespins)
                return CreateAutoSpinsLineAnimation(_spinResponseProvider.Current, _soundModel);
            
            // Only manual spins outside free spins get the plain line animation.
            return _slotState.IsAutospins ? 
                CreateAutoSpinsLineAnimation(_spinResponseProvider.Current, _soundModel) :
                CreateLineAnimation(_spinResponseProvider.Current, _soundModel);
        }

        private AbstractIntervalAction CreateScatterAnimation(SpinResponse response, IReelSoundModel soundModelFactory)
        {
            // The highlighted icon list is the scatter icon indexes merged with the configured
            // wilds. Union drops duplicates, so scatters [7, 9] and wilds [9, 10] give [7, 9, 10].
            return new Slot377ScatterNoWinLineAction(_engineProvider.GetEngine(), response.ViewReels,
                response.WinLines, _lineModelProvider.LineModel,
                _reelsLinesObject, GetRegularSpinConfig(), RepeatedAnimationMode, soundModelFactory.GetWinSound(), 
                soundModelFactory.GetStartSpinSound(), 
                _slotParams.ScatterIcons.Select(x => x.IconIndex).Union(_iconsConfig.WildIcons).ToList());
        }

        private AbstractIntervalAction CreateLineAnimation(SpinResponse response, IReelSoundModel soundModelFactory)
        {
            // Wild, bonus and scatter icon indexes are copied into separate lists from the
            // graphics parameters. The last constructor argument is left null.
            var wildList = _slotParams.WildIcons.Select(x => x.IconIndex).ToList();
            var bonusList = _slotParams.BonusIcons.Select(x => x.IconIndex).ToList();
            var scatterList = _slotParams.ScatterIcons.Select(x => x.IconIndex).ToList();
            
            return new Slot377RegularSpinNoWinLineAction(
                _engineProvider.GetEngine(),
                response.ViewReels, 
                response.WinLines, 
                _lineModelProvider.LineModel, 
                _reelsLinesObject, 
                GetRegularSpinConfig(), RepeatedAnimationMode,
                wildList, 
                bonusList, 
                scatterList, 
                GetWinSound(soundModelFactory), null);
        }
        
        private SoundPlayerNode GetWinSound(IReelSoundModel soundModelFactory)
        {
            return soundModelFactory.GetWinSound();
        }
        
        private AbstractIntervalAction CreateAutoSpinsLineAnimation(SpinResponse response,
            IReelSoundModel soundModelFactory)
        {
            // The win sound is passed for two parameters. Indexing [0] requires at least one wild
            // and one scatter icon in the icons config, or indexing throws. The mystery reels and
            // the free-spins flag are read when the action is built, not when it runs.
            return new Slot408AutoSpinNoWinLineAction(_nudgeController,
                _engineProvider.GetEngine(),
                response.ViewReels,
                response.WinLines,
                _lineModelProvider.LineModel,
                _reelsLinesObject,
                GetRegularSpinConfig(),
                GetWinSound(soundModelFactory), 
                GetWinSound(soundModelFactory),
                _iconsConfig.WildIcons[0],
                _slotState.IsFreespins, 
                _nudgeDataProvider.GetMysteryReels(), 
                _iconsConfig.ScatterIcons[0]);
        }

        /// <summary>
        /// Autospins use the free-spin config, and every other state uses the regular config. For
        /// example, a free spin with IsAutospins false animates with RegularSpinConfig.
        /// </summary>
        private ISpinConfig GetRegularSpinConfig()
        {
            return _slotState.IsAutospins ? _gameConfig.FreeSpinConfig : _gameConfig.RegularSpinConfig;
        }
    }
}
