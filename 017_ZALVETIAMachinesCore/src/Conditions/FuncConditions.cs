using System;
using ZALVETIA.Machines.Core.ReelNetAPI;

namespace ZALVETIA.Machines.Core.Conditions
{
    /// <summary>
    /// A condition that asks its function each time it is checked.
    /// </summary>
    public class FuncCondition : ICondition
    {
        private readonly Func<bool> _condition;

        public FuncCondition(Func<bool> condition)
        {
            _condition = condition;
        }

        public bool IsSatisfied() => _condition();
    }

    public class FuncCondition<T> : ICondition<T>
    {
        private readonly Func<T, bool> _condition;

        public FuncCondition(Func<T, bool> condition)
        {
            _condition = condition;
        }

        public bool IsSatisfied(T arg) => _condition(arg);
    }

    public class FuncCondition<T1, T2> : ICondition<T1, T2>
    {
        private readonly Func<T1, T2, bool> _condition;

        public FuncCondition(Func<T1, T2, bool> condition)
        {
            _condition = condition;
        }

        public bool IsSatisfied(T1 arg1, T2 arg2) => _condition(arg1, arg2);
    }

    /// <summary>
    /// A condition on the current and the previous response, as its function reads them.
    /// </summary>
    public class ResponseFuncCondition<TResponse> : FuncCondition<TResponse, TResponse>, IResponseCondition<TResponse>
        where TResponse : SpinResponse
    {
        public ResponseFuncCondition(Func<TResponse, TResponse, bool> condition) : base(condition)
        {
        }
    }

    /// <summary>
    /// A condition that always answers the value it was made with, whatever it is asked of.
    /// </summary>
    public class ValueCondition<T1, T2> : ICondition<T1, T2>
    {
        private readonly bool _value;

        public ValueCondition(bool value)
        {
            _value = value;
        }

        public bool IsSatisfied(T1 arg1, T2 arg2) => _value;
    }
}
