/*
 * Chains callbacks that run in order when Invoke is called on the head.
 */
using System;

namespace ZALVETIA.Machines.Minigame.Fluent.Core.Engine
{
    public class Invoker : IOnDoneInvoker
    {
        private Action action;
        private bool invoked;
        private Invoker innerInvoker;

        /// <summary>
        /// Before Invoke, Then stores the action and returns a fresh link, so head.Then(x).Then(y)
        /// runs x and then y. After Invoke, Then runs the action at once and returns this same
        /// invoker.
        /// </summary>
        public IOnDoneInvoker Then(Action action)
        {
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }
            
            if (invoked)
            {
                action();
                return this;
            }

            this.action = action;
            this.innerInvoker = new Invoker();
            return this.innerInvoker;
        }

        public void Invoke()
        {
            invoked = true;
            if (action != null) action();
	        if (innerInvoker != null) innerInvoker.Invoke();
        }
    }
}
