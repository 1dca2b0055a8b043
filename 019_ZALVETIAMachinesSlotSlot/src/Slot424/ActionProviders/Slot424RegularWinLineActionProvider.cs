/*
 * Chooses the win-line presentation after a spin. Scatter wins, free spins and re-spins always get
 * the autospin-style line action. Outside those cases, fast spin skips the presentation, manual
 * spins get the regular line animation, and autospins get the autospin-style one. Both line
 * actions take the same config, reels, response view and line objects. The win sound is a scene
 * sound for scatters and the sound model's win sound otherwise.
 */
using System;
using ZALVETIA.Machines.Core;
using ReelsEngine.BaseGame.Config;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.ReelsSceneObjects;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Shared.Slot.FastSpin;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Actions.Lines;
using ZALVETIA.Machines.Slot.Common.Infra;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Scene;
using ZALVETIA.Machines.Slot.Slot.Slot424.WinLines;
using Evtero.Actions.Interval;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.ActionProviders;

public class Slot424RegularWinLineActionProvider : ISlotActionProvider<WinLineActionType>
{
    public WinLineActionType ActionType => WinLineActionType.Line;

    /// <summary>
    /// Id of the node in the sound scene whose sound plays for scatter wins.
    /// </summary>
    private const string IconSoundId = "icon_11_sound";
    /// <summary>
    /// Animation name handed to both line actions.
    /// </summary>
    private const string WinAnimation = "repeated";
    /// <summary>
    /// Lazy, so the sound-scene lookup runs only when a scatter win first needs the sound, then the
    /// found node is reused.
    /// </summary>
    private readonly Lazy<SoundPlayerNode> _scatterSound;
    
    private readonly IMultiReelEngine _reelEngines;
    private IMultiEngineResponseHolder _responseHolder;
    private readonly ISlotStateProvider _slotState;
    private readonly IMultiEngineReelsLinesObject _reelsLinesObject;
    private readonly IReelSoundModel _soundModel;
    private readonly IGameConfig _gameConfig;
    
    private readonly IResponseProvider<SpinResponse> _spinResponseProvider;
    private readonly ISlotFastSpinConditionProvider _fastSpinConditionProvider;
    
    public Slot424RegularWinLineActionProvider(
        ISlotStateProvider slotState,
        IMultiReelEngine reelEngines,
        IMultiEngineReelsLinesObject reelsLinesObject,
        IResponseProvider<SpinResponse> spinResponseProvider,
        IReelSoundModel soundModel,
        IGameConfig gameConfig,
        ISlotSceneProvider slotSceneProvider,
        IMultiEngineResponseHolder responseHolder,
        ISlotFastSpinConditionProvider fastSpinConditionProvider)
    {
        _slotState = slotState;
        _reelEngines = reelEngines;
        _reelsLinesObject = reelsLinesObject;
        _spinResponseProvider = spinResponseProvider;
        _soundModel = soundModel;
        _gameConfig = gameConfig;
        _responseHolder = responseHolder;
        _fastSpinConditionProvider = fastSpinConditionProvider;

        _scatterSound = new Lazy<SoundPlayerNode>(() => slotSceneProvider.SoundScene.FindById<ControlNode>(IconSoundId).ExtractSound());
    }

    public AbstractIntervalAction GetAction()
    {
        // Checked before fast spin, so fast spin never suppresses the line action in a scatter,
        // free-spin or re-spin case.
        if (_spinResponseProvider.Current.IsScatter || 
            _slotState.IsFreespins || 
            _spinResponseProvider.Current.ReSpinCount > 0)
        {
            return CreateAutoSpinsLineAnimation(_spinResponseProvider.Current, _soundModel);
        }
        
        if (_fastSpinConditionProvider.IsFastSpinEnabled())
        {
            // A zero-length action skips the line presentation entirely when fast spin is on.
            return new EmptyIntervalAction(0);
        }
        
        if (!_slotState.IsAutospins)
        {
            return CreateLineAnimation(_spinResponseProvider.Current, _soundModel);
        }

        return CreateAutoSpinsLineAnimation(_spinResponseProvider.Current, _soundModel);
    }

    private AbstractIntervalAction CreateLineAnimation(SpinResponse response, IReelSoundModel soundModelFactory)
    {
        var regularSpinWinLineAction = new Slot424RegularSpinWinLineAction(
            GetRegularSpinConfig(),
            _reelEngines,
            _spinResponseProvider.Current.ViewReels,
            _responseHolder,
            _reelsLinesObject,
            GetWinSound(soundModelFactory),
            WinAnimation);
        
        return regularSpinWinLineAction;
    }

    private SoundPlayerNode GetWinSound(IReelSoundModel soundModelFactory)
    {
        // Scatter responses use the scene sound; every other response uses the sound model's win
        // sound.
        return _spinResponseProvider.Current.IsScatter ? _scatterSound.Value : soundModelFactory.GetWinSound();
    }

    private AbstractIntervalAction CreateAutoSpinsLineAnimation(SpinResponse response, IReelSoundModel soundModelFactory)
    {
        var winLineAction = new Slot424AutoSpinNoWinLineAction(
            GetRegularSpinConfig(),
            _reelEngines,
            _spinResponseProvider.Current.ViewReels,
            _responseHolder,
            _reelsLinesObject,
            GetWinSound(soundModelFactory),
            WinAnimation);
        return winLineAction;
    }

    private ISpinConfig GetRegularSpinConfig()
    {
        // During autospins both line actions take the free-spin config, and the regular config
        // otherwise.
        return _slotState.IsAutospins ? _gameConfig.FreeSpinConfig : _gameConfig.RegularSpinConfig;
    }
}
