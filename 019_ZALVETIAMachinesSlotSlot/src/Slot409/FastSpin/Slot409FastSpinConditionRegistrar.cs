/*
 * Registers three named fast-spin conditions with the condition provider. Each is a FuncCondition
 * wrapping a lambda. The response providers, the fast-spin data provider and the feature checker
 * are read when a condition is checked, not when it is registered.
 */
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.FastSpin.Provider;
using ZALVETIA.Machines.Shared.Slot.SlotFeatures;
using ZALVETIA.Machines.Slot.Slot.Slot409.Model;
using Slots.Common.FeatureChecker;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.FastSpin
{
    public class Slot409FastSpinConditionRegistrar : IConditionRegistrar
    {
        private readonly IFeaturesChecker _featuresChecker;
        private readonly IResponseProvider<Slot409MaasStartGameModel> _startGameNextRoutProvider;
        private readonly IResponseProvider<Slot409MaasSpinModel> _spinResponseProvider;
        private readonly FastSpinDataProvider _dataProvider;

        public Slot409FastSpinConditionRegistrar(
            IFeaturesChecker featuresChecker,
            IResponseProvider<Slot409MaasStartGameModel> startGameNextRoutProvider,
            IResponseProvider<Slot409MaasSpinModel> spinResponseProvider,
            FastSpinDataProvider dataProvider)
        {
            _featuresChecker = featuresChecker;
            _startGameNextRoutProvider = startGameNextRoutProvider;
            _spinResponseProvider = spinResponseProvider;
            _dataProvider = dataProvider;
        }

        public void RegisterConditions(IConditionProvider conditionProvider)
        {
            // True only when no spin response has arrived yet and the start-game response names
            // spin as its next route. The && keeps the start-game response from being read once a
            // spin response exists.
            var isRegularSpinsRecovery = new FuncCondition(() => _spinResponseProvider.Current == null
                                                                 && _startGameNextRoutProvider.Current.NextRoute ==
                                                                 "spin");

            // Reads IsFastSpinFeatureEnabled, which the Slot409 data provider overrides, so that
            // subclass's extra check applies whenever it is the injected instance.
            var isFastSpinEnabled = new FuncCondition(() => _dataProvider.IsFastSpinFeatureEnabled);

            conditionProvider.RegisterCondition("IsRegularSpinsRecovery",
                isRegularSpinsRecovery);

            conditionProvider.RegisterCondition("IsFastSpinEnabled",
                isFastSpinEnabled);

            // Asks the feature checker directly about the fast-spin feature type, independent of
            // the data provider.
            conditionProvider.RegisterCondition(
                "IsFastSpinSegmentAvailable",
                new FuncCondition(() =>
                {
                    return _featuresChecker.IsEnabled(SlotFeaturesDependencyConstantsProvider.FastSpinFeatureType);
                }));
        }
    }
}
