using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot164
{
    /// <summary>
    /// The welcome sound of machine 164 (174's builder adds it too): the slot's welcome sound, not played when the game
    /// opens in the middle of its free spins (as 158's holds its own back then).
    /// </summary>
    public class Slot164WelcomeSoundComponent : WelcomeSoundComponent
    {
        public override void OnSlotStarted()
        {
            var lastSpin = _responseWrapper?.GameResponse?.lastSpinResult;
            if (lastSpin != null && lastSpin.freeSpins > 0)
            {
                return;
            }
            base.OnSlotStarted();
        }
    }
}
