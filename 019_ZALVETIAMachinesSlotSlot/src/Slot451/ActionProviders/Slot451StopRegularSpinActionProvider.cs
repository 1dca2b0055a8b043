/*
 * Builds the reel stop sequence for a base-game or free spin on engine 0, landing each reel on its
 * column of the current SpinResponse view. Unless fast spin is on, each reel waits the spin
 * config's stop delay before stopping and the summed landing-animator delay after it. The stop
 * sound fades out only for manual base-game spins.
 */
using System.Collections.Generic;
using Autofac;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Common.Infra;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.Slot.Slot450.Configs;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Shared.Slot.Config;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Shared.Slot.FastSpin;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using Evtero.Actions;
using Evtero.Actions.Interval;
using System.Linq;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.ActionProviders
{
    public class Slot451StopRegularSpinActionProvider : ISlotActionProvider
    {
        private readonly IResponseProvider<SpinResponse> _responseProvider;
        private readonly IMultiReelEngine _multiReelEngine;
        private readonly IReelSoundModel _soundModel;
        private IList<ILandingAnimator> _landingAnimators;
        private readonly DefaultParamsConfig _paramsConfig;
        private readonly IMultiGameConfig _multiGameConfig;
        private readonly ISlotStateProvider _slotStateProvider;
        private readonly ISlotFastSpinConditionProvider _fastSpinConditionProvider;

        public Slot451StopRegularSpinActionProvider(
            IReelSoundModel soundModel,
            IMultiReelEngine multiReelEngine,
            IResponseProvider<SpinResponse> responseProvider, 
            IList<ILandingAnimator> landingAnimators,
            DefaultParamsConfig paramsConfig,
            IMultiGameConfig multiGameConfig,
            ISlotStateProvider slotStateProvider,
            ISlotFastSpinConditionProvider fastSpinConditionProvider)
        {
            _soundModel = soundModel;
            _multiReelEngine = multiReelEngine;
            _responseProvider = responseProvider;
            _landingAnimators = landingAnimators;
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
            // The spin config comes from the engine at RegularEngineIndex, using FreeSpinConfig
            // during free spins, while the reels stopped are always those of engine 0.
            var engineIndex = _paramsConfig.RegularEngineIndex;
            var spinConfig = _slotStateProvider.IsFreespins 
                ? _multiGameConfig.GameConfigs[engineIndex].FreeSpinConfig 
                : _multiGameConfig.GameConfigs[engineIndex].RegularSpinConfig;
            
            var slotStopActionBuilder = new ZALVETIA.Machines.Slot.Actions.SlotStopActionBuilder(_multiReelEngine.ReelEngines[0], _soundModel)
                .AddReelStopSound()
                .AddReelStopAction((rb, reelIndex) => 
                {
                    // Per reel: optional pre-stop delay, stop on ViewReels[reelIndex], optional
                    // landing delay, then clear anticipations. Both delays are skipped when fast
                    // spin is enabled.
                    rb.AddDelayIf(spinConfig.SpinStopDelay, RegularStopDelay)
                        .AddReelStop(_responseProvider.Current.ViewReels[reelIndex])
                        .AddDelayIf(_landingAnimators.Sum(l => l.GetDelayForReel(0, reelIndex + 1)), RegularStopDelay)
                        .AddStopAllAnticipations();
                })
                .AddWaitSlotStop();

            // Free spins and autospins keep the stop sound unfaded.
            if (!_slotStateProvider.IsFreespins && !_slotStateProvider.IsAutospins)
            {
                slotStopActionBuilder.AddFadeSlotStopSound();
            }

            return slotStopActionBuilder.Build();
        }

        /// <summary>
        /// Shared condition for both optional per-reel delays: true only when fast spin is off.
        /// </summary>
        private bool RegularStopDelay()
        {
            return !_fastSpinConditionProvider.IsFastSpinEnabled();
        }
    }
}
