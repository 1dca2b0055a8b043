/*
 * Defines conditions checked with no, one or two arguments. All share IConditionBase, so a
 * provider can register any of them under a string key and return them typed. The observable kinds
 * also raise Changed with a bool.
 */
using System;

namespace ZALVETIA.Machines.Core.Conditions
{
    public interface ICondition : IConditionBase
    {
        bool IsSatisfied();
    }

    public interface IConditionProvider
    {
        void RegisterCondition(string key, IConditionBase condition);

        ICondition<T> GetGenericCondition<T>(string key);
        TCondition GetCondition<TCondition>(string key) where TCondition : IConditionBase;
    }

    public interface IConditionRegistrar
    {
        void RegisterConditions(IConditionProvider conditionProvider);
    }

    /// <summary>
    /// The in modifier makes T contravariant, so a condition on a base type can stand in for one on
    /// a derived type.
    /// </summary>
    public interface ICondition<in T> : IConditionBase
    {
        bool IsSatisfied(T arg);
    }

    public interface ICondition<in T1, in T2> : IConditionBase
    {
        bool IsSatisfied(T1 arg1, T2 arg2);
    }

    public interface IObservableCondition : ICondition, IConditionBase
    {
        event Action<bool> Changed;
    }

    public interface IObservableCondition<in T> : ICondition<T>, IConditionBase
    {
        event Action<bool> Changed;
    }
}
