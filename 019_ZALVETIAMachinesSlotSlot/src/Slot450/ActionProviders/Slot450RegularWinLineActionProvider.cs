/*
 * Picks the presentation action shown for the current spin's win lines. GetAction tests conditions
 * in a fixed order: fast spin gives an empty action, then bonus game, free spins or autospins give
 * a Slot450AutoSpinNoWinLineAction, and any other spin gets a Slot377RegularSpinNoWinLineAction.
 * Both actions are built from the current spin response's view reels and win lines, the line
 * model, reel engine 0 and lines render object 0, plus a spin config chosen by autospin state.
 */
using System.Collections.Generic;
using Evtero.Actions.Interval;
using Evtero.Scene.V3;
using System.Linq;
using ZALVETIA.Machines.Core;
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
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.Scene;
using ZALVETIA.Machines.Slot.Slot.Slot377.Animations;
using ZALVETIA.Machines.Slot.Slot.Slot450.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot450.WinLines;
using ZALVETIA.Machines.Slot.SlotCommon;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.ActionProviders
{
    public class Slot450RegularWinLineActionProvider : ISlotActionProvider<WinLineActionType>
    {
        /// <summary>
        /// Id of the control node in the sound scene whose sound is passed as the extra win sound
        /// of the autospin-style action.
        /// </summary>
        private const string BearWinSoundId = "icon_32_sound";
        
        private readonly ISlotStateProvider _slotState;
        private readonly Slot450IconsConfig _iconsConfig;
        private readonly IMultiReelEngine _reelEngines;
        private readonly IMultiEngineReelsLinesObject _reelsLinesObject;
        private readonly ILineModelProvider _lineModelProvider;
        private readonly IGraphicsSlotParams _slotParams;
        private readonly IReelSoundModel _soundModel;
        private readonly IGameConfig _gameConfig;
        private readonly IResponseProvider<SpinResponse> _spinResponseProvider;
        private readonly ICondition _isBonusCondition;
        private readonly ICondition _isFastSpinCondition;

        /// <summary>
        /// Created lazily, so the sound scene is searched only when the first autospin-style action
        /// is built, and the found node is reused for later ones.
        /// </summary>
        private readonly System.Lazy<SoundPlayerNode> _bearSound;
        public WinLineActionType ActionType => WinLineActionType.Regular;

        public Slot450RegularWinLineActionProvider(ISlotStateProvider slotState, Slot450IconsConfig iconsConfig,
            IMultiReelEngine reelEngines, IMultiEngineReelsLinesObject reelsLinesObject, 
            IResponseProvider<SpinResponse> spinResponseProvider,
            IReelSoundModel soundModel, 
            ILineModelProvider lineModelProvider, 
            IGraphicsSlotParams slotParams, IGameConfig gameConfig, ISlotSceneProvider slotSceneProvider,
            IConditionProvider conditionProvider)
        {
            _slotState = slotState;
            _iconsConfig = iconsConfig;
            _reelEngines = reelEngines;
            _reelsLinesObject = reelsLinesObject;
            _spinResponseProvider = spinResponseProvider;
            _soundModel = soundModel;
            _lineModelProvider = lineModelProvider;
            _slotParams = slotParams;
            _gameConfig = gameConfig;

            _bearSound = new System.Lazy<SoundPlayerNode>(() => slotSceneProvider.SoundScene.FindById<ControlNode>(BearWinSoundId).ExtractSound());

            // Conditions are looked up once by name, and the names must match conditions the
            // provider knows.
            _isBonusCondition = conditionProvider.GetCondition<ICondition>("IsBonusGame");
            _isFastSpinCondition = conditionProvider.GetCondition<ICondition>("IsFastSpinEnabled");
        }

        public AbstractIntervalAction GetAction()
        {
            // Checked first, so fast spin skips line presentation even in bonus game, free spins
            // or autospins.
            if (_isFastSpinCondition.IsSatisfied())
            {
                return new EmptyIntervalAction();
            }

            // Bonus game, free spins and autospins all lead to the same autospin-style action, so
            // only a plain manual spin reaches CreateLineAnimation.
            if (_isBonusCondition.IsSatisfied() || _slotState.IsFreespins)
            {
                return CreateAutoSpinsLineAnimation(_spinResponseProvider.Current, _soundModel);
            }

            if (_slotState.IsAutospins)
            {
                return CreateAutoSpinsLineAnimation(_spinResponseProvider.Current, _soundModel);
            }

            return CreateLineAnimation(_spinResponseProvider.Current, _soundModel);
        }

        private AbstractIntervalAction CreateLineAnimation(SpinResponse response, IReelSoundModel soundModelFactory)
        {
            // Icon configs are reduced to their icon indices for the regular action.
            var wildIcons = _slotParams.WildIcons.Select(icon => icon.IconIndex).ToList();
            var scatterIcons = _slotParams.ScatterIcons.Select(icon => icon.IconIndex).ToList();

            // Passes the mode string "repeated" and an empty list between the wild and scatter
            // index lists. Reel engine 0 and render object 0 must exist.
            return new Slot377RegularSpinNoWinLineAction(
                _reelEngines.ReelEngines[0],
                response.ViewReels,
                response.WinLines,
                _lineModelProvider.LineModel,
                _reelsLinesObject.MultiLinesRenderObjects[0],
                GetRegularSpinConfig(),
                "repeated",
                wildIcons,
                new List<int>(0),
                scatterIcons,
                GetWinSound(soundModelFactory));
        }

        private SoundPlayerNode GetWinSound(IReelSoundModel soundModelFactory)
        {
            return soundModelFactory.GetWinSound();
        }

        private AbstractIntervalAction CreateAutoSpinsLineAnimation(SpinResponse response, IReelSoundModel soundModelFactory)
        {
            // The same win sound is passed twice, followed by the bear sound and the first scatter
            // icon from the icons config, which therefore must not be empty.
            return new Slot450AutoSpinNoWinLineAction(
                _reelEngines.ReelEngines[0],
                response.ViewReels,
                response.WinLines,
                _lineModelProvider.LineModel,
                _reelsLinesObject.MultiLinesRenderObjects[0],
                GetRegularSpinConfig(),
                GetWinSound(soundModelFactory),
                GetWinSound(soundModelFactory),
                GetBearWinSound(),
                _iconsConfig.ScatterIcons[0]);
        }

        private SoundPlayerNode GetBearWinSound()
        {
            return _bearSound.Value;
        }

        /// <summary>
        /// Despite its name, returns FreeSpinConfig while autospins are on and RegularSpinConfig
        /// otherwise, including during free spins or bonus game without autospins.
        /// </summary>
        private ISpinConfig GetRegularSpinConfig()
        {
            return _slotState.IsAutospins ? _gameConfig.FreeSpinConfig : _gameConfig.RegularSpinConfig;
        }
    }
}
