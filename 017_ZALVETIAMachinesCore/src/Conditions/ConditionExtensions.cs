using System;
using ZALVETIA.Machines.Core.ReelNetAPI;

namespace ZALVETIA.Machines.Core.Conditions
{
    /// <summary>
    /// Joins conditions (and, or, not) and binds a response condition to the responses it reads.
    /// </summary>
    public static class ConditionExtensions
    {
        /// <summary>
        /// The response condition checked on the provider's current and previous response when asked. The result is
        /// also the response condition itself, so a behaviour that looks it up as one still reads it.
        /// </summary>
        public static ICondition WrapWithProvider<TResponse>(this ICondition<TResponse, TResponse> condition,
            IResponseProvider<TResponse> responseProvider) where TResponse : SpinResponse
        {
            return new ProvidedResponseCondition<TResponse>(condition, responseProvider);
        }

        /// <summary>
        /// The response condition as a condition without arguments, on the provider's responses.
        /// </summary>
        public static ICondition ToWrappedShortCondition<TResponse>(this ICondition<TResponse, TResponse> condition,
            IResponseProvider<TResponse> responseProvider) where TResponse : SpinResponse
        {
            return condition.WrapWithProvider(responseProvider);
        }

        public static ICondition Or(this ICondition condition, ICondition other) => new CompositeCondition(true, condition, other);

        public static ICondition And(this ICondition condition, ICondition other) => new CompositeCondition(false, condition, other);

        public static ICondition GetInverted(this ICondition condition) => new FuncCondition(() => !condition.IsSatisfied());

        public static ICondition<T1, T2> Or<T1, T2>(this ICondition<T1, T2> condition, ICondition<T1, T2> other) =>
            new CompositeCondition<T1, T2>(true, condition, other);

        public static ICondition<T1, T2> And<T1, T2>(this ICondition<T1, T2> condition, ICondition<T1, T2> other) =>
            new CompositeCondition<T1, T2>(false, condition, other);

        public static ICondition<T1, T2> GetInverted<T1, T2>(this ICondition<T1, T2> condition) =>
            new FuncCondition<T1, T2>((arg1, arg2) => !condition.IsSatisfied(arg1, arg2));

        /// <summary>
        /// A condition on two arguments as a condition on one, each argument taken from it.
        /// </summary>
        public static ICondition<T> Reduce<T1, T2, T>(this ICondition<T1, T2> condition, Func<T, T1> first, Func<T, T2> second) =>
            new FuncCondition<T>(arg => condition.IsSatisfied(first(arg), second(arg)));

        /// <summary>
        /// A condition on two responses as a response condition.
        /// </summary>
        public static IResponseCondition<TResponse> ToResponseCondition<TResponse>(this ICondition<TResponse, TResponse> condition)
            where TResponse : SpinResponse
        {
            return condition as IResponseCondition<TResponse> ?? new CompositeResponseCondition<TResponse>(true, condition);
        }

        /// <summary>
        /// A condition without arguments as a response condition: it holds on any responses while the condition holds.
        /// </summary>
        public static IResponseCondition<TResponse> WrapForResponse<TResponse>(this ICondition condition)
            where TResponse : SpinResponse
        {
            return new ResponseFuncCondition<TResponse>((current, previous) => condition.IsSatisfied());
        }

        private sealed class ProvidedResponseCondition<TResponse> : ICondition, IResponseCondition<TResponse> where TResponse : SpinResponse
        {
            private readonly ICondition<TResponse, TResponse> _condition;
            private readonly IResponseProvider<TResponse> _responseProvider;

            public ProvidedResponseCondition(ICondition<TResponse, TResponse> condition, IResponseProvider<TResponse> responseProvider)
            {
                _condition = condition;
                _responseProvider = responseProvider;
            }

            public bool IsSatisfied() => _condition.IsSatisfied(_responseProvider.Current, _responseProvider.Previous);

            public bool IsSatisfied(TResponse current, TResponse previous) => _condition.IsSatisfied(current, previous);
        }
    }
}
