/*
 * Builds the action that starts a regular spin. It clears drawn lines, may start a looped spin
 * sound, then starts every reel and waits for it to reach speed. Both free-spin conditions are
 * looked up by name once, in the constructor, and reused on every GetAction call.
 */
using ZALVETIA.Machines.Core;
using ReelsEngine.BaseGame.Config;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelsSceneObjects;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Shared.Slot.Actions.ActionBuilders;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Actions.Sounds;
using Evtero.Actions.Interval;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.ActionProviders;

internal class Slot421StartRegularSpinActionProvider : ISlotActionProvider
{
    private readonly IGameConfig _gameConfig;
    private readonly IReelSoundModel _soundModel;
    private readonly IReelsLinesObject _linesObject;
    private readonly IReelEngine _reelEngine;
    private readonly ICondition _isAnyFreeSpins;
    private readonly ICondition _isFreeSpinsEnd;

    public Slot421StartRegularSpinActionProvider(
        IGameConfig gameConfig, 
        IReelSoundModel soundModel, 
        IReelsLinesObject linesObject, 
        IReelEngine reelEngine,
        IConditionProvider conditionProvider)
    {
        _gameConfig = gameConfig;
        _soundModel = soundModel;
        _linesObject = linesObject;
        _reelEngine = reelEngine;
        // These names must match conditions registered with the condition provider; the lookup
        // happens only here.
        _isAnyFreeSpins = conditionProvider.GetCondition<ICondition>("IsFreeSpins");
        _isFreeSpinsEnd = conditionProvider.GetCondition<ICondition>("IsFreeSpinsEnd");
    }

    public AbstractIntervalAction GetAction()
    {
        // Acceleration and speed come from RegularSpinConfig for every reel; the reel index i is
        // not used.
        return new SlotStartActionBuilder(_reelEngine, _soundModel, _linesObject, _gameConfig.RegularSpinConfig)
            .AddClearLines()
            .AddCustomIf(new PlaySoundLoopedAction(_soundModel.GetStartSpinSound()), 
                () => !_isAnyFreeSpins.IsSatisfied() || _isFreeSpinsEnd.IsSatisfied())
            .AddReelsStart((b, i) => b.AddStartSpin(
                    _gameConfig.RegularSpinConfig.AccelerationDuration,
                    _gameConfig.RegularSpinConfig.SpinSpeed)
                .AddWaitReelAccelerated())
            .Build();
    }
}
