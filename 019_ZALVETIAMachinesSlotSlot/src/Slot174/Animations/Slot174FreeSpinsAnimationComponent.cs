using Evtero.Actions.Interval;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.Slot.Slot142.Animations;
using ZALVETIA.Machines.Slot.Slot.Slot174.Jackpot;

namespace ZALVETIA.Machines.Slot.Slot.Slot174.Animations
{
    /// <summary>
    /// Free spins of every engine as 142's (each reel waiting for its icons' landing), whose last spin's win is followed by
    /// the jackpot panel's final animation of the jackpot the collected wilds reached (its builder
    /// hands it the panel).
    /// </summary>
    internal class Slot174FreeSpinsAnimationComponent : Slot142FreeSpinsAnimationComponent
    {
        private readonly Slot174JackpotComponent _jackpotComponent;

        public Slot174FreeSpinsAnimationComponent(ILandingAnimator[] landingAnimators, Slot174JackpotComponent jackpotComponent)
            : base(landingAnimators)
        {
            _jackpotComponent = jackpotComponent;
        }

        protected override void CreateAnimations()
        {
            base.CreateAnimations();
            GameStateMachine.StopToEndFreeSpin.SetLazyAnimation(r => new SequenceInterval(
                BuildFreeSpinLineAction(r, FreeSpinConfig),
                _jackpotComponent.GetFinalJackpotAnimation()));
        }
    }
}
