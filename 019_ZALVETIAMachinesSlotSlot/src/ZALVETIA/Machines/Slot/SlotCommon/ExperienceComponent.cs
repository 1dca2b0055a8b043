using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.Components;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>
    /// The experience of a slot on a game state machine: each spin's answer animates the host's experience indicator and
    /// adds the spin's bet times the answer's experience multiplier.
    /// </summary>
    public class ExperienceComponent : SlotComponent
    {
        public override void Subscribe()
        {
            base.Subscribe();
            GameStateMachine.MakeRequest.ParamedEntered += OnMakeRequest;
        }

        public override void Unsubscribe()
        {
            if (GameStateMachine != null)
            {
                GameStateMachine.MakeRequest.ParamedEntered -= OnMakeRequest;
            }

            base.Unsubscribe();
        }

        /// <summary>Whether the spin of this answer adds experience.</summary>
        protected virtual bool IsCounted(SpinResponse current, SpinResponse previous)
        {
            return current != null;
        }

        private void OnMakeRequest(SpinResponse current, SpinResponse previous)
        {
            if (!IsCounted(current, previous))
            {
                return;
            }

            var experience = MachineEnvironment.GameSession.ExperienceController;
            experience.AnimateIndicator();
            experience.Add(MachineEnvironment.BetManager.TotalFeatureValue, current.ExperienceMultiplier);
        }
    }
}
