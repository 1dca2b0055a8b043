using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Components
{
    /// <summary>
    /// The bonus game started as StartBonusComponent does it; a bonus played in the free spins gives them back
    /// their own background sound (the given free spins' sound component, where the machine has one) as the reels
    /// go on.
    /// </summary>
    public class AdvancedStartBonusComponent : StartBonusComponent
    {
        private readonly AlternativeCustomFreeSpinsBgSoundComponent _freeSpinsBgSound;

        public AdvancedStartBonusComponent(AlternativeCustomFreeSpinsBgSoundComponent freeSpinsBgSound = null)
        {
            _freeSpinsBgSound = freeSpinsBgSound;
        }

        protected override void ResumeSlot(bool isResume)
        {
            if (isResume && _freeSpinsBgSound != null && SpinResult?.freeSpins > 0)
            {
                _freeSpinsBgSound.PlayFreeSpinsBgSound(0);
            }
            base.ResumeSlot(isResume);
        }
    }
}
