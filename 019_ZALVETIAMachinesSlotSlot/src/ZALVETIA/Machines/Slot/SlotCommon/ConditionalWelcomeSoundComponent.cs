namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>
    /// The welcome sound as the slot starts, but not where the game resumes in the middle of a feature (the start's last
    /// spin has free spins or re-spins left), as 158's welcome sound is held back on a free spins' resume.
    /// </summary>
    public class ConditionalWelcomeSoundComponent : WelcomeSoundComponent
    {
        public override void OnSlotStarted()
        {
            var lastSpin = _responseWrapper?.GameResponse?.lastSpinResult;
            if (lastSpin != null && (lastSpin.freeSpins > 0 || lastSpin.reSpinCount > 0))
            {
                return;
            }

            base.OnSlotStarted();
        }
    }
}
