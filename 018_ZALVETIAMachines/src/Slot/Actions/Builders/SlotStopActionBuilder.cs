using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Evtero.Actions;
using Evtero.Actions.Interval;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Core.Actions;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Shared.Slot.Anticipation;
using ZALVETIA.Machines.Shared.Slot.Scene.Reel;
using ZALVETIA.Machines.Slot.Actions.Sounds;
using ZALVETIA.Machines.Slot.Actions.Stop;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using IReelEngine = ZALVETIA.Machines.Core.IReelEngine;
using ReelEngine = ZALVETIA.Machines.Core.ReelEngine;

namespace ZALVETIA.Machines.Slot.Actions
{
    /// <summary>
    /// A reel engine's (the core's reel engine's) stop built step by step: its reels' stops (each built by a reel's builder, the reels one after
    /// another unless the kind given with them says at once), the reels' stop sound, a wait until the slot stops; the
    /// anticipations the reels' builders start are ended by any of them that stops them all.
    /// </summary>
    public class SlotStopActionBuilder : ActionBuilder<SlotStopActionBuilder>
    {
        private readonly ReelEngine _engine;
        private readonly IReelSoundModel _sounds;
        private readonly List<IReelAnticipator> _anticipators = new List<IReelAnticipator>();

        public SlotStopActionBuilder(IReelEngine engine, IReelSoundModel sounds, BuildType buildType = BuildType.Series)
            : base(buildType)
        {
            // The engine itself, or the one the slot's decorator stands for (a single-engine machine's IReelEngine).
            _engine = engine as ReelEngine ?? (ReelEngine)((ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.ReelEngineDecoratorComponent)engine).Engine;
            _sounds = sounds;
        }

        /// <summary>The stop sound plays as each reel lands.</summary>
        public SlotStopActionBuilder AddReelStopSound()
        {
            var sound = _sounds?.GetStopReelSound();
            return AddCustom(new ReelStopSoundAction(_engine, sound?.ToSoundWrapper()));
        }

        /// <summary>Every reel of the engine stops as its builder says.</summary>
        public SlotStopActionBuilder AddReelStopAction(Action<SingleReelStopActionBuilder, int> reelStop, BuildType buildType = BuildType.Series)
        {
            return AddMultipleReelsStopAction(Enumerable.Range(0, _engine.ReelConfig.ReelCount), reelStop, buildType);
        }

        /// <summary>The given reels stop as their builders say.</summary>
        public SlotStopActionBuilder AddMultipleReelsStopAction(IEnumerable<int> reels, Action<SingleReelStopActionBuilder, int> reelStop,
            BuildType buildType = BuildType.Series)
        {
            var actions = new List<AbstractIntervalAction>();
            foreach (var reel in reels)
            {
                var builder = new SingleReelStopActionBuilder(_engine, reel, _anticipators);
                reelStop(builder, reel);
                actions.Add(builder.Build());
            }
            return AddCustom(Join(actions, buildType));
        }

        public SlotStopActionBuilder AddSingleReelStopAction(int reel, Action<SingleReelStopActionBuilder, int> reelStop)
        {
            return AddMultipleReelsStopAction(new[] { reel }, reelStop);
        }

        /// <summary>Waits until every reel of the engine has landed.</summary>
        public SlotStopActionBuilder AddWaitSlotStop()
        {
            return AddCustom(new WaitForSlotStop(_engine));
        }

        /// <summary>The spin's looping sound fades out, as the slot's stop ends it.</summary>
        public SlotStopActionBuilder AddFadeSlotStopSound()
        {
            var sound = _sounds?.GetStartSpinSound();
            return AddCustom(new FadeStopSoundAction(sound?.ToSoundWrapper()));
        }

        /// <summary>The anticipations the reels' builders started end.</summary>
        public SlotStopActionBuilder AddStopAllAnticipations()
        {
            return AddCustom(SingleReelStopActionBuilder.StopAnticipations(_anticipators));
        }
    }

    /// <summary>
    /// One reel's stop built step by step: it stops on its icons, waits until it has landed (heard from the moment it
    /// was told to stop), waits for its landing animations, and starts its anticipation (or another reel's) where the
    /// spin anticipates it, until the anticipations are stopped.
    /// </summary>
    public class SingleReelStopActionBuilder : ActionBuilder<SingleReelStopActionBuilder>
    {
        private readonly IReelStop _engine;
        private readonly int _reel;
        private readonly List<IReelAnticipator> _anticipators;
        private bool _stopped;

        public SingleReelStopActionBuilder(IReelStop engine, int reel, List<IReelAnticipator> anticipators)
            : base(BuildType.Series)
        {
            _engine = engine;
            _reel = reel;
            _anticipators = anticipators;
        }

        public SingleReelStopActionBuilder AddReelStop(IList<int> icons)
        {
            return AddCustom(new FuncIntervalAction(() =>
            {
                _stopped = false;
                _engine.ReelStoped -= OnReelStopped;
                _engine.ReelStoped += OnReelStopped;
                _engine.Stop(_reel, icons);
            }, true));
        }

        /// <summary>Waits until the reel told to stop has landed.</summary>
        public SingleReelStopActionBuilder AddWaitReelStop()
        {
            return AddCustom(new WaitUntilAction(() => _stopped));
        }

        /// <summary>Waits as long as the landing animators ask for the reel (its index shifted by the offset) of the engine.</summary>
        public SingleReelStopActionBuilder AddLandingAnimation(IEnumerable<ILandingAnimator> landingAnimators, int engineIndex, int reelOffset = 0)
        {
            return AddCustom(new GCFriendlyLazyAction(() =>
                new DelayAction(landingAnimators.Sum(animator => animator.GetDelayForReel(engineIndex, _reel + reelOffset)))));
        }

        public SingleReelStopActionBuilder AddStartAnticipation(IAnticipationProvider provider, CancellationToken token)
        {
            return AddStartAnticipationForReel(_reel, provider, token);
        }

        public SingleReelStopActionBuilder AddStartAnticipationWithDelay(IAnticipationProvider provider, float delay, CancellationToken token)
        {
            return AddDelayIf(delay, () => provider.HasAnticipation(_reel)).AddStartAnticipation(provider, token);
        }

        /// <summary>Where the spin anticipates the reel, its anticipator starts (and is kept until the anticipations stop).</summary>
        public SingleReelStopActionBuilder AddStartAnticipationForReel(int reel, IAnticipationProvider provider, CancellationToken token)
        {
            return AddCustom(new LazyTaskAction(async cancellation =>
            {
                if (!provider.HasAnticipation(reel))
                    return;
                var anticipator = await provider.GetAnticipationAsync(reel, cancellation);
                if (anticipator == null || cancellation.IsCancellationRequested)
                    return;
                anticipator.StartAnticipation();
                _anticipators.Add(anticipator);
            }, token));
        }

        public SingleReelStopActionBuilder AddStopAllAnticipations()
        {
            return AddCustom(StopAnticipations(_anticipators));
        }

        internal static AbstractIntervalAction StopAnticipations(List<IReelAnticipator> anticipators)
        {
            return new FuncIntervalAction(() =>
            {
                foreach (var anticipator in anticipators)
                    anticipator.EndAnticipation();
                anticipators.Clear();
            }, true);
        }

        private void OnReelStopped(int reel)
        {
            if (reel != _reel)
                return;
            _stopped = true;
            _engine.ReelStoped -= OnReelStopped;
        }
    }

    /// <summary>Waits until the condition holds.</summary>
    internal class WaitUntilAction : AbstractIntervalAction
    {
        private readonly Func<bool> _condition;

        public WaitUntilAction(Func<bool> condition)
        {
            _condition = condition;
        }

        protected override bool Update(float elapsedtime, float lastupdatetime)
        {
            return _condition();
        }
    }
}
