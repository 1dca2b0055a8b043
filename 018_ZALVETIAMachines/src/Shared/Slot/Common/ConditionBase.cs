namespace ZALVETIA.Machines.Shared.Slot.Common
{
    /// <summary>Base of a condition without arguments.</summary>
    public abstract class ConditionBase : ICondition
    {
        public abstract bool IsSatisfied();
    }

    /// <summary>Base of a condition with one argument.</summary>
    public abstract class ConditionBase<T> : ICondition<T>
    {
        public abstract bool IsSatisfied(T context);
    }

    /// <summary>Base of a condition with two arguments.</summary>
    public abstract class ConditionBase<T1, T2> : ICondition<T1, T2>
    {
        public abstract bool IsSatisfied(T1 arg1, T2 arg2);
    }
}
