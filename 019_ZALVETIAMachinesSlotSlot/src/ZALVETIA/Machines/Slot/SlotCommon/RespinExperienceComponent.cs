using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>
    /// The experience of a slot on a game state machine with re-spins (ExperienceComponent): a re-spin (a spin after an
    /// answer that left re-spins) adds none, as the reels game's own experience skips re-spins.
    /// </summary>
    public class RespinExperienceComponent : ExperienceComponent
    {
        protected override bool IsCounted(SpinResponse current, SpinResponse previous)
        {
            return base.IsCounted(current, previous) && !(previous?.ReSpinCount > 0);
        }
    }
}
