using Evtero.Scene.V2;
using Slots.Common.SlotUi.Footer.Landscape;

namespace ZALVETIA.Machines.Slot.VideoSlot.VideoSlot
{
    /// <summary>
    /// Video slot 12's footer (VideoSlot12 is its only user): the video slot's footer, told by the plug-in
    /// when the slot's own free spins begin (after their intro) and end, and shown in the free spins' mode meanwhile.
    /// The slot's free spins scene is handed in with it, as the plug-in makes it; the footer reads nothing of it.
    /// </summary>
    public class Footer12 : ZALVETIA.Machines.VideoSlot.VideoSlot.Footer
    {
        public Footer12(FooterUiControl slotFooter, SceneObject freeSpinsScene)
            : base(slotFooter)
        {
        }

        public void OnFreeSpinsStarted()
        {
            SetFreeSpinMode(true);
        }

        public void OnFreeSpinsFinished()
        {
            SetFreeSpinMode(false);
        }
    }
}
