using ZALVETIA.Machines.Core.Conditions;

namespace ZALVETIA.Machines.Shared.Slot.FastSpin
{
    /// <summary>
    /// Fast spin as the slot's condition of that name says, read each time it is asked (the machine's
    /// registrar registers its conditions after this is made).
    /// </summary>
    public class FastSpinConditionProvider : ISlotFastSpinConditionProvider
    {
        private readonly IConditionProvider _conditionProvider;
        private readonly string _conditionName;

        public FastSpinConditionProvider(IConditionProvider conditionProvider, string conditionName = "IsFastSpinEnabled")
        {
            _conditionProvider = conditionProvider;
            _conditionName = conditionName;
        }

        public bool IsFastSpinEnabled()
        {
            return _conditionProvider.GetCondition<ICondition>(_conditionName).IsSatisfied();
        }
    }
}
