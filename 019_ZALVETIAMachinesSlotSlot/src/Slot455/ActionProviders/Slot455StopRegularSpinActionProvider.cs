/*
 * Builds the stop action for a regular or free spin on reel engine 0. It picks the free spin or
 * regular spin config of the engine at RegularEngineIndex, based on whether free spins are
 * running. It plays the reel stop sound and lands each reel on the current response's ViewReels
 * entry. A stop delay comes before each landing, conditioned on fast spin being off. It then waits
 * for the whole slot to stop and fades the stop sound only for manual spins.
 */
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Shared.Slot.FastSpin;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Common.Infra;
using ZALVETIA.Machines.Slot.Slot.Slot455.Configs;
using Evtero.Actions;
using Evtero.Actions.Interval;

namespace ZALVETIA.Machines.Slot.Slot.Slot455.ActionProviders
{
    public class Slot455StopRegularSpinActionProvider : ISlotActionProvider
    {
        private readonly IResponseProvider<SpinResponse> _responseProvider;
        private readonly IMultiReelEngine _multiReelEngine;
        private readonly IReelSoundModel _soundModel;
        private readonly Slot455ParamsConfig _paramsConfig;
        private readonly IMultiGameConfig _multiGameConfig;
        private readonly ISlotStateProvider _slotStateProvider;
        private readonly ISlotFastSpinConditionProvider _fastSpinConditionProvider;

        public Slot455StopRegularSpinActionProvider(IReelSoundModel soundModel, IMultiReelEngine multiReelEngine, IResponseProvider<SpinResponse> responseProvider, Slot455ParamsConfig paramsConfig, IMultiGameConfig multiGameConfig, ISlotStateProvider slotStateProvider, ISlotFastSpinConditionProvider fastSpinConditionProvider)
        {
            _soundModel = soundModel;
            _multiReelEngine = multiReelEngine;
            _responseProvider = responseProvider;
            _paramsConfig = paramsConfig;
            _multiGameConfig = multiGameConfig;
            _slotStateProvider = slotStateProvider;
            _fastSpinConditionProvider = fastSpinConditionProvider;
        }

        public AbstractIntervalAction GetAction()
        {
            return BaseGameBuilder();
        }

        private AbstractIntervalAction BaseGameBuilder()
        {
            var engineIndex = _paramsConfig.RegularEngineIndex;
            // The config comes from GameConfigs[RegularEngineIndex], while the reels stopped below
            // belong to ReelEngines[0].
            var spinConfig = _slotStateProvider.IsFreespins ? _multiGameConfig.GameConfigs[engineIndex].FreeSpinConfig : _multiGameConfig.GameConfigs[engineIndex].RegularSpinConfig;
   
            var action = new Actions.SlotStopActionBuilder(_multiReelEngine.ReelEngines[0],
                    _soundModel,
                    BuildType.Sequence)
                .AddReelStopSound();
   
            action
                .AddReelStopAction((rb, reelIndex) =>
                {
                    // SpinStopDelay is passed with RegularStopDelay as its condition, so the delay
                    // depends on fast spin being disabled. ViewReels must have an entry for each
                    // reel index.
                    rb.AddDelayIf(spinConfig.SpinStopDelay ,RegularStopDelay)
                        .AddReelStop(_responseProvider.Current.ViewReels[reelIndex]);
                }, BuildType.List)
                .AddWaitSlotStop();
            
            // The stop sound is faded only when neither free spins nor autospins are active.
            if (!(_slotStateProvider.IsFreespins || _slotStateProvider.IsAutospins))
            {
                action.AddFadeSlotStopSound();
            }
            
            return action.Build();
        }
        
        /// <summary>
        /// Returns true when fast spin is off, which is the case where the per-reel stop delay
        /// applies.
        /// </summary>
        private bool RegularStopDelay()
        {
            return !_fastSpinConditionProvider.IsFastSpinEnabled();
        }
    }
}
