using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Components
{
    /// <summary>
    /// The bonus game started on the game state machine (StateMachineStartBonusComponent); a bonus played in the free
    /// spins gives them back their own background sound (the given free spins' sound component), as
    /// AdvancedStartBonusComponent does on the reels game.
    /// </summary>
    public class AdvancedStateMachineStartBonusComponent : StateMachineStartBonusComponent
    {
        private readonly AlternativeCustomFreeSpinsBgSoundComponent _freeSpinsBgSound;

        public AdvancedStateMachineStartBonusComponent(AlternativeCustomFreeSpinsBgSoundComponent freeSpinsBgSound) : base(true)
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
