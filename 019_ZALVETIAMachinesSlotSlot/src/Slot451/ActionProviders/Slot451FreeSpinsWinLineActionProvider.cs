/*
 * Builds the win-line animation for a free spin from the current spin response. Only the first
 * reel engine and its line render object are used, even though the provider reports the
 * multi-engine action type. The action also gets the reel stop config, the line model, a spin
 * config and three sounds: the regular win sound passed twice, plus a separate bear win sound. The
 * spin config is the free-spin one during autospins and the regular one otherwise. The bear sound
 * is found in the sound scene by id only when it is first needed, and is reused after that.
 */
using System;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Core.Sounds;
using ReelsEngine.BaseGame.Config;
using ZALVETIA.Machines.Core.ReelsSceneObjects;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Common.Infra;
using ZALVETIA.Machines.Slot.Actions.Lines;
using ZALVETIA.Machines.Slot.Scene;
using ZALVETIA.Machines.Slot.Slot.Slot451.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot451.WinLines;
using Evtero.Actions.Interval;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.ActionProviders
{
    public class Slot451FreeSpinsWinLineActionProvider : ISlotActionProvider<WinLineActionType>
    {
        public WinLineActionType ActionType => WinLineActionType.MultiEngine;
        /// <summary>
        /// Id of the control node in the sound scene that holds the bear win sound.
        /// </summary>
        private const string BearWinSoundId = "icon_32_sound";

        private readonly IMultiReelEngine _reelEngines;
        private readonly Slot451ReelStopConfig _reelStopConfig;
        private readonly ISlotStateProvider _slotState;
        private readonly IMultiEngineReelsLinesObject _reelsLinesObject;
        private readonly ILineModelProvider _lineModelProvider;
        private readonly IReelSoundModel _soundModel;
        private readonly IGameConfig _gameConfig;
        private readonly Slot451IconsConfig _iconsConfig;
        private readonly IResponseProvider<SpinResponse> _spinResponseProvider;
        /// <summary>
        /// Lazy, so the sound scene is not searched while the constructor runs. The first
        /// GetBearWinSound call does the lookup, and every later call gets the same node.
        /// </summary>
        private readonly Lazy<SoundPlayerNode> _bearSound;

        public Slot451FreeSpinsWinLineActionProvider(
                                                           ISlotStateProvider slotState, Slot451IconsConfig iconsConfig,
                                                           IMultiReelEngine reelEngines,
                                                           IMultiEngineReelsLinesObject reelsLinesObject,
                                                           IResponseProvider<SpinResponse> spinResponseProvider,
                                                           IReelSoundModel soundModel, ILineModelProvider lineModelProvider, IGameConfig gameConfig, ISlotSceneProvider slotSceneProvider,
                                                           Slot451ReelStopConfig reelStopConfig)
        {
            _slotState = slotState;
            _iconsConfig = iconsConfig;
            _reelEngines = reelEngines;
            _reelsLinesObject = reelsLinesObject;
            _spinResponseProvider = spinResponseProvider;
            _soundModel = soundModel;
            _lineModelProvider = lineModelProvider;
            _gameConfig = gameConfig;
            _reelStopConfig = reelStopConfig;
            
            // The scene provider is captured here and used only inside this delegate, so it is not
            // kept as a field.
            _bearSound = new Lazy<SoundPlayerNode>(() =>
            {
                return slotSceneProvider.SoundScene
                    .FindById<ControlNode>(BearWinSoundId)
                    .ExtractSound();
            });
        }

        /// <summary>
        /// Reads the response once per call, so each built action reflects the spin that is current
        /// at that moment.
        /// </summary>
        public AbstractIntervalAction GetAction()
        {
            return CreateAutoSpinsLineAnimation(_spinResponseProvider.Current, _soundModel);
        }
        
        private SoundPlayerNode GetWinSound(IReelSoundModel soundModelFactory)
        {
            return soundModelFactory.GetWinSound();
        }
        
        /// <summary>
        /// Only index 0 of the engines and of the line render objects is used. GetWinSound is
        /// called twice, once for each of two sound parameters. ScatterIcons[0] is passed as the
        /// scatter icon.
        /// </summary>
        private AbstractIntervalAction CreateAutoSpinsLineAnimation(SpinResponse response, IReelSoundModel soundModelFactory)
        {
            return new Slot451AutoSpinNoWinLineAction(_reelStopConfig, _reelEngines.ReelEngines[0], response.ViewReels, response.WinLines, _lineModelProvider.LineModel,
                _reelsLinesObject.MultiLinesRenderObjects[0], GetRegularSpinConfig(), GetWinSound(soundModelFactory), 
                GetWinSound(soundModelFactory), GetBearWinSound(), _iconsConfig.ScatterIcons[0]);
        }

        private SoundPlayerNode GetBearWinSound()
        {
            return _bearSound.Value;
        }
        
        /// <summary>
        /// The cast gives both branches of the conditional the common type ISpinConfig. Autospins
        /// select FreeSpinConfig.
        /// </summary>
        private ISpinConfig GetRegularSpinConfig()
        {
            return _slotState.IsAutospins ? _gameConfig.FreeSpinConfig : (ISpinConfig)_gameConfig.RegularSpinConfig;
        }
    }
}
