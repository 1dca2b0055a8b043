/*
 * Combines several conditions of one shape into a single condition that holds when any or all of
 * them hold, for zero, one or two arguments; the two-argument form is reused for spin responses.
 * Each IsSatisfied forwards its arguments unchanged to the inner conditions through LINQ, so
 * evaluation stops early: Any at the first true, All at the first false.
 */
using System.Linq;
using ZALVETIA.Machines.Core.ReelNetAPI;

namespace ZALVETIA.Machines.Core.Conditions {
    public class CompositeCondition : ICondition {
        private readonly bool _any;
        private readonly ICondition[] _innerConditions;

        /// <summary>
        /// With no conditions passed, params gives an empty array: an any-composite then reports
        /// false and an all-composite reports true.
        /// </summary>
        public CompositeCondition(bool any = true, params ICondition[] innerConditions) {
            _any = any;
            _innerConditions = innerConditions;
        }

        public bool IsSatisfied() {
            bool IsItemSatisfied(ICondition element) => element.IsSatisfied();

            return _any ? _innerConditions.Any(IsItemSatisfied) : _innerConditions.All(IsItemSatisfied);
        }
    }

    public class CompositeCondition<T> : ICondition<T> {
        private readonly bool _any;
        private readonly ICondition<T>[] _innerConditions;

        public CompositeCondition(bool any = true, params ICondition<T>[] innerConditions) {
            _any = any;
            _innerConditions = innerConditions;
        }

        public bool IsSatisfied(T arg) {
            bool IsItemSatisfied(ICondition<T> element) => element.IsSatisfied(arg);

            return _any ? _innerConditions.Any(IsItemSatisfied) : _innerConditions.All(IsItemSatisfied);
        }
    }

    public class CompositeCondition<T1, T2> : ICondition<T1, T2> {
        private readonly bool _any;
        private readonly ICondition<T1, T2>[] _innerConditions;

        public CompositeCondition(bool any = true, params ICondition<T1, T2>[] innerConditions) {
            _any = any;
            _innerConditions = innerConditions;
        }

        public bool IsSatisfied(T1 arg1, T2 arg2) {
            bool IsItemSatisfied(ICondition<T1, T2> element) => element.IsSatisfied(arg1, arg2);

            return _any ? _innerConditions.Any(IsItemSatisfied) : _innerConditions.All(IsItemSatisfied);
        }
    }
    
    /// <summary>
    /// Adds only the IResponseCondition interface; both argument types are the same SpinResponse
    /// subtype, and evaluation is inherited unchanged.
    /// </summary>
    public class CompositeResponseCondition<TResponse> : CompositeCondition<TResponse, TResponse>, IResponseCondition<TResponse> where TResponse : SpinResponse {
        public CompositeResponseCondition( bool any = true, params ICondition<TResponse, TResponse>[] innerConditions ) : base( any,innerConditions ) {
        }
    }
}
