using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Shared.Slot.FastSpin.Provider;

namespace ZALVETIA.Machines.Shared.Slot.FastSpin
{
    /// <summary>The slot's condition "IsFastSpinEnabled": the player's fast spins while the feature is on, read each time.</summary>
    public class FastSpinConditionRegistrar : IConditionRegistrar
    {
        private readonly FastSpinDataProvider _dataProvider;

        public FastSpinConditionRegistrar(FastSpinDataProvider dataProvider)
        {
            _dataProvider = dataProvider;
        }

        public void RegisterConditions(IConditionProvider conditionProvider)
        {
            conditionProvider.RegisterCondition("IsFastSpinEnabled", new FuncCondition(() => _dataProvider.IsFastSpinFeatureEnabled));
        }
    }
}
