/*
 * Picks the win-line animation for the current spin. Scatter wins, free spins, any remaining
 * re-spins and autospins all get the auto-spin line action. Only a manual regular spin gets the
 * regular action, which also receives wild and scatter icon indices and a tall-wild sound. Both
 * actions always run on engine 0 and its line render object. The tall-wild sound is looked up by
 * id in the sound scene only on first use, and then reused.
 */
using ReelsEngine.BaseGame.Config;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.ReelsSceneObjects;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Shared.Slot.Actions;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Actions.Lines;
using ZALVETIA.Machines.Slot.Scene;
using ZALVETIA.Machines.Slot.Slot.Slot442.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot442.Features.DoublePayingSymbols.Controller;
using ZALVETIA.Machines.Slot.Slot.Slot442.WinLines;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero.Actions.Interval;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Slot.Common.Infra;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.ActionProviders
{
    public class Slot442RegularWinLineActionProvider : ISlotActionProvider<WinLineActionType>
    {
        /// <summary>
        /// Id of the node in the sound scene whose sound is played for tall wild wins; FindById
        /// must find a node with this id.
        /// </summary>
        private const string TallWildWinSoundId = "expanded_wild_win";
        
        private readonly IMultiReelEngine _reelEngines;
        private readonly ISlotStateProvider _slotState;
        private readonly IMultiEngineReelsLinesObject _reelsLinesObject;
        private readonly ILineModelProvider _lineModelProvider;
        private readonly IGraphicsSlotParams _slotParams;
        private readonly IReelSoundModel _soundModel;
        private readonly IGameConfig _gameConfig;
        private readonly Slot442IconsConfig _iconsConfig;
        private readonly IResponseProvider<SpinResponse> _spinResponseProvider;
        private readonly Slot442DoublePayingSymbolsFeatureController _doublePayingSymbolsFeatureController;
        /// <summary>
        /// Lazy delays the scene lookup until the regular line action is first built, so any
        /// failure to find the node shows up then, not in the constructor.
        /// </summary>
        private readonly Lazy<SoundPlayerNode> _tallWildSound;

        public WinLineActionType ActionType => WinLineActionType.Regular;
        
        public Slot442RegularWinLineActionProvider(ISlotStateProvider slotState,
            Slot442IconsConfig iconsConfig, IMultiReelEngine reelEngines,
            IMultiEngineReelsLinesObject reelsLinesObject,
            IResponseProvider<SpinResponse> spinResponseProvider,
            IReelSoundModel soundModel, ILineModelProvider lineModelProvider,
            IGraphicsSlotParams slotParams, IGameConfig gameConfig,
            Slot442DoublePayingSymbolsFeatureController doublePayingSymbolsFeatureController,
            ISlotSceneProvider slotSceneProvider)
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
            _doublePayingSymbolsFeatureController = doublePayingSymbolsFeatureController;
            // slotSceneProvider is captured by the lambda rather than kept in a field; it is only
            // used to resolve this one sound.
            _tallWildSound =
                new Lazy<SoundPlayerNode>(() =>
                    slotSceneProvider.SoundScene.FindById<ControlNode>(TallWildWinSoundId).ExtractSound());
        }

        public AbstractIntervalAction GetAction()
        {
            // These checks come first, so a scatter, free-spin or re-spin result always uses the
            // auto-spin animation, even when autospins are off.
            if (_spinResponseProvider.Current.IsScatter || _slotState.IsFreespins ||
                _spinResponseProvider.Current.ReSpinCount > 0)
            {
                return CreateAutoSpinsLineAnimation(_spinResponseProvider.Current, _soundModel);
            }
            if (!_slotState.IsAutospins)
            {
                return CreateLineAnimation(_spinResponseProvider.Current, _soundModel);
            }
            return CreateAutoSpinsLineAnimation(_spinResponseProvider.Current, _soundModel);
        }

        /// <summary>
        /// Only reached when autospins are off, so GetRegularSpinConfig always yields
        /// RegularSpinConfig here. The third icon list is passed empty, and the icon indices are
        /// taken fresh from the slot params on each call.
        /// </summary>
        private AbstractIntervalAction CreateLineAnimation(SpinResponse response, IReelSoundModel soundModelFactory)
        {
            var wildIconsIndexes = _slotParams.WildIcons.Select(icon => icon.IconIndex).ToList();
            var scatterIconsIndexes = _slotParams.ScatterIcons.Select(icon => icon.IconIndex).ToList();
            return new Slot442RegularSpinNoWinLineAction(_reelEngines.ReelEngines[0], response.ViewReels,
                response.WinLines, _lineModelProvider.LineModel,
                _reelsLinesObject.MultiLinesRenderObjects[0],
                GetRegularSpinConfig(),
                "repeated", wildIconsIndexes,new List<int>(0), scatterIconsIndexes,
                GetWinSound(soundModelFactory),
                GetTallWildWinSound(),
                _iconsConfig,
                _doublePayingSymbolsFeatureController);
        }

        private SoundPlayerNode GetWinSound(IReelSoundModel soundModelFactory)
        {
            return soundModelFactory.GetWinSound();
        }

        private SoundPlayerNode GetTallWildWinSound()
        {
            return _tallWildSound.Value;
        }
        
        /// <summary>
        /// Passes the same win sound for both sound parameters. ScatterIcons must hold at least one
        /// entry, because index 0 is read on every call.
        /// </summary>
        private AbstractIntervalAction CreateAutoSpinsLineAnimation(SpinResponse response, IReelSoundModel soundModelFactory)
        {
            return new Slot442AutoSpinNoWinLineAction(_reelEngines.ReelEngines[0],
                response.ViewReels, response.WinLines,
                _lineModelProvider.LineModel,
                _reelsLinesObject.MultiLinesRenderObjects[0],
                GetRegularSpinConfig(),
                GetWinSound(soundModelFactory),
                GetWinSound(soundModelFactory),
                _doublePayingSymbolsFeatureController,
                _iconsConfig.ScatterIcons[0]);
        }

        private ISpinConfig GetRegularSpinConfig()
        {
            // The config depends on the autospin flag, not on the game mode. A free-spin result
            // taken while autospins are off therefore still uses RegularSpinConfig.
            return _slotState.IsAutospins ? _gameConfig.FreeSpinConfig : _gameConfig.RegularSpinConfig;
        }
    }
}
