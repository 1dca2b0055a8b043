using System.Collections.Generic;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Events;
using ReelsEngine;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>
    /// Plays a reel's anticipation on its frame while the reel waits for the icon it anticipates: "start" when it
    /// begins, "stop" when the reel stops. Reels without a frame are left alone.
    /// </summary>
    public class AnticipatorActivator : IReelAnimationActivator
    {
        public const string StartState = "start";
        public const string StopState = "stop";

        private readonly IList<GameComponent> _frames;

        public AnticipatorActivator(IList<GameComponent> frames)
        {
            _frames = frames;
        }

        public ReelEngine Engine { get; set; }

        public void Deinitialize()
        {
        }

        public void Start(int reelNumber, int iconPosition, int iconIndex, int animationNumber)
        {
            FrameOf(reelNumber)?.GetStateMachine()?.SendEvent(new ParamEvent<string>(StartState));
        }

        public void Stop(int reelNumber, int iconPosition, int iconIndex, int animationNumber)
        {
            FrameOf(reelNumber)?.GetStateMachine()?.SendEvent(new ParamEvent<string>(StopState));
        }

        /// <summary>The length of the frame's start animation in milliseconds; 0 where it has none.</summary>
        public float AnimationDuration(int reelNumber, int iconPosition, int iconIndex, int animationNumber)
        {
            var state = FrameOf(reelNumber)?.GetStateMachine()?.FindStateById<Evtero.Fsm.BaseState>(StartState);
            return state?.EnterAction is AbstractIntervalAction action ? action.DurationInMilliseconds : 0;
        }

        private GameComponent FrameOf(int reelNumber)
        {
            return reelNumber >= 0 && reelNumber < _frames.Count ? _frames[reelNumber] : null;
        }
    }

    /// <summary>
    /// Several reel animations played together as one: a reel's frame and its video, say; a machine's component may
    /// add its own (an anticipating icon's animation) to those it wraps.
    /// </summary>
    public class CompositeReelAnimationActivator : IReelAnimationActivator
    {
        public CompositeReelAnimationActivator(params IReelAnimationActivator[] activators)
        {
            WrapedActivators = new List<IReelAnimationActivator>(activators);
        }

        /// <summary>The animations it plays together.</summary>
        public List<IReelAnimationActivator> WrapedActivators { get; }

        public ReelEngine Engine
        {
            get => WrapedActivators.Count > 0 ? WrapedActivators[0].Engine : null;
            set
            {
                foreach (var activator in WrapedActivators)
                {
                    activator.Engine = value;
                }
            }
        }

        public void Deinitialize()
        {
            foreach (var activator in WrapedActivators)
            {
                activator.Deinitialize();
            }
        }

        public void Start(int reelNumber, int iconPosition, int iconIndex, int animationNumber)
        {
            foreach (var activator in WrapedActivators)
            {
                activator.Start(reelNumber, iconPosition, iconIndex, animationNumber);
            }
        }

        public void Stop(int reelNumber, int iconPosition, int iconIndex, int animationNumber)
        {
            foreach (var activator in WrapedActivators)
            {
                activator.Stop(reelNumber, iconPosition, iconIndex, animationNumber);
            }
        }

        /// <summary>The longest of the animations.</summary>
        public float AnimationDuration(int reelNumber, int iconPosition, int iconIndex, int animationNumber)
        {
            var duration = 0f;
            foreach (var activator in WrapedActivators)
            {
                duration = System.Math.Max(duration, activator.AnimationDuration(reelNumber, iconPosition, iconIndex, animationNumber));
            }
            return duration;
        }
    }
}
