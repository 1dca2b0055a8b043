using System;
using System.Globalization;
using System.Linq;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Slot.Slot152
{
    /// <summary>
    /// The timer of machine 152's progress feature (152's puzzle popup, 164's domino panel and map popup count down to
    /// it): the moment the feature's time runs out, read from the responses' timer feature (its seconds left; trigger
    /// type invented: no file names it) as the timer is made and on each response a request brings, until it ends.
    /// </summary>
    public class Slot152ProgressFeatureTimer
    {
        public const string TimerFeatureType = "PROGRESS_FEATURE_TIMER";

        private readonly GameStateMachine<SpinResponse> _stateMachine;

        public Slot152ProgressFeatureTimer(GameStateMachine<SpinResponse> stateMachine, IEventAggregator eventAggregator)
        {
            _stateMachine = stateMachine;
            ReadTimeLeft(stateMachine.MakeRequest.CurrentResponse);
            stateMachine.MakeRequest.ParamedEntered += OnResponse;
        }

        /// <summary>The moment the feature's time runs out (now where no response tells it).</summary>
        public DateTime StartDateTime { get; private set; } = DateTime.Now;

        public bool IsEnded { get; private set; }

        /// <summary>The feature's time is over: the timer reads no more responses.</summary>
        public void End()
        {
            if (IsEnded)
            {
                return;
            }

            IsEnded = true;
            StartDateTime = DateTime.Now;
            _stateMachine.MakeRequest.ParamedEntered -= OnResponse;
        }

        private void OnResponse(SpinResponse current, SpinResponse previous)
        {
            ReadTimeLeft(current);
        }

        private void ReadTimeLeft(SpinResponse response)
        {
            var seconds = response?.Features?.FirstOrDefault(feature => feature.TriggerType == TimerFeatureType)?.Values?.FirstOrDefault();
            if (seconds != null)
            {
                StartDateTime = DateTime.Now.AddSeconds(Convert.ToDouble(seconds, CultureInfo.InvariantCulture));
            }
        }
    }
}
