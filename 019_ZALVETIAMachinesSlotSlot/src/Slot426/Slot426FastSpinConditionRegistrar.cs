/*
 * Registers three named conditions for fast-spin logic: recovery of a regular spin, whether fast
 * spin is enabled, and whether the Slot426 feature segment is on. Each is a lambda that runs
 * whenever the condition is checked. It therefore reads the providers' state at that moment, not
 * at registration time.
 */
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Shared.Slot.FastSpin.Provider;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Slot.Slot383.Model;
using Slots.Common.FeatureChecker;

namespace ZALVETIA.Machines.Slot.Slot.Slot426
{
    public class Slot426FastSpinConditionRegistrar : IConditionRegistrar
    {
        private readonly IFeaturesChecker _featuresChecker;
        private readonly IResponseProvider<Slot383MaasStartGameModel> _startGameNextRoutProvider;
        private readonly IResponseProvider<Slot383MaasSpinModel> _spinResponseProvider;
        private readonly FastSpinDataProvider _dataProvider;
        
        public Slot426FastSpinConditionRegistrar(IFeaturesChecker featuresChecker,
            IResponseProvider<Slot383MaasStartGameModel> startGameNextRoutProvider, 
            IResponseProvider<Slot383MaasSpinModel> spinResponseProvider, 
            FastSpinDataProvider dataProvider)
        {
            _featuresChecker = featuresChecker;
            _startGameNextRoutProvider = startGameNextRoutProvider;
            _spinResponseProvider = spinResponseProvider;
            _dataProvider = dataProvider;
        }

        public void RegisterConditions(IConditionProvider conditionProvider)
        {
            // True only when no spin response is held yet and the start-game response names "spin"
            // as its next route. The start-game response is read without a null check, so it must
            // already be present whenever this condition is evaluated.
            var regularSpinsRecovery = new FuncCondition(() =>
                _spinResponseProvider.Current == null && _startGameNextRoutProvider.Current.NextRoute == "spin");
            // Delegates to the data provider; with Slot426FastSpinDataProvider that value already
            // includes the Slot426 feature check.
            var fastSpinEnabled = new FuncCondition(() => _dataProvider.IsFastSpinFeatureEnabled);
            
            conditionProvider.RegisterCondition("IsRegularSpinsRecovery", regularSpinsRecovery);
            conditionProvider.RegisterCondition("IsFastSpinEnabled", fastSpinEnabled);
            // Checks only the feature flag, whatever the data provider's own enabled state is.
            conditionProvider.RegisterCondition("IsFastSpinSegmentAvailable", new FuncCondition(() =>
                _featuresChecker.IsEnabled(FeatureType.Slot426)));
        }
    }
}
