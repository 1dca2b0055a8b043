/*
 * Runs Spine animation changes as timed scene actions. In Begin, each action starts a track entry
 * on the AnimationState it reaches through its AnimationStateHolder. In Update it advances that
 * state and reports whether the entry is done, while the owning node applies the state to its
 * skeleton separately. SetAnimationStateHolder has to be called before Begin runs, because Begin
 * reads the holder.
 */
using Evtero.Actions.Interval;
using Evtero.Content;
using Evtero.Spine4.Tools;
using Spine;
using Evtero.Resource.Package;

namespace Evtero.Scene.V3.Spine4
{
    public abstract class AbstractSpineAnimationAction : AbstractIntervalAction
    {
        public string Name;
        public int TrackIndex;
        public float MixDuration;
        public float Delay;
        public bool Loop;

        /// <summary>
        /// Keeping the holder rather than the state means a state later replaced on the node is
        /// found at the next lookup.
        /// </summary>
        protected AnimationStateHolder AnimationStateHolder;
        protected TrackEntry TrackEntry;

        public void SetAnimationStateHolder(AnimationStateHolder animationStateHolder)
        {
            AnimationStateHolder = animationStateHolder;
        }

        protected override bool Update(float elapsedtime, float lastupdatetime)
        {
            if (TrackEntry != null)
            {
                if (AnimationStateHolder.TryGetAnimationState(out AnimationState animationState))
                {
                    // lastupdatetime is treated as milliseconds and converted, so 16 becomes 0.016
                    // seconds of Spine time.
                    animationState.Update(lastupdatetime * 0.001f);
                }
                // A looping entry keeps the action running and only ends once its Animation is
                // null. A non-looping entry ends when IsComplete turns true.
                if (TrackEntry.Loop)
                {
                    return TrackEntry.Animation == null;
                }
                else
                {
                    return TrackEntry.IsComplete;
                }
            }
            // With no entry, because no state existed at Begin, the action returns true at once,
            // the same result as a completed entry.
            return true;
        }
    }

    public class SpineSetAnimationAction : AbstractSpineAnimationAction
    {
        public override void Begin()
        {
            base.Begin();
            // Clearing first stops a rerun from keeping the entry of an earlier run when no state
            // is available now.
            TrackEntry = null;
            if (AnimationStateHolder.TryGetAnimationState(out AnimationState animationState))
            {
                // An empty Name sets the empty animation with MixDuration as its mix, and Loop is
                // not used.
                if (string.IsNullOrEmpty(Name))
                {
                    TrackEntry = animationState.SetEmptyAnimation(TrackIndex, MixDuration);
                }
                else
                {
                    TrackEntry = animationState.SetAnimation(TrackIndex, Name, Loop);
                    // Overwrites the mix duration the state chose for this entry with the action's
                    // own value.
                    TrackEntry.MixDuration = MixDuration;
                }
            }
        }
    }

    public class SpineAddAnimationAction : AbstractSpineAnimationAction
    {
        public override void Begin()
        {
            base.Begin();
            TrackEntry = null;
            if (AnimationStateHolder.TryGetAnimationState(out AnimationState animationState))
            {
                if (string.IsNullOrEmpty(Name))
                {
                    // Add queues behind what the track already holds, with Delay passed in
                    // seconds. The empty variant also takes MixDuration directly.
                    TrackEntry = animationState.AddEmptyAnimation(TrackIndex, MixDuration, Delay);
                }
                else
                {
                    TrackEntry = animationState.AddAnimation(TrackIndex, Name, Loop, Delay);
                    TrackEntry.MixDuration = MixDuration;
                }
            }
        }
    }
}
