/*
 * Drives per-reel wild animations by sending state names to the state machine of the wild
 * component at the reel's position in the list. Start resets to default before entering the
 * animation state, Stop sends the convention's stop state, and AnimationDuration reads the length
 * of the animation state's enter action. Reels beyond the list are ignored or report 0.
 */
using System;
using System.Collections.Generic;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Events;
using ReelsEngine.V2ToV3Migration;

namespace ReelsEngine
{
    public class WildActivator : IReelAnimationActivator
    {
        private IList<GameComponent> _wilds;
        private IReelAnimationNameConvention _nameConvention;

        /// <summary>
        /// Animation number that selects the cycle state instead of a convention-named one.
        /// </summary>
        public static int CycleAnimation = Int32.MaxValue;

        public WildActivator(IList<GameComponent> wilds, IReelAnimationNameConvention nameConvention):base()
        {
            _wilds = wilds;
            _nameConvention = nameConvention;
        }

        public WildActivator(IList<GameComponent> wilds) : this(wilds, new WildNameConvention())
        {
        }

        public ReelEngine Engine
        {
            get;
            set;
        }

        public void Deinitialize()
        {

        }
        public void Start(int reelNum, int iconPosition, int iconIndex, int animationNum)
        {
            
            if (reelNum < _wilds.Count)
            {
                _wilds[reelNum].GetStateMachine().SendEvent(new ParamEvent<string>("default"));

                string animationName = animationNum == CycleAnimation
                    ? "cycle"
                    : _nameConvention.GetStartStateName(animationNum);
                _wilds[reelNum].GetStateMachine().SendEvent(new ParamEvent<string>(animationName));
            }
        }

        public void Stop(int reelNum, int iconPosition, int iconIndex, int animationNum)
        {
            if (reelNum < _wilds.Count)
                _wilds[reelNum].GetStateMachine().SendEvent(new ParamEvent<string>(_nameConvention.GetStopStateName()));
        }

        /// <summary>
        /// Returns milliseconds only when the state's enter action is an interval action, and 0
        /// otherwise.
        /// </summary>
        public float AnimationDuration(int reelNumber, int iconPosition, int iconIndex, int animationNumber)
        {

            string animationName = animationNumber == CycleAnimation
                ? "cycle"
                : _nameConvention.GetStartStateName(animationNumber);

            if (reelNumber < _wilds.Count)
            {
                var action =
                _wilds[reelNumber].GetStateMachine().FindStateById<Evtero.Fsm.BaseState>(animationName).EnterAction as AbstractIntervalAction;
                if (action != null)
                    return action.DurationInMilliseconds;
                return 0;


            }
            return 0;
        }




    }
}
