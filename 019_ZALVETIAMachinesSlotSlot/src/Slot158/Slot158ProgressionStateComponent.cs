/*
 * Turns the progressive states of each spin response into one progression message. The same
 * handler runs after entering InitGame and before entering Stop. It reads the response's
 * progressive states and looks entries up by id 0, 1 and 2. From entry 2 it derives a step on a
 * twelve-part scale, and from the active entry it derives a checkpoint. Both values go out in one
 * Slot158Events.ProgressionUpdate through the event aggregator. Nothing is kept between calls, so
 * each message depends only on the current response.
 */
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common.API.Model.Machine;
using System.Collections.Generic;
using System.Linq;

namespace ZALVETIA.Machines.Slot.Slot.Slot158
{
    internal class Slot158ProgressionStateComponent : Components.SlotComponent
    {
        public override void Subscribe()
        {
            base.Subscribe();

            GameStateMachine.InitGame.ParamedEntered += UpdateRegularProgressionSteps;
            GameStateMachine.Stop.ParamedEntering += UpdateRegularProgressionSteps;
        }

        public override void Unsubscribe()
        {
            if (GameStateMachine != null)
            {
                GameStateMachine.InitGame.ParamedEntered -= UpdateRegularProgressionSteps;
                GameStateMachine.Stop.ParamedEntering -= UpdateRegularProgressionSteps;
            }

            base.Unsubscribe();
        }

        private void UpdateRegularProgressionSteps(SpinResponse current, SpinResponse previous)
        {
            // The cast needs ProgressiveStates to hold a List<ProgressiveState>; any other
            // collection type throws InvalidCastException.
            List<ProgressiveState> states = (List<ProgressiveState>)current.ProgressiveStates;
            int step = GetCurrentMainProgressStep(GetMainProgress(states));

            int progress = GetProgressiveCheckpoint(current);
            MachineEnvironment.EventAggregator.SendMessage(new Slot158Events.ProgressionUpdate(step, progress));
        }

        private ProgressiveState GetMainProgress(List<ProgressiveState> states) =>
            states.First(i => i.id == 2);

        /// <summary>
        /// Integer math on a twelve-part scale: currentProgress 50 of size 100 gives 600 / 100 = 6.
        /// The fraction is truncated, and a zero progressiveSize throws DivideByZeroException.
        /// </summary>
        private int GetCurrentMainProgressStep(ProgressiveState state) =>
            (state.currentProgress * 12) / state.progressiveSize;

        public int GetProgressiveCheckpoint(SpinResponse response)
        {
            List<ProgressiveState> states = (List<ProgressiveState>)response.ProgressiveStates;

            ProgressiveState activeProgressiveState = GetActiveProgress(states);
            ProgressiveState loopProgress = GetLoopProgress(states);
            ProgressiveState uiProgress = GetUiProgress(states);
            // % and / bind equally and run left to right, so this is (current % loop size) / ui
            // size. With current 27, loop size 10 and ui size 3, it gives 7 / 3 = 2.
            return activeProgressiveState.currentProgress % loopProgress.progressiveSize / uiProgress.progressiveSize;
        }

        private ProgressiveState GetActiveProgress(List<ProgressiveState> states)
        {
            // First throws InvalidOperationException if either id is absent. Entry 2 stays active
            // until its currentProgress reaches its progressiveSize, and then entry 1 takes over.
            ProgressiveState mainProgress = states.First(i => i.id == 2);
            ProgressiveState secondaryProgress = states.First(i => i.id == 1);

            return mainProgress.currentProgress < mainProgress.progressiveSize
                ? mainProgress
                : secondaryProgress;
        }

        private ProgressiveState GetUiProgress(List<ProgressiveState> states) =>
            states.First(i => i.id == 0);

        private ProgressiveState GetLoopProgress(List<ProgressiveState> states) =>
             states.First(i => i.id == 1);
    }
}
