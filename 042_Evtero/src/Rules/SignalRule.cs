/*
 * Matches signal events by name and sender, and in the generic form also by a parameter compared
 * through Comparer. Name and sender can be set later through SetContext, which the constructors
 * that do not take them rely on.
 */
using Evtero.Events;
using Evtero.Utils;
using System;

namespace Evtero.Rules
{
    public class SignalRule : IRule
    {
        private object _signalSender;
        private string _signalName;

        public SignalRule(object signalSender, string signalName)
        {
            SetContext(signalSender, signalName);
        }

        public SignalRule() { }

        public object SignalSender => _signalSender;

        public string SignalName => _signalName;

        public virtual bool Test(Event e)
        {
            // The type test runs first, then Equals is called on the stored name and sender, so
            // those must be set before a SignalEvent arrives.
            return e is SignalEvent se && _signalName.Equals(se.Name) && _signalSender.Equals(se.Sender);
        }

        public void Reset() { }

        public void SetContext(object signalSender, string signalName)
        {
            _signalSender = signalSender;
            _signalName = signalName;
        }

        public override string ToString()
        {
            return $"Signal({SignalName}, {SignalSender})";
        }
    }

    public class SignalRule<T> : SignalRule
    {
        public T Param;
        public Func<T, T, bool> Comparer;

        public SignalRule(object signalSender, string signalName, T param) : base(signalSender, signalName)
        {
            Param = param;
            Comparer = Comparers<T>.EqualsDelegate;
        }

        public SignalRule(T param) : this(null, null, param) { }

        public override bool Test(Event e)
        {
            // The parameter check runs before the name and sender checks in the base test.
            return e is SignalEvent<T> se && Comparer(se.Param, Param) && base.Test(e);
        }

        public override string ToString()
        {
            return $"Signal({SignalName}<{Param}>, {SignalSender})";
        }
    }
}
