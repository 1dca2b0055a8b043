/*
 * GetAction builds one stop action for the engine at RegularEngineIndex. Its spin config comes
 * from that engine's entry in the multi game config: FreeSpinConfig during free spins, otherwise
 * RegularSpinConfig. Each reel waits that config's SpinStopDelay and then stops on the current
 * answer's view reel with the same index. The action ends by waiting for the whole slot to stop.
 * The stop sound is faded only when the player spun by hand.
 */
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Common.Infra;
using ZALVETIA.Machines.Slot.Slot.Slot442.Configs;
using Evtero.Actions.Interval;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.ActionProviders
{
    /// <summary>
    /// Stops a regular (or free) spin (as the MAAS machines' stop beside it):
    /// the regular engine's reels land one after another on the answer's view reels, after the spin config's stop
    /// delay, then the slot's stop is waited for; a manual spin fades the stop sound.
    /// </summary>
    public class Slot442StopRegularSpinActionProvider : ISlotActionProvider
    {
        private readonly IResponseProvider<SpinResponse> _responseProvider;
        private readonly IMultiReelEngine _multiReelEngine;
        private readonly IReelSoundModel _soundModel;
        private readonly IMultiGameConfig _multiGameConfig;
        private readonly ISlotStateProvider _slotStateProvider;
        /// <summary>
        /// Only its ParamsConfig.RegularEngineIndex is read, to choose both the engine and its game
        /// config.
        /// </summary>
        private readonly Slot442MainConfig _mainConfig;

        public Slot442StopRegularSpinActionProvider(IReelSoundModel soundModel, IMultiReelEngine multiReelEngine,
            IResponseProvider<SpinResponse> responseProvider, IMultiGameConfig multiGameConfig,
            ISlotStateProvider slotStateProvider, Slot442MainConfig mainConfig)
        {
            _soundModel = soundModel;
            _multiReelEngine = multiReelEngine;
            _responseProvider = responseProvider;
            _multiGameConfig = multiGameConfig;
            _slotStateProvider = slotStateProvider;
            _mainConfig = mainConfig;
        }

        public AbstractIntervalAction GetAction()
        {
            var engineIndex = _mainConfig.ParamsConfig.RegularEngineIndex;
            // GameConfigs is indexed by engine, so this is the regular engine's own config.
            var gameConfig = _multiGameConfig.GameConfigs[engineIndex];
            // IsFreespins is read once, while the action is built, so a change of state during the
            // stop does not switch configs.
            var spinConfig = _slotStateProvider.IsFreespins ? gameConfig.FreeSpinConfig : gameConfig.RegularSpinConfig;

            // The chained calls below discard their return values, so their steps reach Build only
            // through this builder object itself.
            var action = new SlotStopActionBuilder(_multiReelEngine.ReelEngines[engineIndex], _soundModel, BuildType.Sequence)
                .AddReelStopSound();
            // Reel i stops on ViewReels[i], so the answer must carry at least as many view reels
            // as the engine has reels.
            action
                .AddReelStopAction((rb, reelIndex) => rb
                    .AddDelay(spinConfig.SpinStopDelay)
                    .AddReelStop(_responseProvider.Current.ViewReels[reelIndex]), BuildType.List)
                .AddWaitSlotStop();

            // The fade is skipped in both free spins and auto spins. Example: an auto spin outside
            // free spins gets no fade; a manual spin gets one.
            if (!(_slotStateProvider.IsFreespins || _slotStateProvider.IsAutospins))
                action.AddFadeSlotStopSound();

            return action.Build();
        }
    }
}
