/*
 * Hooks a lazily built animation onto the Slot156 state machine's LongFreeSpinToStop transition.
 * GetStateMachineInternal returns the Slot156 machine from the environment and also caches it in
 * _stateMachine, which Initialize then uses.
 */
using ZALVETIA.Machines.Slot.Actions.Lines.Animations;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
using Evtero.Actions;
using ReelsEngine.BaseGame.ReelNetAPI;
using Evtero.Actions.Interval;

namespace ZALVETIA.Machines.Slot.Slot.Slot156
{
    /// <summary>
    /// Plays the stop-free-spins animation followed by a pause when the long free spin stops
    /// </summary>
    internal class Slot156FreespinAnimationComponent : FreeSpinAnimationComponent
    {
        private const int AfterExplosionPauseDuration = 1000;

        private Slot156GameStateMachine<SpinResponse> _stateMachine;

        public override void Initialize()
        {
            base.Initialize();
            // _stateMachine is assigned only in GetStateMachineInternal, so that method must
            // already have run when this line executes. The delegate receives the current and
            // previous responses.
            _stateMachine.LongFreeSpinToStop.SetLazyAnimation(LongFreeSpinToStopAnimation);
        }

        protected override GameStateMachine<SpinResponse> GetStateMachineInternal()
        {
            return _stateMachine = MachineEnvironment.GetGameStateMachine<Slot156GameStateMachine<SpinResponse>>();
        }

        private AbstractIntervalAction LongFreeSpinToStopAnimation(SpinResponse current, SpinResponse previous)
        {
            // The stop-free-spins animation runs to completion before the fixed pause starts.
            return
                new SeriesAction(
                    MakeRequestToStopFreeSpinsAnimation(current, previous),
                    new EmptyIntervalAction(AfterExplosionPauseDuration)
                );
        }
    }
}
