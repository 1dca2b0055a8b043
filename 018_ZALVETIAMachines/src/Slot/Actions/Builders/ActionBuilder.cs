using System;
using System.Collections.Generic;
using Evtero.Actions;
using Evtero.Actions.Interval;

namespace ZALVETIA.Machines.Slot.Actions
{
    /// <summary>
    /// How a builder joins the actions it is given: all at once (Parallel), or one after another (every other kind;
    /// the machines name the kind of each plan they build).
    /// </summary>
    public enum BuildType
    {
        Series,
        Parallel,
        Sequence,
        SeriesByReel,
        Queue,
        List,
        Segments,
        Matrix,
        Async,
        Sync,
        Simple,
        Detailed,
        Main,
        BaseGame,
        Regular,
        FreeSpin,
        FastSpin,
        SingleAction,
        MultiAction,
        SingleReel,
        Multiengine,
        ReelEngine,
        InstantReelEngine,
        WithRollingSound,
        UntilNextStop,
        Allegro,
        ALLOW_SKIP,
        FORCE_SKIP,
    }

    /// <summary>
    /// A plan built step by step: each step added is an action, the ones added with a condition play only where the
    /// condition holds when they are reached; Build joins them as the builder's kind says.
    /// </summary>
    public abstract class ActionBuilder<TBuilder> where TBuilder : ActionBuilder<TBuilder>
    {
        private readonly List<AbstractIntervalAction> _actions = new List<AbstractIntervalAction>();

        protected ActionBuilder(BuildType buildType)
        {
            BuildType = buildType;
        }

        public BuildType BuildType { get; }

        public TBuilder AddCustom(AbstractIntervalAction action)
        {
            _actions.Add(action);
            return (TBuilder)this;
        }

        public TBuilder AddCustomIf(AbstractIntervalAction action, Func<bool> condition)
        {
            return AddCustom(new GCFriendlyLazyAction(() => condition() ? action : null));
        }

        public TBuilder AddDelay(float milliseconds)
        {
            return AddCustom(new DelayAction(milliseconds));
        }

        public TBuilder AddDelayIf(float milliseconds, Func<bool> condition)
        {
            return AddCustomIf(new DelayAction(milliseconds), condition);
        }

        public virtual AbstractIntervalAction Build()
        {
            return Join(_actions, BuildType);
        }

        /// <summary>The actions all at once or one after another (none: an empty action).</summary>
        protected static AbstractIntervalAction Join(List<AbstractIntervalAction> actions, BuildType buildType)
        {
            if (actions.Count == 0)
                return new EmptyIntervalAction(0);
            return buildType == BuildType.Parallel ? new ParallelInterval(actions) : new SeriesAction(actions);
        }
    }
}
