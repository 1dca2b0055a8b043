using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot110
{
    /// <summary>The machine's start popup: the common start popup's scene, played through its "start" state.</summary>
    internal class ElvisStartSlotPopupComponent : StartSlotPopupComponent
    {
        public ElvisStartSlotPopupComponent() : base("start", "slot/popups/start-slot/scene.object")
        {
        }
    }
}
