/*
 * Matches a ParamEvent<T> whose parameter the Comparer accepts against the stored Param, with the
 * event's value as the first argument; other events fail. The rule holds no state, so Reset does
 * nothing.
 */
using Evtero.Events;
using Evtero.Utils;
using System;
using System.Collections.Generic;

namespace Evtero.Rules
{
    public class ParameterRule<T> : IRule
    {
        public T Param;
        public Func<T, T, bool> Comparer;

        public ParameterRule(T param)
        {
            Param = param;
            Comparer = Comparers<T>.EqualsDelegate;
        }

        public bool Test(Event e)
        {
            return e is ParamEvent<T> pe && Comparer(pe.Param, Param);
        }

        public void Reset() { }

        public override string ToString()
        {
            return $"Parameter({Param})";
        }
    }
}
