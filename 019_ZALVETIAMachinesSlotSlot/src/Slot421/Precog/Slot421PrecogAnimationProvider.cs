/*
 * Decides whether precog starts on win amount by comparing the current spin's win with the current
 * bet times a configured multiplier; all other precog behaviour comes from
 * PrecogAnimationProvider.
 */
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Managers;
using ZALVETIA.Machines.Shared.Managers;
using ZALVETIA.Machines.Shared.Slot.Precog;
using ZALVETIA.Machines.Slot.Scene;
using ZALVETIA.Machines.Slot.Slot.Slot421.Providers;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.Precog
{
    public class Slot421PrecogAnimationProvider : PrecogAnimationProvider
    {
        private readonly IResponseProvider<SpinResponse> _responseProvider;
        private readonly IPrecogConfig _precogConfig;
        private readonly ISlot421BetProvider _betProvider;

        public Slot421PrecogAnimationProvider(ISlotSceneProvider slotScene, IResponseProvider<SpinResponse> responseProvider,
            IConditionProvider conditionProvider, GameFeatureManager featureManager, IPrecogConfig precogConfig, ISlot421BetProvider betProvider) :
            base(slotScene, responseProvider, conditionProvider, featureManager, precogConfig)
        {
            _responseProvider = responseProvider;
            _precogConfig = precogConfig;
            _betProvider = betProvider;
        }

        /// <summary>
        /// The comparison is strict: with a bet of 2 and WinMultiplier 10, a win of 21 starts
        /// precog and a win of 20 does not.
        /// </summary>
        protected override bool IsStartByWinAmount() => _responseProvider.Current.WinAmount > _betProvider.GetBetValue() * _precogConfig.WinMultiplier;
    }
}
