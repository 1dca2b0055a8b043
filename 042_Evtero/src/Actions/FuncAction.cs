/*
 * Instant actions that run a callback once. Update invokes the callback on the first step and
 * reports done immediately. End invokes the callback when no step did, provided doActionOnEnd is
 * set. AbstractFuncAction holds this once-only logic, and its subclasses supply the call as a
 * delegate or as a method holder with zero, one or two stored parameters. FuncIntervalAction
 * repeats the same logic on an interval base with zero duration, so it can sit inside interval
 * sequences.
 */
using System;
using Evtero.Actions;
using Evtero.Components;
using Evtero.Actions.Interval;

namespace Evtero.Actions
{
    public abstract class AbstractFuncAction : AbstractAction
    {
        protected AbstractFuncAction(bool doActionOnEnd)
        {
            _doActionOnEnd = doActionOnEnd;
        }

        private readonly bool _doActionOnEnd;

        /// <summary>
        /// Guards against running the callback twice between one Begin and the next. Begin clears
        /// it.
        /// </summary>
        private bool _finished;

        protected abstract void DoFunction();

        protected override bool Update(float elapsedtime, float lastupdatetime)
        {
            if (!_finished)
            {
                _finished = true;
                DoFunction();
            }
            return true;
        }

        public override void Begin()
        {
            base.Begin();
            _finished = false;
        }

        public override void End()
        {
            base.End();
            // Covers an action ended before any step, such as a sequence skipping ahead through
            // its remaining children. The callback still runs in that case unless the flag was
            // false.
            if (!_finished && _doActionOnEnd)
            {
                _finished = true;
                DoFunction();
            }
        }
    }

    public class FuncAction : AbstractFuncAction
    {
        public Action Action;

        protected override void DoFunction()
        {
            Action();
        }

        public FuncAction(Action action, bool doActionOnEnd = true) : base(doActionOnEnd)
        {
            Action = action;
        }
    }

    public class MethodAction : AbstractFuncAction
    {
        public IReflectComponent Instance;
        public IMethodHolder Holder;

        public MethodAction(bool doOnEnd): base(doOnEnd)
        {
            
        }

        protected override void DoFunction()
        {
            // Without a holder the action completes without calling anything.
            if (Holder != null)
            {
                Holder.Invoke(Instance);
            }
        }
    }

    public class MethodParamAction<T> : AbstractFuncAction
    {
        public IReflectComponent Instance;
        public IMethodHolder<T> Holder;
        public T Param;

        public MethodParamAction(bool doActionOnEnd = true) : base(doActionOnEnd)
        {
        }

        protected override void DoFunction()
        {
            if (Holder != null)
            {
                Holder.Invoke(Instance, Param);
            }
        }
    }

    public class MethodParamAction<T1, T2> : AbstractFuncAction
    {
        public IReflectComponent Instance;
        public IMethodHolder<T1, T2> Holder;
        public T1 Param1;
        public T2 Param2;


        public MethodParamAction(bool doActionOnEnd = true) : base(doActionOnEnd)
        {
        }

        protected override void DoFunction()
        {
            if (Holder != null)
            {
                Holder.Invoke(Instance, Param1, Param2);
            }
        }
    }

    public class FuncIntervalAction : AbstractIntervalAction
    {
        private readonly Action _action;
        private readonly bool _doActionOnEnd;
        private bool _finished;

        public FuncIntervalAction(Action action, bool doActionOnEnd = true)
        {
            _action = action;
            // Zero duration means this action adds nothing to the total of a containing
            // AbstractSequenceInterval.
            DurationInMilliseconds = 0;
            _doActionOnEnd = doActionOnEnd;
        }

        /// <summary>
        /// Overrides the duration check, so the action finishes on its first step whatever
        /// DurationInMilliseconds holds.
        /// </summary>
        protected override bool Update(float elapsedtime, float lastupdatetime)
        {
            if (!_finished)
            {
                _finished = true;
                _action.Invoke();
            }
            return true;
        }

        public override void Begin()
        {
            base.Begin();
            _finished = false;
        }

        public override void End()
        {
            base.End();
            if (!_finished && _doActionOnEnd)
            {
                _finished = true;
                _action.Invoke();
            }
        }
    }
}
