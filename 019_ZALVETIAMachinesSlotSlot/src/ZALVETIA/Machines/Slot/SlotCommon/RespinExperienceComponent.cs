using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.Components;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>
    /// The experience of a slot on a game state machine with re-spins: each spin's answer animates the host's experience
    /// indicator and adds the spin's bet times the answer's experience multiplier; a re-spin (a spin after an answer that
    /// left re-spins) adds none, as the reels game's own experience skips re-spins.
    /// </summary>
    public class RespinExperienceComponent : SlotComponent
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

        private void OnMakeRequest(SpinResponse current, SpinResponse previous)
        {
            if (current == null || previous?.ReSpinCount > 0)
            {
                return;
            }

            var experience = MachineEnvironment.GameSession.ExperienceController;
            experience.AnimateIndicator();
            experience.Add(MachineEnvironment.BetManager.TotalFeatureValue, current.ExperienceMultiplier);
        }
    }
}
