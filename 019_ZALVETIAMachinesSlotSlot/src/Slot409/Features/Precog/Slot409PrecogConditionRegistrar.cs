using ZALVETIA.Machines.Core.Conditions;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Features.Precog
{
    /// <summary>
    /// The precog's "IsPrecogActive" condition, which the precog's animation reads and 409's registrar does not give: the
    /// answer starts free spins or re-spins (invented, as its family's 424 registers it), by the registrar's conditions.
    /// </summary>
    public class Slot409PrecogConditionRegistrar : IConditionRegistrar
    {
        public void RegisterConditions(IConditionProvider conditionProvider)
        {
            conditionProvider.RegisterCondition("IsPrecogActive", new FuncCondition(() =>
                conditionProvider.GetCondition<ICondition>("IsFreeSpinsStart").IsSatisfied()
                || conditionProvider.GetCondition<ICondition>("IsReSpinsStart").IsSatisfied()));
        }
    }
}
