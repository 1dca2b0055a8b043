/*
 * Chooses and builds the win-line presentation for a finished spin on engine 0. Scatter results,
 * free spins, pending re-spins and autospins get Slot451AutoSpinNoWinLineAction, which also
 * receives the bear win sound and the first scatter icon. Only a plain manual spin gets
 * Slot377RegularSpinNoWinLineAction, with the wild and scatter icon indices from the graphics
 * params. Both read the view reels and win lines from the current SpinResponse. Both also use the
 * line model, the render objects and the spin config that the helpers below provide.
 */
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Actions.Lines;
using ZALVETIA.Machines.Slot.Common.Infra;
using ZALVETIA.Machines.Slot.Scene;
using ZALVETIA.Machines.Slot.Slot.Slot377.Animations;
using ZALVETIA.Machines.Slot.Slot.Slot451.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot451.WinLines;
using ZALVETIA.Machines.Slot.SlotCommon;
using ReelsEngine.BaseGame.Config;
using ZALVETIA.Machines.Core.ReelsSceneObjects;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using Evtero.Actions.Interval;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;
using static ZALVETIA.Machines.Core.Sounds.SoundExtensions;
using System;
using System.Linq;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.ActionProviders
{
    public class Slot451RegularSpinWinLineActionProvider : ISlotActionProvider<WinLineActionType>
    {
        public WinLineActionType ActionType => WinLineActionType.RegularSpinWin;

        private const string BearWinSoundId = "icon_32_sound";

        private readonly IMultiReelEngine _reelEngines;
        private readonly Slot451ReelStopConfig _reelStopConfig;
        private readonly ISlotStateProvider _slotState;
        private readonly IMultiEngineReelsLinesObject _reelsLinesObject;
        private readonly ILineModelProvider _lineModelProvider;
        private readonly IGraphicsSlotParams _slotParams;
        private readonly IReelSoundModel _soundModel;
        private readonly IGameConfig _gameConfig;
        private readonly Slot451IconsConfig _iconsConfig;
        private readonly IResponseProvider<SpinResponse> _spinResponseProvider;
        /// <summary>
        /// Resolved on first use from the sound scene by BearWinSoundId and reused afterwards, so
        /// the scene lookup runs at most once per provider.
        /// </summary>
        private readonly Lazy<SoundPlayerNode> _bearSound;

        public Slot451RegularSpinWinLineActionProvider(
            ISlotStateProvider slotState,
            Slot451IconsConfig iconsConfig,
            IMultiReelEngine reelEngines,
            IMultiEngineReelsLinesObject reelsLinesObject,
            IResponseProvider<SpinResponse> spinResponseProvider,
            IReelSoundModel soundModel,
            ILineModelProvider lineModelProvider,
            IGraphicsSlotParams slotParams,
            IGameConfig gameConfig,
            ISlotSceneProvider slotSceneProvider,
            Slot451ReelStopConfig reelStopConfig
        )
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
            _reelStopConfig = reelStopConfig;
            _bearSound = new Lazy<SoundPlayerNode>(() => slotSceneProvider.SoundScene.FindById<ControlNode>(BearWinSoundId).ExtractSound());
        }
        
        public AbstractIntervalAction GetAction()
        {
            // These three cases take the auto-spin animation whatever the autospin flag says; for
            // example, a manual spin with ReSpinCount 1 still gets it.
            if (_spinResponseProvider.Current.IsScatter || _slotState.IsFreespins || _spinResponseProvider.Current.ReSpinCount > 0)
            {
                return CreateAutoSpinsLineAnimation(_spinResponseProvider.Current, _soundModel);
            }
            
            // Reached only for a non-scatter base-game spin with no re-spins left: manual spins
            // get the regular animation, and autospins get the auto-spin one.
            return !_slotState.IsAutospins ? CreateLineAnimation(_spinResponseProvider.Current, _soundModel) : CreateAutoSpinsLineAnimation(_spinResponseProvider.Current, _soundModel);
        }
        
        private AbstractIntervalAction CreateLineAnimation(SpinResponse response, IReelSoundModel soundModelFactory)
        {
            // The animation takes raw icon indices, so the IconDescr lists are reduced to their
            // IconIndex values.
            var wildIcons = _slotParams.WildIcons.Select(icon => icon.IconIndex).ToList();
            var scatterIcons = _slotParams.ScatterIcons.Select(icon => icon.IconIndex).ToList();

            return new Slot377RegularSpinNoWinLineAction(
                _reelEngines.ReelEngines[0],
                response.ViewReels,
                response.WinLines,
                _lineModelProvider.LineModel,
                _reelsLinesObject.MultiLinesRenderObjects[0],
                GetRegularSpinConfig(),
                "repeated",
                wildIcons,
                new(),
                scatterIcons,
                GetWinSound(soundModelFactory)
            );
        }

        private SoundPlayerNode GetWinSound(IReelSoundModel soundModelFactory)
        {
            return soundModelFactory.GetWinSound();
        }
        
        private AbstractIntervalAction CreateAutoSpinsLineAnimation(SpinResponse response, IReelSoundModel soundModelFactory)
        {
            // The same engine win sound is passed for two parameters, followed by the cached bear
            // sound and the first configured scatter icon.
            return new Slot451AutoSpinNoWinLineAction(
                _reelStopConfig,
                _reelEngines.ReelEngines[0],
                response.ViewReels,
                response.WinLines,
                _lineModelProvider.LineModel,
                _reelsLinesObject.MultiLinesRenderObjects[0],
                GetRegularSpinConfig(),
                GetWinSound(soundModelFactory),
                GetWinSound(soundModelFactory),
                GetBearWinSound(),
                _iconsConfig.ScatterIcons[0]
            );
        }

        private SoundPlayerNode GetBearWinSound()
        {
            return _bearSound.Value;
        }

        /// <summary>
        /// Returns FreeSpinConfig whenever autospins are on and RegularSpinConfig otherwise, so
        /// free spins without autospins use the regular config.
        /// </summary>
        private ISpinConfig GetRegularSpinConfig()
        {
            return !_slotState.IsAutospins ? _gameConfig.RegularSpinConfig : _gameConfig.FreeSpinConfig;
        }
    }
}
